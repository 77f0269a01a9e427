using UnityEngine;

/// <summary>
/// This is the offer button attached to an upgrade panel that will search for discounts available
/// and force to use one (in case of multiple, it will take the biggest discount off)
/// </summary>
public class OfferButton : MonoBehaviour {

	//EXPORTED
	[SerializeField] private UISprite offerSp;
	[SerializeField] private UILabel offerLbl;
	[HideInInspector] public int discount;

	//PRIVATE
	private string offerId;
	private OffersManager offers;



	/// <summary>
	/// Set the states by default
	/// </summary>
	private void Awake(){
		offers = Blackboard.offersManager;
		// Until an offer is found, the id stays "NULL", and RemoveDiscount consumes that id.
		offerId = "NULL";
		SetDiscount (0);
	}



	/// <summary>
	/// This will search among all the available offers, the one with the greatest discount (if there's multiple offers)
	/// </summary>
	/// <param name="_type">Type.</param>
	/// <param name="_target">Target.</param>
	/// <param name="_detail">Detail.</param>
	public void SetOffer(OfferType _type, string _target, string _detail = "NONE"){
		//get the offer (if meets the required data)
		OffersManager.Offer _offer = offers.GetAvailableOffer(_type, _target, _detail);
		// With no matching offer, the earlier offer and discount are kept.
		if (_offer != null){
			//store the offer
			offerId = _offer.id;
			SetDiscount(_offer.discount);
		}
	}

	/// <summary>
	/// Sets the label and shows/hides the offer button
	/// </summary>
	/// <param name="_discount">Discount.</param>
	public void SetDiscount(int _discount){
		discount = _discount;

		// Zero or negative discounts hide the badge; the label keeps its old text but is not
		// shown.
		bool _visible = discount > 0;
		if (_visible){
			//set label if is above zero
			offerLbl.text = "-" + _discount + "%";
		}
		offerSp.gameObject.SetActive (_visible);
	}

	/// <summary>
	/// Removes the offer from the player's available offers (and disables itself)
	/// </summary>
	public void RemoveDiscount(){
		// The offer is consumed before the badge is reset; calling this with no offer set passes
		// "NULL".
		Blackboard.offersManager.ConsumeOffer (offerId);
		SetDiscount (0);
	}
}
