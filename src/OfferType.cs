/// <summary>
/// Offer kinds: a car, a car upgrade or a car skin.
/// </summary>
public enum OfferType
{
	CAR,
	CAR_UPGRADE,
	CAR_SKIN
}
