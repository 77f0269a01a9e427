using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// All data (mostly user data) about dialogs (currently just which of them were already shown)
/// </summary>
public class DialogsData{
	public Dictionary<string, int> alreadyShowedDialogs = new Dictionary<string, int> ();

	public DialogsData(){}

	public bool IsDialogAlreadyShowed(string _id){
		return alreadyShowedDialogs.ContainsKey (_id);
	}

	public void SetDialogAsShowed(string _id){
		// The first showing adds the key at zero so the increment below leaves a count of 1; each
		// later showing adds one more.
		if (!alreadyShowedDialogs.ContainsKey (_id)){
			alreadyShowedDialogs.Add (_id, 0);
		}
		//Increment the count on that dialog
		alreadyShowedDialogs [_id]++;
	}
}
