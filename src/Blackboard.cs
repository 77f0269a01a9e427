using UnityEngine;

/// <summary>
/// The game's shared state, kept across scene loads.
/// </summary>
public class Blackboard : MonoBehaviour
{
	/// <summary>
	/// Where the player is, for analytics.
	/// </summary>
	public static string applicationPlace;

	/// <summary>
	/// What the player was doing, for analytics when the application quits.
	/// </summary>
	public static string applicationQuitDetail;

	public bool premiumMode;

	private static Blackboard instance;

	public static Blackboard Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType<Blackboard>();
				if (instance == null)
				{
					GameObject go = new GameObject("Blackboard");
					instance = go.AddComponent<Blackboard>();
					DontDestroyOnLoad(go);
				}
			}
			return instance;
		}
	}
}
