/*
 * A yes/no prompt about leaving a unique offer. Each answer logs a GameAnalytics design event and
 * removes both button handlers. A yes advances the tutorial and a no reopens the linked popup, and
 * either one then closes this window.
 */
using UnityEngine;
using GameAnalyticsSDK;

public class ConfirmPopupExt : InfoPopup
{
	[SerializeField] private GameObject yes;
	[SerializeField] private GameObject no;

	[SerializeField] private InfoPopupExt popup;

	public override void Open ()
	{
		UIEventListener.Get(yes).onClick += Confirm;
		UIEventListener.Get(no).onClick += Cancel;
		base.Open();
	}
	
	void Confirm(GameObject o)
	{
		GameAnalytics.NewDesignEvent("LeavingUniqueOffer:UniqueOfferSPCar:Leave");
		// Removing both handlers on either answer keeps a later Open from adding duplicate
		// listeners.
		DesubscribeAll();
		TutorialManager.Instance.NextStage();
		Close();
	}
	
	void Cancel(GameObject o)
	{
		GameAnalytics.NewDesignEvent("LeavingUniqueOffer:UniqueOfferSPCar:Stay");
		DesubscribeAll();
		popup.Open();
		Close();
	}

	private void DesubscribeAll()
	{
		UIEventListener.Get(yes).onClick -= Confirm;
		UIEventListener.Get(no).onClick -= Cancel;
	}
}
