/*
 * Binds a UI button to one shop item. The item is looked up from the BravoShop instance and
 * cached, and it then decides whether the button is clickable, which price, name, reward and offer
 * badge are shown, and whether the button hides once bought. While enabled, the button listens to
 * its clicks, to the shop's purchase successes and to the item's status changes, and it
 * unsubscribes from these on disable.
 */
using UnityEngine;

public class BravoShopItemButton : MonoBehaviour
{
    public BravoShopItem shopitemTarget;
    public UIEventListener buyButton;
    public bool disabledIfBuyed;
    public UILabel priceText;
    public UILabel nameText;
    public UILabel rewardText;
    private BravoShopItem instancedShopitem;
    [SerializeField]
    protected UISprite offerSp;

    private void Awake()
    {
        // Placeholder until SetPrice writes the real price.
        if (priceText != null)
            priceText.text = "---";
    }

    protected virtual void OnEnable()
    {
        buyButton.onClick += Buy;
        if (BravoShop.Instance != null) BravoShop.Instance.onPurchaseSuccesfull += ItemPurchase; 
        Initialize();
    }

    void OnDisable()
    {
        buyButton.onClick -= Buy;
        if (BravoShop.Instance != null)
        {
            BravoShop.Instance.onPurchaseSuccesfull -= ItemPurchase;
            if (GetInstancedShopitem() != null)
                GetInstancedShopitem().OnStatusChangeEvent -= ShopitemStatusChange;
        }
    }
    
    private void Initialize()
    {
        // Without a matching shop item nothing is set up, and the button keeps its previous state.
        if (GetInstancedShopitem() == null) return;
        if (disabledIfBuyed && GetInstancedShopitem().IsPurchased())
        {
            gameObject.SetActive(false);
            return;
        }

        if (GetInstancedShopitem().CanBePurchased())
            buyButton.enabled = true;
        else buyButton.enabled = false;

        // Paired with the removal in OnDisable, so each enable adds one handler.
        GetInstancedShopitem().OnStatusChangeEvent += ShopitemStatusChange;

        SetPrice();
    }

    protected virtual void Buy(GameObject _target)
    {
        Debug.Log("Pressed buy item button");
        GetInstancedShopitem().Buy();
    }

    void ShopitemStatusChange(bool _status)
    {
        Debug.Log("Item " + shopitemTarget.name + " Status Changed to " + _status);

        buyButton.enabled = _status;

        // The labels refresh only when the item becomes purchasable.
        if (_status) SetPrice();
    }
    void ItemPurchase(BravoShopItem _item, string _receipt, string _signature)
    {
        // Compares references with the cached item, so only this button's own item can hide it.
        if (_item == GetInstancedShopitem())
        {
            if (disabledIfBuyed) gameObject.SetActive(false);
        }
    }

    public void ChangeIgtem(BravoShopItem _item)
    {
        shopitemTarget = _item;
        Initialize();
    }

    public BravoShopItem GetInstancedShopitem()
    {
        BravoShopItem.ShopItemStore store = BravoShopItem.ShopItemStore.ITUNES;
        store = BravoShopItem.ShopItemStore.GOOGLE;

        // The first successful lookup is cached and returned on every later call; a miss is tried
        // again on the next call.
        if (instancedShopitem != null) return instancedShopitem;

        if (BravoShop.Instance != null)
        {
            // The lookup uses the GOOGLE store, because the assignment above replaces ITUNES.
            instancedShopitem = BravoShop.Instance.SearchItem(shopitemTarget.GetProductId(store), store);

        }

        if (instancedShopitem == null)
        {
            Debug.LogError("[ERROR] Shop must have the item: " + shopitemTarget.premiumItunesProductId + " saved");

        }

        return instancedShopitem;
    }

    public bool CanBePurchased()
    {
        return GetInstancedShopitem().CanBePurchased();
    }

    public bool IsPurchased()
    {
        if (GetInstancedShopitem() != null)
        {
            Debug.Log("HACKS FOUND ITEM. CAN BE PURCHASED " + shopitemTarget.inGameItemName);
            return GetInstancedShopitem().IsPurchased();
        }
        else
        {
            Debug.Log("HACKS NOT FOUND ITEM. NOT PURCHASED " + shopitemTarget.inGameItemName);
            return false;
        }
    }

    public void Active()
    {
        // Reactivates the button unless it hides once bought and the item is already purchased.
        if (!disabledIfBuyed || (disabledIfBuyed && !IsPurchased())) gameObject.SetActive(true);
    }

    void SetPrice()
    {
        if (GetInstancedShopitem().CanBePurchased() && priceText != null)
        {
            priceText.text = GetInstancedShopitem().Price;
            nameText.text = Localization.Get(GetInstancedShopitem().inGameItemName);
            // n0 adds group separators and no decimals, so 12500 shows as 12,500 under an English
            // culture.
            rewardText.text = GetInstancedShopitem().RewardQuantity.ToString("n0");
            // The badge is hidden first, so it appears only when isOffer is true.
            offerSp.gameObject.SetActive(false);
            if (GetInstancedShopitem().isOffer)
                offerSp.gameObject.SetActive(true);
        }
    }

}
