using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameAnalyticsSDK;
using UnityEngine;
using Xunit;

// Story dialogs, analytics, the social services, the options and the ads, through the game's scripts.
public class SocialTests : CheckedEngineTest
{
	private class Host : MonoBehaviour
	{
	}

	public SocialTests()
	{
		typeof(CampaignManager).GetProperty("LatestPlayedRace").SetValue(null, null);
	}

	public override void Dispose()
	{
		typeof(SaveGame<DialogsData>).GetProperty("LoadedSaveGame").SetValue(null, null);
		base.Dispose();
	}

	// The splash's start-up: the shared state and the tracker.
	private static void Boot()
	{
		Host host = new GameObject("Splash").AddComponent<Host>();
		host.StartCoroutine(GameInitializer.Instance.Initialize());
		for (int i = 0; i < 10 && !GameInitializer.Instance.initialized; i++) EngineLoop.Step(1f / 60f);
		Assert.True(GameInitializer.Instance.initialized);
	}

	private static T Child<T>(GameObject parent, string name) where T : Component
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go.AddComponent<T>();
	}

	private static void Click()
	{
		Input.PressMouseButton(0);
		EngineLoop.Step(1f / 60f);
		Input.ReleaseMouseButton(0);
		EngineLoop.Step(1f / 60f);
	}

	private static DialogManager.Sentence Line(string character, string key, bool sameOtherName = false)
	{
		return new DialogManager.Sentence { character = character, localizationKey = key, nextDialogSamePersonOtherName = sameOtherName };
	}

	// The dialog manager with one dialog, and the window with its two tables and the bubble prefabs.
	private static ManagerDialogWindow DialogScene(params DialogManager.Sentence[] sentences)
	{
		GameObject manager = Make("Dialogs", typeof(DialogManager));
		manager.GetComponent<DialogManager>().dialogs = new[] { new DialogManager.Dialog { dialogId = "intro", sentences = sentences } };
		manager.SetActive(true);
		GameObject prefabs = Make("Prefabs");
		GameObject go = Make("DialogWindow", typeof(ManagerDialogWindow));
		ManagerDialogWindow window = go.GetComponent<ManagerDialogWindow>();
		window.tableLeft = Child<UITable>(go, "Left");
		window.tableRight = Child<UITable>(go, "Right");
		window.leftBoxDialogResource = Bubble(prefabs, "LeftBox");
		window.rightBoxDialogResource = Bubble(prefabs, "RightBox");
		go.SetActive(true);
		EngineLoop.Step(1f / 60f);
		return window;
	}

	private static BoxDialog Bubble(GameObject parent, string name)
	{
		BoxDialog box = Child<BoxDialog>(parent, name);
		box.namePerson = Child<UILabel>(box.gameObject, "Name");
		box.dialog = Child<UILabel>(box.gameObject, "Text");
		box.avatar = Child<UITexture>(box.gameObject, "Avatar");
		box.flash = Child<UITexture>(box.gameObject, "Flash");
		return box;
	}

	[Fact]
	public void ADialogTypesEachBubbleAndIsShownOnlyOnceAlsoAfterARestart()
	{
		Boot();
		ManagerDialogWindow window = DialogScene(Line("Boss", "_intro1"), Line("Boss", "_intro2"), Line("Rookie", "_intro3"));
		int finished = 0;
		window.OnFinishDialog += () => finished++;

		Assert.True(DialogManager.Instance.StartDialogIfFirstTime("intro"));
		Step(0.1f);
		BoxDialog first = window.currentDialog;
		Assert.Same(window.tableLeft.transform, first.transform.parent);
		Assert.Equal("Boss", first.namePerson.text);
		Assert.StartsWith(first.dialog.text, "_intro1");
		Assert.InRange(first.dialog.text.Length, 1, 6);
		// A click while it types shows the whole sentence; the next click moves on, in the same bubble.
		Click();
		Assert.Equal("_intro1", first.dialog.text);
		Click();
		Step(1f);
		Assert.Same(first, window.currentDialog);
		Assert.Equal("_intro2", first.dialog.text);
		// Another speaker answers in a bubble on the other side.
		Click();
		Step(1f);
		Assert.Same(window.tableRight.transform, window.currentDialog.transform.parent);
		Assert.Equal("Rookie", window.currentDialog.namePerson.text);
		Assert.Equal("_intro3", window.currentDialog.dialog.text);
		Assert.Equal(0, finished);
		Click();
		Assert.Equal(1, finished);
		Assert.False(DialogManager.Instance.IsDialogActive());
		Assert.False(DialogManager.Instance.StartDialogIfFirstTime("intro"));

		EngineLoop.Reset();
		Boot();
		DialogScene(Line("Boss", "_intro1"));
		Assert.False(DialogManager.Instance.StartDialogIfFirstTime("intro"));
		Assert.True(DialogManager.Instance.StartDialog("intro"));
	}

	[Fact]
	public void ANewSpeakerGetsANewBubbleUnlessTheLineBeforeAnnouncesTheSamePersonUnderAnotherName()
	{
		Boot();
		ManagerDialogWindow window = DialogScene(Line("Boss", "_a"), Line("Stranger", "_b", true), Line("Masked", "_c"));
		DialogManager.Instance.StartDialog("intro");
		Step(1f);
		BoxDialog boss = window.currentDialog;
		Click();
		Step(1f);
		// The stranger's line carries the flag for the line after it, so it still opens its own bubble.
		Assert.NotSame(boss, window.currentDialog);
		Assert.Equal("Stranger", window.currentDialog.namePerson.text);
		Assert.Equal("_b", window.currentDialog.dialog.text);
		BoxDialog stranger = window.currentDialog;
		Click();
		Step(1f);
		Assert.Same(stranger, window.currentDialog);
		Assert.Equal("Masked", stranger.namePerson.text);
		Assert.Equal("_c", stranger.dialog.text);
	}
}
