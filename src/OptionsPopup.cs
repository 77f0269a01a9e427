/*
 * Runs the options window: it shows and stores the music, sound and axis-invert settings, logs in
 * to or out of Facebook, and cycles the game language with two arrow buttons. Start caches the
 * save game and the arrows' rest positions, which Open and the handlers rely on later. Open reads
 * the current state into the widgets and subscribes every handler. Close removes those handlers,
 * so opening the window again does not stack them. Facebook results come back through the
 * Blackboard onFbRequest event and redraw the Facebook area, while arrow presses move through the
 * wrapped language index to a new flag texture.
 */
using Holoville.HOTween;
using UnityEngine;

public class OptionsPopup : DRWindow
{
	[SerializeField]
	private GameObject closeCross;

	[SerializeField]
	private UISwitch musicSwitch;

	[SerializeField]
	private UISwitch soundSwitch;

	[SerializeField]
	private UISwitch invertX;

	[SerializeField]
	private UISwitch invertY;

	[SerializeField]
	private UITexture languageSp;

	[SerializeField]
	private GameObject leftArrow;

	[SerializeField]
	private GameObject rightArrow;

	[SerializeField]
	private GameObject fbBtn;

	[SerializeField]
	private GameObject restoreBtn;

	[SerializeField]
	private GameObject fbLoginRewardGrp;

	[SerializeField]
	private GameObject fbRewardPremium;

	[SerializeField]
	private UILabel fbBtnLbl;

	[SerializeField]
	private UILabel appVersionLbl;

	[SerializeField]
	private UILabel fbRewardLbl;

	[SerializeField]
	private UILabel fbRewardPremiumLbl;

	/// <summary>
	/// Assigned in Start; Open and every handler read it, so they depend on Start having run first.
	/// </summary>
	private DRSaveGame saveGame;

	/// <summary>
	/// Rest positions taken in Start. Presses offset from these fixed values rather than the
	/// arrow's current position, so repeated presses never drift.
	/// </summary>
	private Vector3 leftArrowPos;

	private Vector3 rightArrowPos;

	private string originalLanguage;

	/// <summary>
	/// Index into Localization.knownLanguages. Open sets it from the current language, and
	/// ChangeLanguage keeps it in range by wrapping.
	/// </summary>
	private int langInt;

	protected override void Start()
	{
		this.saveGame = SaveGame<DRSaveGame>.LoadedSaveGame;
		// With the finger reticle the invert options are hidden and the audio switches move into
		// their space. Setting world positions with x and z at 0 centres them. The sound switch is
		// placed 40 units below the music switch's new height.
		if (DRInput.Instance.useFingerReticle)
		{
			this.invertX.gameObject.SetActive(false);
			this.invertY.gameObject.SetActive(false);
			this.musicSwitch.transform.position = new Vector3(0f, this.musicSwitch.transform.position.y - 30f, 0f);
			this.soundSwitch.transform.position = new Vector3(0f, this.musicSwitch.transform.position.y - 40f, 0f);
		}
		// "n0" formats the reward with group separators and no decimals, for example 25000 shows
		// as "+25,000" in an English culture.
		this.fbRewardLbl.text = "+" + GameInitializer.Instance.GetActiveData().facebookReward.ToString("n0");
		// Integer division drops the remainder, so 25000 shows as "+25k" and 2500 shows as "+2k".
		this.fbRewardPremiumLbl.text = "+" + (GameInitializer.Instance.GetActiveData().facebookReward / 1000).ToString("n0") + "k";
		this.leftArrowPos = this.leftArrow.transform.localPosition;
		this.rightArrowPos = this.rightArrow.transform.localPosition;
		this.appVersionLbl.text = "v" + Blackboard.Instance.BUNDLE_VERSION;
		base.Start();
	}

	public override void Open()
	{
		base.Open();
		// Falls back to index 0 when the active language is not in knownLanguages.
		this.langInt = 0;
		for (int i = 0; i < Localization.knownLanguages.Length; i++)
		{
			if (Localization.language == Localization.knownLanguages[i])
			{
				this.langInt = i;
				break;
			}
		}
		this.musicSwitch.value = this.saveGame.music;
		this.soundSwitch.value = this.saveGame.sound;
		this.invertX.value = this.saveGame.invertX;
		this.invertY.value = this.saveGame.invertY;
		this.restoreBtn.gameObject.SetActive(false);
		// Each handler added here is removed again in Close.
		UIEventListener.Get(this.closeCross).onClick += new UIEventListener.VoidDelegate(this.Close);
		UIEventListener.Get(this.leftArrow).onPress += new UIEventListener.BoolDelegate(this.OnArrowPress);
		UIEventListener.Get(this.rightArrow).onPress += new UIEventListener.BoolDelegate(this.OnArrowPress);
		UIEventListener.Get(this.fbBtn).onClick += new UIEventListener.VoidDelegate(this.OnFbTouch);
		UIEventListener.Get(this.restoreBtn).onClick += new UIEventListener.VoidDelegate(this.OnRestoreTouch);
		if (Blackboard.Instance.premiumMode)
		{
			this.restoreBtn.SetActive(false);
		}
		this.musicSwitch.onSwitchChange += new UISwitch.OnSwitchChange(this.OnSwitchChange);
		this.soundSwitch.onSwitchChange += new UISwitch.OnSwitchChange(this.OnSwitchChange);
		this.invertX.onSwitchChange += new UISwitch.OnSwitchChange(this.OnSwitchChange);
		this.invertY.onSwitchChange += new UISwitch.OnSwitchChange(this.OnSwitchChange);
		Blackboard.Instance.onFbRequest += new Blackboard.OnFbLogin(this.OnFbRequest);
		this.SwitchFbGraphics(FB.IsLoggedIn);
		this.SetLanguageFlag();
		// Recorded last, after the flag is set, so Close can log one event if the language differs
		// when the window shuts.
		this.originalLanguage = Localization.language;
	}

	public override void Close(GameObject _target)
	{
		UIEventListener.Get(this.closeCross).onClick -= new UIEventListener.VoidDelegate(this.Close);
		UIEventListener.Get(this.leftArrow).onPress -= new UIEventListener.BoolDelegate(this.OnArrowPress);
		UIEventListener.Get(this.rightArrow).onPress -= new UIEventListener.BoolDelegate(this.OnArrowPress);
		UIEventListener.Get(this.fbBtn).onClick -= new UIEventListener.VoidDelegate(this.OnFbTouch);
		this.musicSwitch.onSwitchChange -= new UISwitch.OnSwitchChange(this.OnSwitchChange);
		this.soundSwitch.onSwitchChange -= new UISwitch.OnSwitchChange(this.OnSwitchChange);
		this.invertX.onSwitchChange -= new UISwitch.OnSwitchChange(this.OnSwitchChange);
		this.invertY.onSwitchChange -= new UISwitch.OnSwitchChange(this.OnSwitchChange);
		Blackboard.Instance.onFbRequest -= new Blackboard.OnFbLogin(this.OnFbRequest);
		// Only a net change is logged, so stepping away from the language and back to it logs
		// nothing.
		if (Localization.language != this.originalLanguage)
		{
			EventTracker.Instance.SimpleLog("Language Change", Localization.language);
		}
		base.Close(_target);
	}

	private void OnLocalize()
	{
		this.fbBtnLbl.text = ((!FB.IsLoggedIn) ? Localization.Get("_FB_LOGIN") : Localization.Get("_FB_LOGOUT"));
	}

	/// <summary>
	/// The reward badges depend on whether the save game has ever logged in to Facebook, not on the
	/// current session. If it never has, premium mode shows the premium badge and other modes show
	/// the normal reward group. After any past login both are hidden and the button moves to local
	/// (0, -165).
	/// </summary>
	private void SwitchFbGraphics(bool _isLogged)
	{
		if (!this.saveGame.hasLoggedInFb)
		{
			if (Blackboard.Instance.premiumMode)
			{
				this.fbLoginRewardGrp.SetActive(false);
				this.fbRewardPremium.SetActive(true);
			}
			else
			{
				this.fbLoginRewardGrp.SetActive(true);
				this.fbRewardPremium.SetActive(false);
			}
		}
		else
		{
			this.fbLoginRewardGrp.SetActive(false);
			this.fbRewardPremium.SetActive(false);
		}
		this.fbBtnLbl.text = ((!FB.IsLoggedIn) ? Localization.Get("_FB_LOGIN") : Localization.Get("_FB_LOGOUT"));
		if (this.saveGame.hasLoggedInFb)
		{
			this.fbBtn.transform.localPosition = new Vector3(0f, -165f, 0f);
		}
	}

	/// <summary>
	/// Toggles the login state. The outcome arrives later through onFbRequest, which redraws the
	/// button via OnFbRequest.
	/// </summary>
	private void OnFbTouch(GameObject _target)
	{
		if (FB.IsLoggedIn)
		{
			Blackboard.Instance.FbLogout("Options Popup");
		}
		else
		{
			Blackboard.Instance.FbLogin("Options Popup", null);
		}
	}

	private void OnRestoreTouch(GameObject _target)
	{
		// Closes this window before the shop opens and restores purchases.
		this.Close(false);
		BravoShop.Instance.Open("Options Restore", false, false);
		BravoShop.Instance.RestoreProducts();
	}

	private void OnFbRequest(bool _isLogged)
	{
		this.SwitchFbGraphics(_isLogged);
	}

	/// <summary>
	/// On press the arrow slides 5 units outward (left to x-5, right to x+5) over 0.1 s, and on
	/// release it slides back to its rest position. For a left arrow resting at x = -200, a press
	/// moves it to -205. Killing the running tween first keeps a press tween and a release tween
	/// from fighting. The language changes only on press.
	/// </summary>
	private void OnArrowPress(GameObject _target, bool _isPressed)
	{
		bool flag = _target == this.leftArrow;
		Vector3 to = (!flag) ? this.rightArrowPos : this.leftArrowPos;
		if (_isPressed)
		{
			to.x += (!flag) ? 5 : -5;
		}
		HOTween.Kill(_target.transform);
		HOTween.To(_target.transform, 0.1f, new TweenParms().Prop("localPosition", to));
		if (_isPressed)
		{
			this.ChangeLanguage(flag);
		}
	}

	private void OnSwitchChange(UISwitch _switch, bool _isOn)
	{
		// Music and sound go through Blackboard, while the invert flags are written straight into
		// the save game.
		if (_switch == this.musicSwitch)
		{
			Blackboard.Instance.SetMusic(_isOn, false);
		}
		else if (_switch == this.soundSwitch)
		{
			Blackboard.Instance.SetSound(_isOn, false);
		}
		else if (_switch == this.invertX)
		{
			this.saveGame.invertX = this.invertX.value;
		}
		else if (_switch == this.invertY)
		{
			this.saveGame.invertY = this.invertY.value;
		}
	}

	private void ChangeLanguage(bool _isLeftArrow)
	{
		// Right steps forward and left steps back, wrapping at both ends. With five languages,
		// left from 0 gives 4 and right from 4 gives 0.
		this.langInt += ((!_isLeftArrow) ? 1 : -1);
		if (this.langInt < 0)
		{
			this.langInt = Localization.knownLanguages.Length - 1;
		}
		else if (this.langInt >= Localization.knownLanguages.Length)
		{
			this.langInt = 0;
		}
		Blackboard.Instance.SetLanguage(Localization.knownLanguages[this.langInt], true);
		this.SetLanguageFlag();
	}

	private void SetLanguageFlag()
	{
		Debug.Log("Languages/flag_" + Localization.language);
		// Loads the flag for the active language code from Resources. When no such asset exists,
		// Resources.Load returns null and the texture is cleared.
		this.languageSp.mainTexture = (Resources.Load("Languages/flag_" + Localization.language) as Texture);
	}
}
