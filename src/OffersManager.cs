/*
 * Holds the offers defined in the inspector and decides which one applies. Each Offer gets an id
 * built from its type, target and detail. GetAvailableOffer asks the save game whether an id is
 * available and falls back to broader ids, and FindOffer maps the chosen id to a list entry.
 * Availability and consumption live in the save game, while this class only stores offer data and
 * looks it up.
 */
using System.Collections.Generic;
using UnityEngine;

public class OffersManager : MonoBehaviour
{
    //*******************************************************************//
    // CLASS
    //*******************************************************************//
    [System.Serializable]
    public class Offer
    {
        /// <summary>
        /// Offers built through the constructor get their id from GetId, and FindOffer compares
        /// against this field exactly.
        /// </summary>
        public string id = "";
        public string target = "";
        public OfferType type = OfferType.CAR;
        public int discount = 0;
        /// <summary>
        /// NONE_SPECIFIED as detail, or as target, marks an offer that the lookup fallbacks match
        /// for any detail or any target.
        /// </summary>
        public string detail = NONE_SPECIFIED;

        public Offer(string _target, OfferType _type, int _discount, string _detail = NONE_SPECIFIED)
        {
            id = GetId(_type, _target, _detail);
            target = _target;
            type = _type;
            discount = _discount;
            detail = _detail;
        }

        /// <summary>
        /// Id is "type_target_detail", e.g. CAR with target "car1" and no detail gives
        /// "CAR_car1_NONE"; constructor and lookup must build it the same way.
        /// </summary>
        public static string GetId(OfferType _type, string _target, string _detail)
        {
            return _type.ToString() + "_" + _target + "_" + _detail;
        }
    }

    //*******************************************************************//
    // CONSTS
    //*******************************************************************//
    public const string NONE_SPECIFIED = "NONE";

    //*******************************************************************//
    // MEMBERS
    //*******************************************************************//
    public List<Offer> offersList = new List<Offer>();

    //*******************************************************************//
    // SET & GET
    //*******************************************************************//
    public Offer GetAvailableOffer(OfferType _type, string _target, string _detail = NONE_SPECIFIED)
    {
        // Checks run from most to least specific. For example, CAR, "car1", "red" tries
        // "CAR_car1_red", then "CAR_NONE_red", then "CAR_car1_NONE"; "CAR_NONE_NONE" is tried only
        // when passed in directly.
        string id = Offer.GetId(_type, _target, _detail);

        if (Blackboard.saveGame.isOfferAvailable(id))
        {
            // If the save marks an id as available but no list entry has it, FindOffer logs an
            // error and null is returned without trying the next fallback.
            return FindOffer(id);
        }
        else
        {
            id = Offer.GetId(_type, NONE_SPECIFIED, _detail);

            if (Blackboard.saveGame.isOfferAvailable(id))
            {
                return FindOffer(id);
            }
            else
            {
                id = Offer.GetId(_type, _target, NONE_SPECIFIED);

                if (Blackboard.saveGame.isOfferAvailable(id))
                {
                    return FindOffer(id);
                }
            }
        }

        // Null means none of the tried ids is available.
        return null;
    }

    private Offer FindOffer(string _id)
    {
        // A linear scan where the first matching id wins, so a duplicate id hides any later
        // entries with the same id.
        foreach (Offer item in offersList)
        {
            if (item.id == _id)
                return item;
        }

        Debug.LogError("Couldn't find the offer: " + _id);
        return null;
    }

    //*******************************************************************//
    // METHOD
    //*******************************************************************//
    public void ConsumeOffer(string _id)
    {
        // Takes a full id, such as one from Offer.GetId, rather than an Offer object.
        Blackboard.saveGame.ConsumeOffer(_id);
    }
}
