using UnityEngine;
using Xunit;
using static MenuFixture;
using Stages = TutorialManager.Stages;

public class TutorialTests : MenuTest
{
	private static void Tap()
	{
		Input.PressMouseButton(0);
		Step(1f / 60f);
		Input.ReleaseMouseButton(0);
		Step(0.5f);
	}

	[Fact]
	public void ANewPlayerIsWalkedFromTheOpeningDialogIntoTheFirstMissionAndItsFirstWindow()
	{
		GameMode race = null;
		EngineLoop.RegisterScene("Mission1", () => race = Race());
		Menu(veteran: false);
		TutorialManager tutorial = TutorialManager.Instance;
		Assert.Equal(Stages.START_DIALOG, tutorial.activeStage);
		Assert.True(menu.panelDialogWindow.activeSelf);
		Assert.Equal(LayerMask.GetMask("UIDialog"), menu.transform.Find("UI Camera").GetComponent<Camera>().cullingMask);
		Assert.Equal("TutorialStart", DialogManager.Instance.ActiveDialog.dialogId);

		Tap();
		Assert.True(errors.Count == 0, string.Join("\n---\n", errors));
		Assert.Equal("Mission1", Application.loadedLevelName);
		Assert.Equal((int)Stages.LOADMISSION_1, Blackboard.saveGame.tutorialStage);
		Assert.Equal(Stages.WAITFORSTARTPOPUP, tutorial.activeStage);

		race.ResumeTutorial();
		Assert.Equal(Stages.START_EXPLANATION, tutorial.activeStage);
		Assert.Equal(0.0001f, Time.timeScale);
		TutorialWindowManager window = Object.FindObjectOfType<TutorialWindowManager>();
		Assert.Equal("_TUTORIAL_START", window.text.key);
		Assert.True(window.sprites[0].activeSelf);
		Step(1f);
		Assert.False(window.tapToContinue.activeSelf);
		Step(1.5f);
		Assert.True(window.tapToContinue.activeSelf);
		Click(window.background);
		Assert.Equal(Stages.WAITFORSTARTSTATE, tutorial.activeStage);
		Assert.Equal(1f, Time.timeScale);
		Assert.False(window.gameObject.activeSelf);
	}
}
