/*
 * A confirmation window that offers an item for the other currency. Setup stores the price,
 * currency flag, discount and callback and fills the labels. Open wires the buy and cross buttons,
 * and the buy handler deducts the money, runs the callback and then closes. Setup must run before
 * the buy button is pressed, because OnBuyTouch reads the stored fields and invokes callback
 * directly, so the callback must not be null.
 */
using UnityEngine;

public class BuyUsingOtherMoneyPopup : DRWindow 
{
	[SerializeField] private UILabel titleLbl = null;
	[SerializeField] private UILabel descLbl = null;
	[SerializeField] private UILabel priceLbl = null;
	[SerializeField] private UISprite cashSp = null;
	[SerializeField] private UISprite goldSp = null;
	[SerializeField] private GameObject buyBtn = null;
	[SerializeField] private GameObject crossBtn = null;

	private int price;
	private float discount;
	private bool isCash;
	private System.Action callback;

	public void Setup (bool _isCash, int _price, int _oldPrice, float _discount, string _titleKey, System.Action _callback)
	{
		price = _price;
		callback = _callback;
		isCash = _isCash;
		discount = _discount;

		titleLbl.text = Localization.Get(_titleKey);

		// cash holds the lowercased name of the currency being paid with (cash when _isCash,
		// otherwise gold), and gold holds the name of the other currency.
		string cash = _isCash ? Localization.Get("_cash").ToLower() : Localization.Get("_gold").ToLower();
		string gold = _isCash ? Localization.Get("_gold").ToLower() : Localization.Get("_cash").ToLower();
		// Amounts use the "n0" format, so 12500 shows as "12,500" under an English culture;
		// _oldPrice fills the unavailable amount and _price fills the available one.
		descLbl.text = Localization.Get("_buyUsingOtherMoneyDescription").Replace("[UNAVAILABLE_MONEY_AMOUNT]", _oldPrice.ToString("n0"))
			.Replace("[AVAILABLE_MONEY_AMOUNT]", _price.ToString("n0"))
			.Replace("[AVAILABLE_MONEY_TYPE]", cash)
			.Replace("[UNAVAILABLE_MONEY_TYPE]", gold);

		priceLbl.text = _price.ToString("n0");

		// Only the icon matching _isCash is shown beside the price.
		cashSp.gameObject.SetActive(_isCash);
		goldSp.gameObject.SetActive(!_isCash);
	}

	public override void Open()
	{
		// Every handler added here is removed in Close, so each Open/Close pair leaves the button
		// listeners balanced.
		UIEventListener.Get(buyBtn).onClick += OnBuyTouch;
		UIEventListener.Get(crossBtn).onClick += Close;
		base.Open();
	}

	public override void Close(bool _withAnimation)
	{
		UIEventListener.Get(buyBtn).onClick -= OnBuyTouch;
		UIEventListener.Get(crossBtn).onClick -= Close;
		base.Close(_withAnimation);
	}
	
	void OnBuyTouch(GameObject _target)
	{
		// The price is negated so that ModifyMoney deducts it from the chosen currency, and the
		// stored discount is passed along with it.
		Blackboard.saveGame.ModifyMoney(-price, isCash, discount);
		callback();
		Close(_target);
	}
}
