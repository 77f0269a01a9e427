using UnityEngine;

/// <summary>
/// Empty behaviour. Attaching it has no effect at runtime.
/// </summary>
public class RandomTip : MonoBehaviour {
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
