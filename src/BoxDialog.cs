/*
 * Shows one speaker's dialog box. Initialize fills in the name and avatar, and each ChangeDialog
 * localizes a key and types it out letter by letter in a coroutine. A left click after typing has
 * begun shows the rest at once. Callers poll textStarted and textFinished to know when the box may
 * be advanced.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween.Core;
using Holoville.HOTween;

public class BoxDialog : MonoBehaviour
{
    public UILabel namePerson;
    public UILabel dialog;
    public UITexture avatar;
    public UITexture flash;
    public AudioClip sound;

    public bool textFinished = false;
    string fullText;
    bool canWrite=false;

    public bool textStarted;

    public float letterPause = 0.05f;

    /// <summary>
    /// Boxes start hidden, and Initialize is what activates them.
    /// </summary>
    public void Awake()
    {
        gameObject.SetActive(false);
    }

    public void Initialize(string _name, string _dialog)
    {
        this.gameObject.SetActive(true);
        namePerson.text = _name;
        avatar.mainTexture = Resources.Load<Texture2D>("Characters/" + _name);
        ChangeDialog(_dialog);
    }

    public void ChangeDialog(string _dialog, string _name)
    {
        namePerson.text = _name;

        // The flash fades in over 0.5 s, the avatar is swapped while the flash covers it, and then
        // it fades out over 0.5 s; the new text starts typing at once and does not wait for the
        // flash.
        HOTween.To(flash, 0.5f, new TweenParms().Prop("alpha", 1).
            OnComplete((p_callbackData) =>
            {
                avatar.mainTexture = Resources.Load<Texture2D>("Characters/" + _name);
                HOTween.To(flash, 0.5f, new TweenParms().Prop("alpha", 0).
                    OnComplete((callbackData) =>
                    {
                    }));
            }));
        ChangeDialog(_dialog);
    }


    public void ChangeDialog(string _dialog)
    {
        textFinished = false;
        textStarted = false;

        string myName = SaveGame<DRSaveGame>.LoadedSaveGame.GetMyName();

        fullText = Localization.Get(_dialog).Replace("[NAME_PLAYER]", myName);
        dialog.text = string.Empty;
        // Stops any earlier typing so two coroutines never append to the same label.
        StopAllCoroutines();
        StartCoroutine(TypeText());
    }

    IEnumerator TypeText()
    {
        foreach (char letter in fullText.ToCharArray())
        {
            // Once a click sets textFinished, the loop runs on without adding letters, because
            // Update has already written the full text.
            if (!textFinished)
            {
                dialog.text += letter;
                if (sound)
                    SoundManager.Instance.PlaySound(sound, 1, Random.Range(0.95f, 1.05f));
                // Each letter waits one frame plus letterPause, so 20 letters at 0.05 s take about
                // 1 s plus 20 frames.
                yield return 0;
                yield return new WaitForSeconds(letterPause);
                textStarted = true;
            }
        }
        textFinished = true;
    }

    void Update()
    {
        if(textStarted)
        {
            if (Input.GetMouseButtonDown(0))
            {
                dialog.text = fullText;
                textFinished = true;
            }
        }
    }
}
