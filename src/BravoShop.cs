using System.Collections.Generic;
using Billing;
using UnityEngine;

/// <summary>
/// The in-app shop: its window, its items, and their purchases and restores through the store. It
/// lives across scenes; the game and the tracker listen to its events.
/// </summary>
public class BravoShop : MonoBehaviour
{
	public delegate void ShopOpenDelegate(string _context, bool _auto);
	public delegate void ShopEventDelegate();
	public delegate void PurchaseDelegate(BravoShopItem _item, string _receipt, string _signature);

	public event ShopOpenDelegate OnShopOpen;
	public event ShopEventDelegate OnShopCloseEvent;
	public event PurchaseDelegate onPurchaseSuccesfull;
	public event ShopEventDelegate OnRestorePurchases;

	/// <summary>
	/// The item prefabs; the shop works on instances of them.
	/// </summary>
	public BravoShopItem[] items;
	public BravoShopPopUp popUp;
	public BravoShopRestoreButton restoreButton;
	public BravoShopMessagePopUp messagePopUp;
	public float messageCloseDelay = 2f;

	protected List<BravoShopItem> shopItems = new List<BravoShopItem>();

	// The game is built for Google Play, as the item buttons and the tracker assume.
	private const BravoShopItem.ShopItemStore STORE = BravoShopItem.ShopItemStore.GOOGLE;

	public static BravoShop Instance { get; private set; }

	public bool IsOpen { get; private set; }

	public string ContextWhereOpened { get; private set; }

	private void Awake()
	{
		if (Instance != null && Instance != this)
		{
			Destroy(gameObject);
			return;
		}
		Instance = this;
		DontDestroyOnLoad(gameObject);

		InstantiateItems();
		SetRewards();

		List<string> productIds = new List<string>();
		foreach (BravoShopItem item in shopItems)
			productIds.Add(item.GetProductId(STORE));
		Store.QueryProducts(productIds.ToArray(), ProductsReceived);
	}

	protected virtual void InstantiateItems()
	{
		foreach (BravoShopItem prefab in items)
		{
			BravoShopItem item = Instantiate(prefab) as BravoShopItem;
			item.transform.parent = transform;
			shopItems.Add(item);
		}
	}

	/// <summary>
	/// Sets the items' reward quantities, once they exist.
	/// </summary>
	public virtual void SetRewards()
	{
	}

	/// <summary>
	/// Credits a paid or restored product.
	/// </summary>
	public virtual void PurchaseSuccessful(string _productId, BravoShopItem.ShopItemStore _store)
	{
		Debug.Log("Purchased " + _productId);
	}

	public BravoShopItem SearchItem(string _productId, BravoShopItem.ShopItemStore _store)
	{
		foreach (BravoShopItem item in shopItems)
		{
			if (item.GetProductId(_store) == _productId) return item;
		}
		return null;
	}

	/// <summary>
	/// The restore button shows only when _showRestoreButton is set; the options screen opens the
	/// shop to restore at once, without it.
	/// </summary>
	public void Open(string _context, bool _auto, bool _showRestoreButton)
	{
		ContextWhereOpened = _context;
		IsOpen = true;
		popUp.Open();
		restoreButton.gameObject.SetActive(_showRestoreButton);
		if (OnShopOpen != null) OnShopOpen(_context, _auto);
	}

	public void Close(GameObject _target)
	{
		if (!IsOpen) return;
		IsOpen = false;
		popUp.gameObject.SetActive(false);
		if (OnShopCloseEvent != null) OnShopCloseEvent();
	}

	public void Buy(BravoShopItem _item)
	{
		_item.StartPurchase();
		messagePopUp.Open("_PURCHASING");
		Store.Purchase(_item.GetProductId(STORE), (paid, receipt, signature) => PurchaseAnswered(_item, paid, receipt, signature));
	}

	public void RestoreProducts()
	{
		messagePopUp.Open("_RESTORING");
		Store.Restore(RestoreAnswered);
	}

	private void ProductsReceived(StoreProduct[] _products)
	{
		foreach (StoreProduct product in _products)
		{
			BravoShopItem item = SearchItem(product.productId, STORE);
			if (item != null) item.SetStoreInfo(product.priceText, product.currencyCode);
		}
	}

	private void PurchaseAnswered(BravoShopItem _item, bool _paid, string _receipt, string _signature)
	{
		_item.EndPurchase(_paid);
		if (_paid)
		{
			Grant(_item, _receipt, _signature);
			messagePopUp.Close("_PURCHASE_DONE", messageCloseDelay);
		}
		else
		{
			Debug.Log("Purchase not paid: " + _item.GetProductId(STORE));
			messagePopUp.Close("_PURCHASE_FAILED", messageCloseDelay);
		}
	}

	/// <summary>
	/// The restore is announced first, so the tracker knows the purchases that follow are restored.
	/// </summary>
	private void RestoreAnswered(string[] _productIds)
	{
		if (OnRestorePurchases != null) OnRestorePurchases();
		foreach (string productId in _productIds)
		{
			BravoShopItem item = SearchItem(productId, STORE);
			if (item == null) continue;
			item.EndPurchase(true);
			Grant(item, null, null);
		}
		messagePopUp.Close(_productIds.Length > 0 ? "_RESTORE_DONE" : "_RESTORE_NOTHING", messageCloseDelay);
	}

	private void Grant(BravoShopItem _item, string _receipt, string _signature)
	{
		PurchaseSuccessful(_item.GetProductId(STORE), STORE);
		if (onPurchaseSuccesfull != null) onPurchaseSuccesfull(_item, _receipt, _signature);
	}
}
