/*
 * Disables the attached AudioListener when the current user name matches any entry in
 * computerNamesToDisable.
 */
using UnityEngine;

public class DisableSoundBasedOnComputerForDevelopers : MonoBehaviour {
	public string[] computerNamesToDisable;

	void Awake () {
		string computerName = System.Environment.UserName;
		foreach(string name in computerNamesToDisable) {
			if (name == computerName) {
				GetComponent<AudioListener>().enabled = false;
			}
		}
	}
}
