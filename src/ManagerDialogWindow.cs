/*
 * Lays out a conversation driven by DialogManager events as a column of speaker boxes that
 * alternate between a left table and a right table. A new speaker gets a new box and may slide the
 * window up, while the same speaker, or a renamed one, reuses the current box. Update advances the
 * dialog on a click once the current box has finished typing, and raises OnFinishDialog when the
 * dialog is complete. A sentence's sound plays either when its box appears or after its text
 * finishes.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using System.Collections.Generic;


public class ManagerDialogWindow : MonoBehaviour
{
    public BoxDialog leftBoxDialogResource;
    public BoxDialog rightBoxDialogResource;
    public UITable tableLeft;
    public UITable tableRight;
    public BoxDialog currentDialog;
    public bool finishAnimation=false;

    CampaignManager campaignManager;
    bool launchGame;

    DialogManager.Sentence latestSentence1;
    DialogManager.Sentence latestSentence2;
    /// <summary>
    /// Boxes in creation order; currentBoxDialog indexes the latest one.
    /// </summary>
    List<BoxDialog> instantiatedDialogs;

    int currentBoxDialog;
    /// <summary>
    /// The side for the next new box, where true means left.
    /// </summary>
    bool flagPosition = false;

    public delegate void FinishDialog();
    public event FinishDialog OnFinishDialog;

    void Awake()
    {
        DialogManager.Instance.OnDialogProgresses += HandleOnDialogProgresses;
        DialogManager.Instance.OnDialogStarted += HandleOnDialogStarted;
    }

    void Start()
    {
        Blackboard.Instance.Initialize();
        campaignManager = Blackboard.Instance.GetComponent<CampaignManager>();

        // Only a season mission with a post-mission dialog key passes that key to
        // StartDialogIfFirstTime.
        if (CampaignManager.LatestPlayedRace != null && CampaignManager.LatestPlayedRace.raceType == RaceType.SeasonMission)
        {
            SeasonMissionRace sm = (CampaignManager.LatestPlayedRace as SeasonMissionRace);
            if (!string.IsNullOrEmpty(sm.missionInfo.postMissionDialog))
            {
                DialogManager.Instance.StartDialogIfFirstTime(sm.missionInfo.postMissionDialog);
            }
        }
    }

    void OnEnable()
    { 
        RemoveInstantiatedBoxDialogs();
        // With no latest sentence, every progress branch is skipped until a dialog starts.
        latestSentence1 = null;
    }

    bool soundPlayed;

    void OnDisable()
    {
        RemoveInstantiatedBoxDialogs();
    }

    void HandleOnDialogStarted(DialogManager.Dialog _dialog)
    {
        RemoveInstantiatedBoxDialogs();
        transform.localPosition = Vector3.zero;
        latestSentence1 = _dialog.sentences[0];
        flagPosition = true;
        // Starts at -1 because InstantiateBoxDialog increments it, which gives the first box index
        // 0.
        currentBoxDialog = -1;
        InstantiateBoxDialog(flagPosition);
    }

    void HandleOnDialogProgresses(DialogManager.Dialog _dialog, DialogManager.Sentence _sentence)
    {
        // Same speaker: only the text in the current box changes.
        if (latestSentence1 != null && _sentence.character == latestSentence1.character)
        {
            latestSentence1 = _sentence;
            instantiatedDialogs[currentBoxDialog].ChangeDialog(latestSentence1.localizationKey);
        }
        else if (latestSentence1 != null && _sentence.character != latestSentence1.character && latestSentence1.nextDialogSamePersonOtherName)
        {
            latestSentence1 = _sentence;
            instantiatedDialogs[currentBoxDialog].ChangeDialog(latestSentence1.localizationKey, latestSentence1.character);
            if (_sentence.sound != null && _sentence.playAtFirst)
            {
                SoundManager.Instance.PlaySound(_sentence.sound, false, null);
            }
        }
        else if (latestSentence1 != null && _sentence.character != latestSentence1.character && !latestSentence1.nextDialogSamePersonOtherName)
        {
            finishAnimation = false;
            latestSentence1 = _sentence;

            // With two or more boxes, the window first moves up 250 units over 0.5 s and the box
            // is added when the move ends; finishAnimation stays false until then, so clicks
            // cannot advance.
            if (instantiatedDialogs.Count > 1)
            {
                HOTween.To(gameObject.transform, 0.5f, new TweenParms().Prop("localPosition", new Vector3(0, transform.localPosition.y + 250, 0)).OnComplete((p_callbackData) =>
                {
                    InstantiateBoxDialog(flagPosition);
                }));
            }
            else
            {
                InstantiateBoxDialog(flagPosition);
            }


        }
    }

    public void RemoveInstantiatedBoxDialogs()
    {
        if (instantiatedDialogs != null)
        {
            foreach (BoxDialog bd in instantiatedDialogs)
            {
                // DestroyImmediate removes the boxes at once, so they are gone from the tables
                // before any new box is added.
                DestroyImmediate(bd.gameObject);
            }
            instantiatedDialogs.Clear();
        }
        else
            instantiatedDialogs = new List<BoxDialog>();
    }

    void InstantiateBoxDialog(bool _leftPosition)
    {
        BoxDialog box = null;
        if (_leftPosition)
        {
            box = NGUITools.AddChild(tableLeft.gameObject, leftBoxDialogResource.gameObject).GetComponent<BoxDialog>();
        }
        else
        {
            box = NGUITools.AddChild(tableRight.gameObject, rightBoxDialogResource.gameObject).GetComponent<BoxDialog>();
        }

        tableLeft.repositionNow = true;
        tableRight.repositionNow = true;

        box.Initialize(latestSentence1.character, latestSentence1.localizationKey);
        currentDialog = box;

        // Flips the side so speakers alternate: left, right, left.
        flagPosition = !_leftPosition;
        finishAnimation = true;
        if (latestSentence1.sound != null && latestSentence1.playAtFirst)
        {
            SoundManager.Instance.PlaySound(latestSentence1.sound, false, null);
        }
        instantiatedDialogs.Add(box);
        currentBoxDialog++;
    }

    void Update()
    {
        // Advancing needs the box in place and fully typed.
        if (finishAnimation && currentDialog.textFinished && Input.GetMouseButtonDown(0))
        {
            DialogManager.Instance.AdvanceDialogManually();
            soundPlayed = false;
            if (DialogManager.Instance.dialogComplete)
            {
                if (OnFinishDialog != null) OnFinishDialog();
            }

        }

        if (currentDialog != null)
        {
            // A sound not set to play at first plays once after typing ends; soundPlayed resets on
            // each advance.
            if (currentDialog.textFinished && latestSentence1.sound != null && !latestSentence1.playAtFirst && !soundPlayed)
            {
                SoundManager.Instance.PlaySound(latestSentence1.sound, false, null);
                soundPlayed = true;
            }
        }
    }
}
