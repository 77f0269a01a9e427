using UnityEngine;

/// <summary>
/// Base for timed power-ups: Update counts enabled time and switches the power-up off when duration
/// is reached.
/// </summary>
public abstract class PowerUps : MonoBehaviour {

	public string nameKey;
	public string nameSprite;
	 
	public int softCost = 1000;
	public int hardCost = 2;
	
	public AudioClip powerUpOn;
	public AudioClip powerUpOff;
	
	public float duration = 0;
	protected float powerUpEnabledTime = 0;
	protected bool haveBeenInitialized = false;
	
	protected abstract void Initialize();
	
	protected abstract void ToggleOn ();
	
	protected abstract void ToggleOff ();
	
	protected virtual void Awake()
	{
		// Disabled until toggled on, so no time is counted before then.
		this.enabled = false;
	}
	
	public void Init()
	{
		// haveBeenInitialized is never set here, so each Init call runs Initialize again.
		if(!haveBeenInitialized)
			Initialize();
	}
	
	protected virtual void Update()
	{
		powerUpEnabledTime += Time.deltaTime;
		if(powerUpEnabledTime >= duration)
		{
			Toggle(false);
		}
	}
	
	public virtual void Toggle(bool _option)
	{
		if(_option)
		{
			// Turning on needs time left; once duration has run out, RechargeTime must reset the
			// timer first.
			if(this.enabled != _option && duration > powerUpEnabledTime)
			{
				SoundManager.Instance.PlaySound(powerUpOn);
				this.enabled = true;
				ToggleOn ();
			}
		}
		else
		{
			if(this.enabled != _option)
			{
				SoundManager.Instance.PlaySound(powerUpOff);
				this.enabled = false;
				ToggleOff ();
			}
		}
	}
	
	/// <summary>
	/// Recharges the time.
	/// </summary>
	public void RechargeTime()
	{
		powerUpEnabledTime = 0.0f;
	}
	
	/// <summary>
	/// Gets the progress.
	/// </summary>
	/// <returns>The progress.</returns>
	public float GetProgress()
	{
		// A duration of 0 makes this a division by zero.
		return powerUpEnabledTime / duration;
	}
	
	public float GetCurrentPercent()
	{
		return (duration-powerUpEnabledTime) / duration;
	}
	/// <summary>
	/// Gets the current time.
	/// </summary>
	/// <returns>The current time in format 00.0</returns>
	public string GetCurrentFormatedTime()
	{
		// Remaining seconds, e.g. 12.34 shows as "12.3".
		return (duration-powerUpEnabledTime).ToString("00.0");
	}

	/// <summary>
	/// Determines whether this instance is enabled.
	/// </summary>
	/// <returns><c>true</c> if this instance is enabled; otherwise, <c>false</c>.</returns>
	public bool IsEnabled()
	{
		return this.enabled;
	}
	
}
