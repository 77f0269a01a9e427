/*
 * Shows a drop-down banner when a car upgrade finishes or a copilot contract ends, and queues
 * notices that arrive meanwhile. Start hides the object and subscribes to the save's two events,
 * and OnDestroy removes them. A banner drops in with a bounce, waits notificationLifeTime, then
 * rises out. When it finishes rising, the oldest queued notice is shown, or the object is hidden
 * again. The object being active marks a banner in progress, which is why incoming notices queue
 * while it is active. Good notices use the good colour set, an extra sound and particles.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;

public class NotificationController : MonoBehaviour
{
    [SerializeField] private AudioClip fallClip = null;
    [SerializeField] private AudioClip raiseClip = null;
    [SerializeField] private AudioClip finishUpgradeClip = null;
    [SerializeField] private GameObject upgradeParticles = null;
    
    [SerializeField] private UILabel upperLbl                   = null;
    [SerializeField] private UILabel detailsLbl                 = null;
    public float notificationLifeTime                           = 2f;
    public Color goodColor;
    public Color goodGradientBottomColor;
    public Color goodOutlineColor;
    public Color badColor;
    public Color badGradientBottomColor;
    public Color badOutlineColor;

    /// <summary>
    /// Notices waiting while a banner is on screen, shown in arrival order.
    /// </summary>
    private List<Notification> notificationsArray;
    private GameObject upgradeParticlesInstance;
    
    class Notification
    {
        public string upperStr;
        public string lowerStr;
        public bool isGoodNotification;

        public Notification(string _upperStr, string _lowerStr, bool _isGoodNotification)
        {
            upperStr = _upperStr;
            lowerStr = _lowerStr;
            isGoodNotification = _isGoodNotification;
        }
    }
    
    void Start()
    {
        notificationsArray = new List<Notification>();
        gameObject.SetActive(false);
        
        var account = Blackboard.saveGame;
        account.onCarUpgradeFinished += OnCarUpgrade;
        account.onCopilotContractEnded += OnCopilotContractEnded;
    }

    void OnDestroy()
    {
        var account = Blackboard.saveGame;
        account.onCarUpgradeFinished -= OnCarUpgrade;
        account.onCopilotContractEnded -= OnCopilotContractEnded;
    }

    void OnCopilotContractEnded(string _copilotName, Task<TaskTypes> _task)
    {
        ShowNotification(_copilotName, Localization.Get("_CONTRACT_ENDED"), false);
    }

    void OnCarUpgrade(string _carName, CarSpecs.SpecType _specType, int _specLevel, int _carLevel)
    {
        // The detail key is built from the spec type's name, so a type named X gives
        // "_X_UPGRADED".
        ShowNotification(Blackboard.carBuilder.GetDisplayNameByUniqueName(_carName), Localization.Get("_" + _specType + "_UPGRADED"), true);
    }

    void ShowNotification(string _upper, string _lower, bool _isGoodNotification, bool _isRecovered = false)
    {
        // While a banner is showing, a notice is queued unless it matches the one on screen or one
        // already queued, so duplicates are dropped. _isRecovered skips this check for notices
        // taken off the queue, which are shown even though the object is still active.
        if (gameObject.activeSelf && !_isRecovered)
        {
            if (upperLbl.text == _upper && detailsLbl.text == _lower)
                return;

            for (int i = 0; i < notificationsArray.Count; i++) {
                if (notificationsArray[i].upperStr == _upper && notificationsArray[i].lowerStr == _lower)
                    return;
            }

            notificationsArray.Add(new Notification(_upper, _lower, _isGoodNotification));
            return;
        }

        gameObject.SetActive(true);

        upperLbl.text = _upper;
        detailsLbl.text = _lower;
        SetDetailLabelColor(_isGoodNotification);

        // The drop takes 1 second, and the particles start at 0.35 of it, which is 0.35 seconds
        // in.
        float time = 1f;
        // Drops to a fixed on-screen spot; DelayedHideNotification later raises it to y = 26 at
        // the same x.
        HOTween.To(transform, time, new TweenParms()
            .Prop("localPosition", new Vector3(-3.4f, -82.7f, 0))
            .Ease(EaseType.EaseOutBounce)
            .OnComplete(OnFirstTweenFinish));

        if (_isGoodNotification)
            StartCoroutine(ShowParticles(time * 0.35f));

        SoundManager.Instance.PlaySound(fallClip);
    }

	private System.Collections.IEnumerator ShowParticles( float _delay )
	{
		yield return new WaitForSeconds( _delay );
		
		SoundManager.Instance.PlaySound(finishUpgradeClip);
		upgradeParticlesInstance = Instantiate( upgradeParticles ) as GameObject;
		upgradeParticlesInstance.transform.parent = transform;
		upgradeParticlesInstance.transform.localPosition = Vector3.one;
	}

    IEnumerator DelayedHideNotification()
    {
        yield return new WaitForSeconds(notificationLifeTime);
        
        SoundManager.Instance.PlaySound(raiseClip);
        HOTween.To(transform, 1, new TweenParms()
            .Prop("localPosition", new Vector3(-3.4f, 26, 0))
            .Ease(EaseType.EaseInOutBack)
            .OnComplete(OnSecondTweenFinish));
    }

    void OnFirstTweenFinish()
    {
       StartCoroutine(DelayedHideNotification());
    }

    void OnSecondTweenFinish()
    {
      // This banner's particle instance is removed before the next banner starts or the object
      // hides.
      DestroyImmediate(upgradeParticlesInstance);
       // Taking index 0 keeps arrival order, and the object stays active through the switch to the
       // next notice.
       if (notificationsArray.Count != 0)
        {
            Notification notification = notificationsArray[0];
			notificationsArray.RemoveAt(0);
            ShowNotification(notification.upperStr, notification.lowerStr, notification.isGoodNotification, true);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Each branch sets the text colour, gradient bottom and outline (effect) colour together, so
    /// no part of the previous banner's colours carries over.
    /// </summary>
    void SetDetailLabelColor(bool _isGoodNotification)
    {
        if (_isGoodNotification)
        {
            detailsLbl.color = goodColor;
            detailsLbl.gradientBottom = goodGradientBottomColor;
            detailsLbl.effectColor = goodOutlineColor;
        }
        else
        {
            detailsLbl.color = badColor;
            detailsLbl.gradientBottom = badGradientBottomColor;
            detailsLbl.effectColor = badOutlineColor;
        }
    }
}
