using System.Collections;
using LitJson;
using UnityEngine;

/// <summary>
/// Loads the game variables and picks the active sample while the splash plays, then sets up the
/// services that use them (InitializeServices). It survives scene loads.
/// </summary>
public class GameInitializer : MonoBehaviour
{
	public delegate void DownloadProgressHandler(float _percent);

	public event DownloadProgressHandler OnDownloadProgress;

	/// <summary>
	/// Resource holding the game variables as JSON.
	/// </summary>
	public const string GAME_VARS_RESOURCE = "GameVarsData";

	public bool initialized;

	public string sampleID;

	private static GameInitializer instance;

	private GameVarsData gameVars = new GameVarsData();

	private GameVarsData.SampleData activeData;

	private GameVarsData.SampleData defaultData = new GameVarsData.SampleData();

	public static GameInitializer Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType<GameInitializer>();
				if (instance == null)
				{
					GameObject go = new GameObject("GameInitializer");
					instance = go.AddComponent<GameInitializer>();
					DontDestroyOnLoad(go);
				}
			}
			return instance;
		}
	}

	public IEnumerator Initialize()
	{
		ReportProgress(0f);
		yield return null;
		// Without the data file the class defaults stay.
		TextAsset data = Resources.Load(GAME_VARS_RESOURCE, typeof(TextAsset)) as TextAsset;
		if (data != null)
		{
			gameVars = JsonMapper.ToObject<GameVarsData>(data.text);
		}
		ReportProgress(50f);
		yield return null;
		if (gameVars.availableSamples != null && gameVars.availableSamples.Count > 0)
		{
			GameVarsData.Sample sample = gameVars.availableSamples[Random.Range(0, gameVars.availableSamples.Count)];
			sampleID = sample.id;
			activeData = sample.data;
		}
		InitializeServices();
		ReportProgress(100f);
		initialized = true;
	}

	/// <summary>
	/// What the active sample hands to the other services: the shared state and the tracker start
	/// with it, and its chest table, when it has one, replaces the rewards manager's.
	/// </summary>
	private void InitializeServices()
	{
		Blackboard.Instance.Initialize();
		EventTracker.Instance.Initialize(sampleID, Blackboard.Instance.BUNDLE_VERSION);
		if (GetActiveData().chestRewards.Count > 0)
			Blackboard.rewardManager.GameVarsOverride(GetActiveData().chestRewards);
	}

	private void ReportProgress(float _percent)
	{
		if (OnDownloadProgress != null)
		{
			OnDownloadProgress(_percent);
		}
	}

	public GameVarsData GetGVD()
	{
		return gameVars;
	}

	public GameVarsData.SampleData GetActiveData()
	{
		return activeData ?? defaultData;
	}
}
