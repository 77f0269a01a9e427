/*
 * Drives the in-app shop through its own buttons: a shop with a window, close and restore buttons
 * and a message popup, item buttons added under the window, products listed with Store, and
 * purchases that the store fails or approves. Shop events are appended to events and credited
 * products to the CreditingShop, so each test checks both the order and the outcome. Each test
 * lists its products before building the shop, and lists them again after EngineLoop.Reset before
 * rebuilding.
 */
using System;
using System.Collections.Generic;
using Billing;
using UnityEngine;
using Xunit;

// The in-app shop: its window, an item button, the message popup and the restore button, over the
// store stand-in.
public class ShopTests : EngineTest
{
	private const string PACK = "com.game.pack1";
	private const string NO_ADS = "com.game.noads";

	// A shop of the game's kind, crediting in PurchaseSuccessful as the game's own shop does.
	private class CreditingShop : BravoShop
	{
		/// <summary>
		/// Entries read the product id, a space and the store, as "com.game.noads GOOGLE".
		/// </summary>
		public readonly List<string> credited = new List<string>();

		public override void PurchaseSuccessful(string _productId, BravoShopItem.ShopItemStore _store)
		{
			credited.Add(_productId + " " + _store);
		}
	}

	private CreditingShop shop;
	private GameObject window;
	private GameObject restore;
	private BravoShopMessagePopUp message;
	private readonly List<string> events = new List<string>();

	private static GameObject Child(GameObject parent, string name, params Type[] components)
	{
		GameObject go = Make(name, components);
		go.transform.parent = parent.transform;
		// Children are activated here, so they show once their parent is active.
		go.SetActive(true);
		return go;
	}

	private static BravoShopItem Product(string name, string productId, bool consumable)
	{
		BravoShopItem item = Make(name, typeof(BravoShopItem)).GetComponent<BravoShopItem>();
		item.inGameItemName = name;
		item.googleProductId = productId;
		item.consumable = consumable;
		return item;
	}

	// The shop with a closed window holding the restore button, and its message popup beside it.
	private void BuildShop()
	{
		GameObject root = Make("Shop", typeof(CreditingShop));
		shop = root.GetComponent<CreditingShop>();
		// Index 0 is the consumable PACK and index 1 the non-consumable NO_ADS; the tests address
		// them by index.
		shop.items = new[] { Product("_shopItem_0", PACK, true), Product("NoAds", NO_ADS, false) };
		window = Make("Window", typeof(BravoShopPopUp));
		window.transform.parent = root.transform;
		window.GetComponent<BravoShopPopUp>().closeButton = Child(window, "Close", typeof(UIEventListener)).GetComponent<UIEventListener>();
		restore = Child(window, "Restore", typeof(UIEventListener), typeof(BravoShopRestoreButton));
		restore.GetComponent<BravoShopRestoreButton>().restoreButton = restore.GetComponent<UIEventListener>();
		GameObject popup = Child(root, "Message", typeof(BravoShopMessagePopUp));
		message = popup.GetComponent<BravoShopMessagePopUp>();
		message.messageText = Child(popup, "Text", typeof(UILabel)).GetComponent<UILabel>();
		shop.popUp = window.GetComponent<BravoShopPopUp>();
		shop.restoreButton = restore.GetComponent<BravoShopRestoreButton>();
		shop.messagePopUp = message;
		// Activated last, so the shop's components wake with every reference already set.
		root.SetActive(true);
		// The handlers record opens with their context, closes, payments with item name and
		// receipt, and restores, in the order they fire.
		shop.OnShopOpen += (context, auto) => events.Add("open " + context);
		shop.OnShopCloseEvent += () => events.Add("close");
		shop.onPurchaseSuccesfull += (item, receipt, signature) => events.Add("paid " + item.inGameItemName + " " + receipt);
		shop.OnRestorePurchases += () => events.Add("restore");
	}

	private GameObject Button(BravoShopItem target, bool disabledIfBuyed)
	{
		GameObject go = Make("Buy " + target.name, typeof(UIEventListener), typeof(ShopItemButton));
		go.transform.parent = window.transform;
		ShopItemButton button = go.GetComponent<ShopItemButton>();
		button.shopitemTarget = target;
		// With disabledIfBuyed the button hides once its item is bought.
		button.disabledIfBuyed = disabledIfBuyed;
		button.buyButton = go.GetComponent<UIEventListener>();
		button.priceText = Child(go, "Price", typeof(UILabel)).GetComponent<UILabel>();
		button.nameText = Child(go, "Name", typeof(UILabel)).GetComponent<UILabel>();
		button.rewardText = Child(go, "Reward", typeof(UILabel)).GetComponent<UILabel>();
		Set(button, "offerSp", Child(go, "Offer", typeof(UISprite)).GetComponent<UISprite>());
		go.SetActive(true);
		return go;
	}

	[Fact]
	public void UnpaidPurchaseIsShownAsFailedAndGrantsNothingAndRestoreReportsNothingToRestore()
	{
		Store.ListProduct(PACK, "0,99", "EUR");
		BuildShop();
		GameObject buy = Button(shop.items[0], false);
		UIEventListener listener = buy.GetComponent<UIEventListener>();
		// The third argument shows the restore button; the second test passes false and the button
		// stays hidden.
		shop.Open("Shop Button", false, true);
		Assert.True(window.activeSelf);
		Assert.True(restore.activeSelf);
		// Until the store answers on the next frame, the price reads --- and the button stays
		// disabled, so nothing can be bought unpriced.
		Assert.Equal("---", buy.GetComponent<ShopItemButton>().priceText.text);
		Assert.False(listener.enabled);
		EngineLoop.Step(1f / 60f);
		Assert.Equal("0,99", buy.GetComponent<ShopItemButton>().priceText.text);
		Assert.True(listener.enabled);

		// No purchase was approved, so the store fails it on the next frame: the button re-enables
		// and the message switches from _PURCHASING to _PURCHASE_FAILED, hiding within 2.1 s.
		buy.SendMessage("OnClick");
		Assert.False(listener.enabled);
		Assert.Equal("_PURCHASING", message.messageText.text);
		EngineLoop.Step(1f / 60f);
		Assert.True(listener.enabled);
		Assert.True(message.gameObject.activeSelf);
		Assert.Equal("_PURCHASE_FAILED", message.messageText.text);
		Step(2.1f);
		Assert.False(message.gameObject.activeSelf);

		// Restore finds nothing; the events hold no paid entry and nothing is credited.
		restore.SendMessage("OnClick");
		Assert.Equal("_RESTORING", message.messageText.text);
		EngineLoop.Step(1f / 60f);
		Assert.Equal("_RESTORE_NOTHING", message.messageText.text);
		window.GetComponent<BravoShopPopUp>().closeButton.SendMessage("OnClick");
		Assert.False(window.activeSelf);
		Assert.False(shop.IsOpen);
		Assert.Equal(new[] { "open Shop Button", "restore", "close" }, events);
		Assert.Empty(shop.credited);
	}

	[Fact]
	public void OnlyTheApprovedPurchaseIsGrantedAndABoughtItemStaysBoughtAfterARestart()
	{
		Store.ListProduct(NO_ADS, "1,99", "EUR");
		BuildShop();
		EngineLoop.Step(1f / 60f);
		shop.Open("Options Restore", false, false);
		Assert.False(restore.activeSelf);
		GameObject buy = Button(shop.items[1], true);

		// Only the next purchase of NO_ADS is approved; its receipt reads "receipt:" plus the id,
		// and the shop credits it for GOOGLE.
		Store.ApproveNextPurchase(NO_ADS);
		buy.SendMessage("OnClick");
		EngineLoop.Step(1f / 60f);
		Assert.Equal(new[] { "open Options Restore", "paid NoAds receipt:" + NO_ADS }, events);
		Assert.Equal(new[] { NO_ADS + " GOOGLE" }, shop.credited);
		Assert.Equal("_PURCHASE_DONE", message.messageText.text);
		Assert.False(buy.activeSelf);

		// After the reset only NO_ADS is listed again: the rebuilt shop still sees it as bought
		// and hides its button, while the unlisted PACK cannot be bought.
		EngineLoop.Reset();
		events.Clear();
		Store.ListProduct(NO_ADS, "1,99", "EUR");
		BuildShop();
		shop.Open("Shop Button", false, true);
		Assert.False(Button(shop.items[1], true).activeSelf);
		Assert.True(shop.SearchItem(NO_ADS, BravoShopItem.ShopItemStore.GOOGLE).IsPurchased());
		Assert.False(shop.SearchItem(PACK, BravoShopItem.ShopItemStore.GOOGLE).CanBePurchased());
	}
}
