/*
 * Adds an optional extra close control, which is subscribed on enable and unsubscribed on disable
 * so that enabling the window again adds no second handler.
 */
using UnityEngine;

public class DefaultPopup : DRWindow 
{
	public GameObject closeX;

	protected override void OnEnable()
	{
		base.OnEnable();
		if(closeX != null)
			UIEventListener.Get(closeX).onClick += Close;
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		if(closeX != null)
			UIEventListener.Get(closeX).onClick -= Close;
	}
}
