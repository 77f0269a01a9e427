/*
 * Runs the program's start-up and collects each scene reported as loaded, plus the level current
 * when Program.Run returns. A first start passes through PerformanceScene and saves its quality
 * result; a start after EngineLoop.Reset goes to MainMenu alone.
 */
using System.Collections.Generic;
using Host;
using UnityEngine;
using Xunit;

public class StartTests : EngineTest
{
	private List<string> Start()
	{
		List<string> scenes = new List<string>();
		Scenes.Register();
		SceneLoader.SceneLoadedHandler record = () => scenes.Add(Application.loadedLevelName);
		SceneLoader.OnSceneLoaded += record;
		try
		{
			Assert.True(Program.Run(s => { }));
		}
		finally
		{
			// Removed in finally, so a failed run leaves no handler adding to a later list.
			SceneLoader.OnSceneLoaded -= record;
		}
		scenes.Add(Application.loadedLevelName);
		return scenes;
	}

	[Fact]
	public void FirstStartRunsThePerformanceTestThenAsksForTheMainMenu()
	{
		Assert.Equal(new[] { "PerformanceScene", "MainMenu" }, Start());
		Assert.Equal(1, PlayerPrefs.GetInt("isQualitySaved"));
		Assert.Equal(6, PlayerPrefs.GetInt("AndroidQualitySetting"));
		Assert.True(GameInitializer.Instance.initialized);
		Assert.Equal("A", GameInitializer.Instance.sampleID);
		// The splash scene's services are kept through the scene loads.
		Assert.True(FacebookManager.instance != null);
		Assert.True(Object.FindObjectOfType<FyberManager>() != null);
	}

	[Fact]
	public void SecondStartGoesStraightToTheMainMenu()
	{
		Start();
		EngineLoop.Reset();
		Assert.Equal(new[] { "MainMenu" }, Start());
	}
}
