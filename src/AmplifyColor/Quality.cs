/*
 * Declares two quality tiers, Mobile (0) and Standard (1), for AmplifyColor.
 */
using UnityEngine;

namespace AmplifyColor
{
    public enum Quality
    {
        Mobile = 0,
        Standard = 1
    }
}
