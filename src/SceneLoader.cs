using System.Collections;
using UnityEngine;

/// <summary>
/// Loads scenes behind an optional transition: the transition covers the screen, the scene
/// loads, OnSceneLoaded is raised, then the transition uncovers the screen and is destroyed.
/// </summary>
public static class SceneLoader
{
	public delegate void SceneLoadedHandler();

	public static event SceneLoadedHandler OnSceneLoaded;

	private static Runner runner;

	/// <summary>
	/// Runs the loading coroutine across scene loads.
	/// </summary>
	private class Runner : MonoBehaviour
	{
	}

	public static void LoadScene(string _sceneName)
	{
		LoadScene(_sceneName, false, null);
	}

	/// <summary>
	/// _async loads in the background; _transition is a scene object holding a SceneTransition,
	/// or null to load with none.
	/// </summary>
	public static void LoadScene(string _sceneName, bool _async, GameObject _transition)
	{
		if (runner == null)
		{
			GameObject go = new GameObject("SceneLoader");
			Object.DontDestroyOnLoad(go);
			runner = go.AddComponent<Runner>();
		}
		runner.StartCoroutine(Load(_sceneName, _async, _transition));
	}

	private static IEnumerator Load(string _sceneName, bool _async, GameObject _transition)
	{
		SceneTransition transition = _transition != null ? _transition.GetComponent<SceneTransition>() : null;
		if (transition != null)
		{
			Object.DontDestroyOnLoad(_transition);
			bool covered = false;
			transition.Enter(() => covered = true, new string[] { _sceneName });
			while (!covered)
			{
				yield return null;
			}
		}
		if (_async)
		{
			yield return Application.LoadLevelAsync(_sceneName);
		}
		else
		{
			Application.LoadLevel(_sceneName);
			// The level is loaded at the end of this frame.
			yield return null;
		}
		if (OnSceneLoaded != null)
		{
			OnSceneLoaded();
		}
		if (transition != null)
		{
			transition.Exit(() => Object.Destroy(_transition));
		}
	}
}
