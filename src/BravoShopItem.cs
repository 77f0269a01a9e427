using UnityEngine;

/// <summary>
/// One in-app product. The buttons point at the prefab; BravoShop makes the instances that the store's
/// answers reach, found with BravoShop.SearchItem.
/// </summary>
public class BravoShopItem : MonoBehaviour
{
	public enum ShopItemStore { ITUNES, GOOGLE }

	public delegate void StatusChangeDelegate(bool _status);
	/// <summary>
	/// Carries CanBePurchased whenever it may have changed: the price arrived, a purchase started or
	/// ended.
	/// </summary>
	public event StatusChangeDelegate OnStatusChangeEvent;

	public string inGameItemName;
	public string itunesProductId;
	public string premiumItunesProductId;
	public string googleProductId;
	/// <summary>
	/// A consumable can be bought again and again; any other stays bought, saved on the device.
	/// </summary>
	public bool consumable = true;
	public bool isOffer;

	private int rewardQuantity;
	private bool purchasing;

	/// <summary>
	/// The store's price text and currency; null until the store has listed the product.
	/// </summary>
	public string Price { get; private set; }
	public string CurrencyCode { get; private set; }

	public int RewardQuantity
	{
		get { return rewardQuantity; }
	}

	public string GetProductId(ShopItemStore _store)
	{
		return _store == ShopItemStore.ITUNES ? itunesProductId : googleProductId;
	}

	public void SetRewardQuantity(int _quantity)
	{
		rewardQuantity = _quantity;
	}

	public bool IsPurchased()
	{
		return !consumable && PlayerPrefs.GetInt(PurchasedKey()) == 1;
	}

	public bool CanBePurchased()
	{
		return Price != null && !purchasing && !IsPurchased();
	}

	public void Buy()
	{
		BravoShop.Instance.Buy(this);
	}

	public void SetStoreInfo(string _price, string _currencyCode)
	{
		Price = _price;
		CurrencyCode = _currencyCode;
		StatusChanged();
	}

	public void StartPurchase()
	{
		purchasing = true;
		StatusChanged();
	}

	public void EndPurchase(bool _paid)
	{
		purchasing = false;
		if (_paid && !consumable)
		{
			PlayerPrefs.SetInt(PurchasedKey(), 1);
			PlayerPrefs.Save();
		}
		StatusChanged();
	}

	private string PurchasedKey()
	{
		return "BravoShopPurchased_" + googleProductId;
	}

	private void StatusChanged()
	{
		if (OnStatusChangeEvent != null) OnStatusChangeEvent(CanBePurchased());
	}
}
