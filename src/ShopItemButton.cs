/*
 * Fills a shop button with a localized item name, a gold amount, price text and an optional badge.
 * The claim picks an orange "best price" or green "most popular" badge on the inherited offerSp
 * sprite; NONE hides the badge.
 */
using UnityEngine;

public class ShopItemButton : BravoShopItemButton
{
	public enum ITEM_CLAIM{NONE, BEST_PRICE, MOST_POPULAR}
	
	[SerializeField]
	private UILabel itemNameLbl;
	[SerializeField]
	private UILabel goldLbl;
	[SerializeField]
	private UILabel priceLbl;
	[SerializeField]
	private UILabel offerLbl;
	
	private static Color GREEN_COLOR = new Color(118f/255, 183/255f, 31/255f);
	private static Color ORANGE_COLOR = new Color(1f, 134f/255, 0f);
	
	public void Setup(string _itemName, int _money, string _localizedPrice, ShopItemButton.ITEM_CLAIM _claim)
	{
		itemNameLbl.text = Localization.Get(_itemName);
		// "n0" groups thousands with no decimals; 12500 shows as 12,500 in an en-US culture.
		goldLbl.text = _money.ToString("n0");
		priceLbl.text = _localizedPrice;
		
		switch(_claim)
		{
		case ShopItemButton.ITEM_CLAIM.BEST_PRICE:
			offerSp.gameObject.SetActive(true);
			offerSp.color = ORANGE_COLOR;
			// The label's outline color matches the badge.
			offerLbl.effectColor = ORANGE_COLOR;
			offerLbl.text = Localization.Get("_BEST_PRICE");
			break;
		case ShopItemButton.ITEM_CLAIM.MOST_POPULAR:
			offerSp.gameObject.SetActive(true);
			offerSp.color = GREEN_COLOR;
			offerLbl.effectColor = GREEN_COLOR;
			offerLbl.text = Localization.Get("_MOST_POPULAR");
			break;
		default:
			offerSp.gameObject.SetActive(false);
			break;
		}
		
	}
}
