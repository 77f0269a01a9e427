/*
 * Shows one power-up offer with its costs, name and icon, and buys it for free, soft or hard
 * currency. Initialize wires the buttons, picks which ones are visible and slides the panel in. A
 * successful purchase plays particles and sound, registers the power-up with GameMode and asks the
 * owning shop to close the panel. Close sends tracking info and slides the panel out, returning
 * the tween length.
 */
using UnityEngine;
using Holoville.HOTween;

public class PowerUpItemShop : MonoBehaviour {

	public UIEventListener btnHard;
	public UIEventListener btnCoin;
	public UIEventListener btnFree;
	public UILabel costSoft;
	public UILabel costHard;
	public UILabel namePowerUp;
	public UISprite iconPowerUp;
	public ParticleSystem particlesInScene;
	public AudioClip sound;
	
	private PowerUps powerUpInfo;
	private PowerUpsShop powerUpShop;
	
	//flags events
	private bool bought = false;
	private bool hardCoinUsed = false;
	
	public void Initialize(PowerUps _powerUp, PowerUpsShop _powerUpShop)
	{
		btnFree.onClick += HandleOnFreeClick;
		btnHard.onClick += HandleOnHardClick;
		btnCoin.onClick += HandleOnCoinClick;
		powerUpShop = _powerUpShop;
		powerUpInfo = _powerUp;
		costHard.text = powerUpInfo.hardCost.ToString();
		costSoft.text = powerUpInfo.softCost.ToString();
		iconPowerUp.spriteName = powerUpInfo.nameSprite;
		namePowerUp.text = powerUpInfo.nameKey;
		 
		// If any free power-ups are left, only the free button shows; otherwise the coin and hard
		// buttons show.
		if(SaveGame<DRSaveGame>.LoadedSaveGame.freePowerUps > 0)
		{
			btnFree.gameObject.SetActive(true);
			btnCoin.gameObject.SetActive(false);
			btnHard.gameObject.SetActive(false);
		}
		else
		{
			btnFree.gameObject.SetActive(false);
			btnCoin.gameObject.SetActive(true);
			btnHard.gameObject.SetActive(true);
		}
		
		// Runs after the free check, so in premium mode the hard button stays hidden, and the coin
		// button is widened and placed at y -6.
		if(Blackboard.Instance.premiumMode)
		{
			UISprite sprite = btnCoin.GetComponent<UISprite>();
			sprite.transform.localPosition = Vector3.down * 6;
			sprite.width = 184;
			btnHard.gameObject.SetActive(false);
		}
		
		gameObject.SetActive(true);
		// Slides to x 0 and keeps y; the time-scale independent update lets the tween play while
		// game time is stopped.
		HOTween.To(transform, 0.5f, new TweenParms().Prop("localPosition", new Vector3(0,transform.localPosition.y,0)).Ease(EaseType.EaseOutSine).UpdateType(UpdateType.TimeScaleIndependentUpdate));
	}
	
	public float Close()
	{
		if (powerUpInfo!=null)
		{
			new EventTracker.PowerUpShowTrackingInfo(powerUpInfo.nameKey,bought,powerUpInfo.softCost,powerUpInfo.hardCost,0.0f, hardCoinUsed);
		}
		
		float duration = 0.3f;
		
		HOTween.To(transform, duration, new TweenParms().Prop("localPosition", new Vector3(-300,transform.localPosition.y,0)).Ease(EaseType.EaseInSine));
		// Returned so a caller knows how long the 0.3 s slide-out lasts.
		return duration;
	}
	
	private void HandleOnHardClick(GameObject _target)
	{
		if(Blackboard.Instance.BuyIfMoneyIsEnough(powerUpInfo.hardCost,false))
		{
			OnPurchase(powerUpInfo);
			hardCoinUsed = true;
		}
	}
	
	private void HandleOnCoinClick(GameObject _target)
	{
		if(Blackboard.Instance.BuyIfMoneyIsEnough(powerUpInfo.softCost,true))
		{
			OnPurchase(powerUpInfo);
			hardCoinUsed = false;
		}
	}
	
	private void HandleOnFreeClick(GameObject _target)
	{
		SaveGame<DRSaveGame>.LoadedSaveGame.freePowerUps--;
		GameMode.Instance.ResumeTutorial();
		OnPurchase(powerUpInfo);
		hardCoinUsed = false;
	}
	
	public void OnPurchase(PowerUps _powerUp)
	{
		particlesInScene.gameObject.SetActive(true);
		particlesInScene.Play();
		SoundManager.Instance.PlaySound(sound);
		GameMode.Instance.RegisterPowerUp(_powerUp);
		
		if(powerUpShop)
		{
			bought = true;
			StartCoroutine(powerUpShop.Close(this));
		}
	}
}
