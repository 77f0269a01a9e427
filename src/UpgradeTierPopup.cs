using UnityEngine;

/// <summary>
/// Offers the equipped car's next tier for cash or gold, at the active sample's tier prices. Short
/// of money, it closes and opens the shop.
/// </summary>
public class UpgradeTierPopup : DRWindow
{
	[SerializeField] private UILabel cashLbl = null;
	[SerializeField] private UILabel goldLbl = null;
	[SerializeField] private GameObject cashBtn = null;
	[SerializeField] private GameObject goldBtn = null;

	public delegate void TierUpgradedHandler();
	public event TierUpgradedHandler OnTierUpgraded;

	private MainMenu menu;
	private int cashPrice;
	private int goldPrice;

	/// <summary>
	/// Prices the next tier of the car; false when there is none to buy (the last tier, or no price
	/// for it).
	/// </summary>
	public bool Setup(string _carName, MainMenu _menu)
	{
		menu = _menu;
		int tier = Blackboard.saveGame.GetCarTier(_carName, true);
		// Tiers count from 1 in the price lists: the car's next tier is its group + 2.
		cashPrice = GameInitializer.Instance.GetActiveData().GetTierUpgradePrice(tier + 2, true);
		goldPrice = GameInitializer.Instance.GetActiveData().GetTierUpgradePrice(tier + 2, false);
		cashLbl.text = cashPrice.ToString("n0");
		goldLbl.text = goldPrice.ToString("n0");
		int lastTier = System.Enum.GetNames(typeof(Tiers)).Length / 2 - 1;
		return tier < lastTier && cashPrice != -1;
	}

	public override void Open()
	{
		UIEventListener.Get(cashBtn).onClick += OnCashTouch;
		UIEventListener.Get(goldBtn).onClick += OnGoldTouch;
		base.Open();
	}

	public override void Close(bool _withAnimation)
	{
		UIEventListener.Get(cashBtn).onClick -= OnCashTouch;
		UIEventListener.Get(goldBtn).onClick -= OnGoldTouch;
		base.Close(_withAnimation);
	}

	private void OnCashTouch(GameObject _target)
	{
		Buy(true, cashPrice);
	}

	private void OnGoldTouch(GameObject _target)
	{
		Buy(false, goldPrice);
	}

	private void Buy(bool _isCash, int _price)
	{
		if (!Blackboard.Instance.BuyIfMoneyIsEnough(-_price, _isCash))
		{
			Close(false);
			menu.ShowShopPopup("Buy Upgrade", true);
			return;
		}
		Blackboard.saveGame.UpgradeCarTier();
		Blackboard.Instance.Save();
		if (OnTierUpgraded != null)
			OnTierUpgraded();
		Close(false);
	}
}
