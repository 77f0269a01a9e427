/*
 * Tells the player which car tier is needed and offers navigation. Setup scans the save's cars for
 * one already at that tier to choose the message, fills the title, description and season labels,
 * and lays out the buttons. The button handlers then switch to car selection or change the map
 * season. Awake records the garage button's starting position so that Setup can restore it after
 * centring it for tier zero. Open and Close add and remove the click handlers in pairs.
 */
using UnityEngine;

public class CarTierInfoPopUp : DRWindow 
{
	[SerializeField] private UIEventListener goToGarageButton = null;
	[SerializeField] private UIEventListener goToTierButton = null;
	[SerializeField] private UILabel titleLbl = null;
	[SerializeField] private UILabel descLbl = null;
	[SerializeField] private UILabel seasonLbl = null;
	[SerializeField] private GameObject crossBtn = null;

	/// <summary>
	/// Ends up equal to the _neededTier passed to Setup, since it is incremented for display and
	/// then decremented; GoToTierHandler uses this value minus one as the season.
	/// </summary>
	private int currenttiter;
	private Vector3 originalButtonPosition;

	public void Setup (int _neededTier)
	{
		var account = SaveGame<DRSaveGame>.LoadedSaveGame;
		var carAlreadyFound = false;

		// The scan stops at the first car whose tier, queried with true as the second argument,
		// equals _neededTier.
		foreach (var carName in account.cars)
		{
			var carTier = account.GetCarTier(carName, true);

			if (carTier == _neededTier)
			{
				carAlreadyFound = true;
				break;
			}
		}

		var messageKey = carAlreadyFound ? "SELECT_CAR_TIER_MESSAGE" : "NEW_CAR_TIER_MESSAGE";
		// The shown values are one-based, so _neededTier 0 displays "1" in both the title and the
		// description.
		_neededTier++;

		titleLbl.text = Localization.Get("NEW_CAR_TIER_TITLE").Replace("[VALUE]", _neededTier.ToString());
		descLbl.text = Localization.Get(messageKey).Replace("[VALUE]", _neededTier.ToString());
		currenttiter = _neededTier - 1;

		// At tier 0 only the garage button is shown, moved to x = 0 so it sits centred. Otherwise
		// both buttons are shown, and the garage button goes back to the position saved in Awake.
		if (currenttiter == 0)
		{
			var pos = goToGarageButton.transform.localPosition;
			pos.x = 0;
			goToGarageButton.transform.localPosition = pos;
			goToTierButton.gameObject.SetActive(false);
		}
		else
		{
			goToGarageButton.transform.localPosition = originalButtonPosition;
			goToTierButton.gameObject.SetActive(true);
			seasonLbl.text = Localization.Get("_season") + " " + currenttiter.ToString();
		}

	}

	protected override void Awake()
	{
		base.Awake();
		originalButtonPosition = goToGarageButton.transform.localPosition;
	}

	public override void Open()
	{
		UIEventListener.Get(crossBtn).onClick += Close;
		goToGarageButton.onClick += GoToGarageHandler;
		goToTierButton.onClick += GoToTierHandler;

		base.Open();
	}

	public override void Close(bool _withAnimation)
	{
		UIEventListener.Get(crossBtn).onClick -= Close;
		goToGarageButton.onClick -= GoToGarageHandler;
		goToTierButton.onClick -= GoToTierHandler;

		base.Close(_withAnimation);
	}

	void GoToGarageHandler(GameObject _target)
	{
		MainMenu.Instance.Fsm.ChangeState(MainMenu.Instance.selectCarState);

		Close(false);
	}

	void GoToTierHandler(GameObject _target)
	{
		// For example, Setup(3) leaves currenttiter at 3, so this call changes to season 2.
		MainMenu.Instance.mapState.ChangeSeason(currenttiter - 1);

		Close(false);
	}
}
