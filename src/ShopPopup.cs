/*
 * Shows a shop window that fills each button from a matching item entry and adds that item's money
 * amount when a button is tapped. itemsBtns and items are parallel arrays paired by index.
 */
using System;
using UnityEngine;

public class ShopPopup : DRWindow
{
	[Serializable]
	private class ShopItem
	{
		public string itemName = "item name";

		public int money = 10;

		public float price = 0.99f;

		public ShopItemButton.ITEM_CLAIM claim;
	}

	[SerializeField]
	private GameObject closeCross;

	[SerializeField]
	private ShopItemButton[] itemsBtns;

	[SerializeField]
	private ShopPopup.ShopItem[] items;

	private DoubleSpriteButton prevTab;

	public override void Open()
	{
		UIEventListener.Get(this.closeCross).onClick += new UIEventListener.VoidDelegate(this.Close);
		// A handler left by an earlier open, closed by any path, is removed first, so each item has
		// exactly one.
		for (int i = 0; i < this.itemsBtns.Length; i++)
		{
			UIEventListener.Get(this.itemsBtns[i].gameObject).onClick -= new UIEventListener.VoidDelegate(this.OnItemTouch);
			UIEventListener.Get(this.itemsBtns[i].gameObject).onClick += new UIEventListener.VoidDelegate(this.OnItemTouch);
			// items must be at least as long as itemsBtns, since entry i supplies button i.
			this.itemsBtns[i].Setup(this.items[i].itemName, this.items[i].money, this.items[i].price.ToString(), this.items[i].claim);
		}
		base.Open();
	}

	public override void Close(GameObject _target)
	{
		UIEventListener.Get(this.closeCross).onClick -= new UIEventListener.VoidDelegate(this.Close);
		base.Close(_target);
	}

	private void OnItemTouch(GameObject _target)
	{
		ShopPopup.ShopItem item = this.GetItem(_target);
		Blackboard.Instance.ModifyMoney(item.money, false, 0f);
	}

	/// <summary>
	/// Finds the button's index and returns the item at that same index. An unmatched target logs
	/// an error and yields a new default item, so OnItemTouch then grants 10 money.
	/// </summary>
	private ShopPopup.ShopItem GetItem(GameObject _target)
	{
		for (int i = 0; i < this.itemsBtns.Length; i++)
		{
			if (this.itemsBtns[i].gameObject == _target)
			{
				return this.items[i];
			}
		}
		Debug.LogError(_target.name + " doesn't belong to a shop item button!");
		return new ShopPopup.ShopItem();
	}
}
