/*
 * Game-specific shop. Items are created only outside premium mode, and the coin packs take their
 * reward quantities from the active game data. A successful purchase grants the matching coins or
 * the fuel tank upgrade and then saves. Items are matched by inGameItemName, so the names in
 * SetRewards and PurchaseSuccessful must stay in step with the configured items.
 */
using UnityEngine;

public class DRBravoShop : BravoShop
{
    protected override void InstantiateItems()
    {
        if (!Blackboard.Instance.premiumMode) base.InstantiateItems();
    }

    /// <summary>
    /// Names not listed here keep whatever reward quantity they had, and FuelUpgrade has none to
    /// set.
    /// </summary>
    public override void SetRewards()
    {
        foreach (BravoShopItem shopitem in shopItems)
        {
            switch (shopitem.inGameItemName)
            {
                case "_shopItem_0":
                    shopitem.SetRewardQuantity(GameInitializer.Instance.GetActiveData().hardCoinPack1);
                    break;
                case "_shopItem_1":
                    shopitem.SetRewardQuantity(GameInitializer.Instance.GetActiveData().hardCoinPack2);
                    break;
                case "_shopItem_2":
                    shopitem.SetRewardQuantity(GameInitializer.Instance.GetActiveData().hardCoinPack3);
                    break;
                case "_shopItem_3":
                    shopitem.SetRewardQuantity(GameInitializer.Instance.GetActiveData().hardCoinPack4);
                    break;
                case "_shopItem_4":
                    shopitem.SetRewardQuantity(GameInitializer.Instance.GetActiveData().hardCoinPack5);
                    break;
                case "FuelUpgrade":
                    break;
            }
        }
    }

    /// <summary>
    /// A linear search that returns the first item with that name, or logs an error and returns
    /// null.
    /// </summary>
    public BravoShopItem GetItem(string _id)
    {
        foreach (BravoShopItem shopItem in shopItems)
        {
            if (shopItem.inGameItemName == _id)
                return shopItem;
        }
        Debug.LogError("Shop item '" + _id + "' not found!");
        return null;
    }

    public override void PurchaseSuccessful(string _productId, BravoShopItem.ShopItemStore _store)
    {
        // The product id and store reported by the purchase identify the item.
        BravoShopItem item = SearchItem(_productId, _store);
        Debug.Log("PURCHASE SUCCESS");
        Debug.Log(item.inGameItemName);
        // For example, _shopItem_2 adds hardCoinPack3 coins, and a name not listed here grants
        // nothing.
        switch (item.inGameItemName)
        {
            case "_shopItem_0":
                Blackboard.Instance.ModifyMoney(GameInitializer.Instance.GetActiveData().hardCoinPack1);
                break;
            case "_shopItem_1":
                Blackboard.Instance.ModifyMoney(GameInitializer.Instance.GetActiveData().hardCoinPack2);
                break;
            case "_shopItem_2":
                Blackboard.Instance.ModifyMoney(GameInitializer.Instance.GetActiveData().hardCoinPack3);
                break;
            case "_shopItem_3":
                Blackboard.Instance.ModifyMoney(GameInitializer.Instance.GetActiveData().hardCoinPack4);
                break;
            case "_shopItem_4":
                Blackboard.Instance.ModifyMoney(GameInitializer.Instance.GetActiveData().hardCoinPack5);
                break;
            case "FuelUpgrade":
                Blackboard.Instance.UpgradeFuelTank();
                Debug.Log("FUELUPGRADE");
                break;
        }
        // Saves after every purchase, including one that granted nothing.
        Blackboard.Instance.Save();
    }
}
