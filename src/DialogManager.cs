/*
 * Runs scripted dialogs made of localized sentences and records which ones have been seen. A
 * dialog is looked up by id in the dialogs array and becomes ActiveDialog. AdvanceDialog then
 * raises OnDialogProgresses for each sentence in turn. One advance past the last sentence marks
 * the dialog as shown in the DialogsData loaded in Awake, saves through Blackboard, raises
 * OnDialogCompleted and clears the active dialog. StartDialogIfFirstTime skips dialogs already
 * recorded, while StartDialog replays them.
 */
using UnityEngine;

public class DialogManager : MonoBehaviour {
	[System.Serializable]
	public class Dialog {
		public string dialogId;
		public Sentence[] sentences;
	}

	[System.Serializable]
	public class Sentence {
		public string localizationKey;
		public string character;
		public AudioClip sound;
		public bool playAtFirst;
		[Tooltip("If the next dialog is the same person but have other image")]
		public bool nextDialogSamePersonOtherName;
	}
	
	public delegate void DialogStarted(Dialog _dialog);
	public delegate void DialogCompleted(Dialog _dialog);
	public delegate void DialogProgresses(Dialog _dialog, Sentence _sentence);
	
	public event DialogStarted OnDialogStarted;
	public event DialogCompleted OnDialogCompleted;
	public event DialogProgresses OnDialogProgresses;
	
	public static DialogManager Instance { get; private set; }

	public Dialog ActiveDialog { get; private set; }

	public Dialog[] dialogs;

	private DialogsData dialogsData;

	private int activeDialogSentenceIndex;
	
	public bool dialogComplete;

	void Awake() {
		Instance = this;
		dialogsData = SaveGame<DialogsData>.Load();
	}
	
	void OnDestroy() {
		Instance = null;
	}

	public bool StartDialogIfFirstTime(string _dialogId) {
		bool _successful = false;
		// The flag is reset before validation, so even a rejected request clears an earlier
		// completion.
		dialogComplete = false;
		if( string.IsNullOrEmpty(_dialogId) || dialogsData.IsDialogAlreadyShowed(_dialogId) ) {
			return false;
		}
		Dialog _dialog = null;

		foreach (Dialog _tmpDialog in dialogs) {
			if (_tmpDialog.dialogId == _dialogId) {
				_dialog = _tmpDialog;
				break;
			}
		}

		if (_dialog == null) {
            Debug.LogError("[ERROR] Dialog: " + _dialogId + " not found");
			return false;
		}

		ActiveDialog = _dialog;
		activeDialogSentenceIndex = 0;
		// The first sentence is emitted here, before OnDialogStarted fires, so listeners see a
		// progress event before the start event.
		AdvanceDialog();

		_successful = true;
		
		if (OnDialogStarted != null) {
			OnDialogStarted(ActiveDialog);
		}
		
		return _successful;
	}
	
	public bool StartDialog(string _dialogId) {
		bool _successful = false;
		dialogComplete = false;
		if( string.IsNullOrEmpty(_dialogId) ) {
			return false;
		}
		Dialog _dialog = null;

		foreach (Dialog _tmpDialog in dialogs) {
			if (_tmpDialog.dialogId == _dialogId) {
				_dialog = _tmpDialog;
				break;
			}
		}

		if (_dialog == null) {
            Debug.LogError("[ERROR] Dialog: " + _dialogId + " not found");
			return false;
		}

		ActiveDialog = _dialog;
		activeDialogSentenceIndex = 0;
		AdvanceDialog();
        
        _successful = true;

		if (OnDialogStarted != null) {
			OnDialogStarted(ActiveDialog);
		}

		return _successful;
	}
	
	public void AdvanceDialogManually() {
		if (ActiveDialog != null) {
			if (activeDialogSentenceIndex < ActiveDialog.sentences.Length) {
                Sentence _sentence = ActiveDialog.sentences[activeDialogSentenceIndex];
			}
			AdvanceDialog();
		}
	}
	
	public bool IsDialogActive() {
		return ActiveDialog != null;
	}

	private void AdvanceDialog() {
		// Completion needs the index to exceed Length: with 3 sentences, the start shows index 0,
		// two advances show 1 and 2, and the fourth advance takes the index to 4 and completes
		// with no progress event. With zero sentences the dialog completes inside the start call.
		if (OnDialogProgresses != null && activeDialogSentenceIndex < ActiveDialog.sentences.Length) {
			OnDialogProgresses(ActiveDialog, ActiveDialog.sentences[activeDialogSentenceIndex]);
		}
		activeDialogSentenceIndex++;
		if(activeDialogSentenceIndex > ActiveDialog.sentences.Length) {
			dialogsData.SetDialogAsShowed(ActiveDialog.dialogId);
			Blackboard.Instance.Save();
			
			dialogComplete = true;
			
			if (OnDialogCompleted != null) {
				OnDialogCompleted(ActiveDialog);
			}
			ActiveDialog = null;
			activeDialogSentenceIndex = 0;
		}
	}
}
