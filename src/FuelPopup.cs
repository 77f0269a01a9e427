using UnityEngine;

/// <summary>
/// Fills the fuel tank for the active sample's gold price. Short of gold, it closes and raises
/// showShopSinceMoneyIsntEnough, whose handlers open the shop.
/// </summary>
public class FuelPopup : DRWindow
{
	[SerializeField] private UILabel priceLbl = null;
	[SerializeField] private GameObject fillBtn = null;

	public delegate void ShowShopHandler();
	public event ShowShopHandler showShopSinceMoneyIsntEnough;

	public override void Open()
	{
		priceLbl.text = GameInitializer.Instance.GetActiveData().FuelRefillGoldPrice.ToString("n0");
		UIEventListener.Get(fillBtn).onClick += OnFillTouch;
		base.Open();
	}

	public override void Close(bool _withAnimation)
	{
		UIEventListener.Get(fillBtn).onClick -= OnFillTouch;
		base.Close(_withAnimation);
	}

	/// <summary>
	/// A full tank costs nothing and is left as it is.
	/// </summary>
	private void OnFillTouch(GameObject _target)
	{
		DRSaveGame saveGame = Blackboard.saveGame;
		if (saveGame.fuel < saveGame.maxFuel)
		{
			if (!Blackboard.Instance.BuyIfMoneyIsEnough(GameInitializer.Instance.GetActiveData().FuelRefillGoldPrice, false))
			{
				Close(false);
				if (showShopSinceMoneyIsntEnough != null)
					showShopSinceMoneyIsntEnough();
				return;
			}
			Blackboard.Instance.FillFuel(EventTracker.FillFuel.Modes.GasWindow);
		}
		Close(false);
	}
}
