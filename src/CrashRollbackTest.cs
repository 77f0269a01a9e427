/*
 * Debug buttons throw an exception, add 10 to the loaded UserHistoryData colors, and call
 * Blackboard.Instance.Save. Save is also called whenever the application is paused.
 */
using UnityEngine;

public class CrashRollbackTest : MonoBehaviour {
	private UserHistoryData saveGame;
	public int[] array = new int[]{};
	// Use this for initialization
	void Awake () {
		saveGame = SaveGame<UserHistoryData>.Load();
	}
	
	void OnGUI () {
		if (GUILayout.Button("CRASH")){
			Debug.Log (array[int.MaxValue]);
		}
		if (GUILayout.Button("MONEY")){
			saveGame.colors+=10;
		}
		if (GUILayout.Button ("SAVE")){
			Blackboard.Instance.Save ();
		}
		GUILayout.Label (saveGame.colors.ToString());
	}

	void OnApplicationQuit()
	{
	}

	void OnApplicationPause (bool _paused)
	{
		if (_paused) {
			Blackboard.Instance.Save();
		}
	}
}
