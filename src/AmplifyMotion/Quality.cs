/*
 * Declares three quality tiers for AmplifyMotion: Mobile, Standard and SoftEdge_SM3, numbered 0 to
 * 2.
 */
using UnityEngine;

namespace AmplifyMotion
{
    public enum Quality
    {
        Mobile = 0,
        Standard = 1,
        SoftEdge_SM3 = 2,
    }
}
