/*
 * Shows one of two sprites for an upgrade's availability; DISABLED hides both.
 */
using UnityEngine;

public class UpgradeAvailability : MonoBehaviour {

    public enum UPGRADE_AVAILABILITY
    {
        AVAILABLE,
        UNAVAILABLE,
        DISABLED
    }

    [SerializeField]
    UISprite availableSp;
    [SerializeField]
    UISprite unavailableSp;

    public void SetAvailable(UPGRADE_AVAILABILITY _availability)
    {
        // Each sprite is set independently, so exactly one shows for AVAILABLE or UNAVAILABLE.
        availableSp.gameObject.SetActive(_availability == UPGRADE_AVAILABILITY.AVAILABLE);
        unavailableSp.gameObject.SetActive(_availability == UPGRADE_AVAILABILITY.UNAVAILABLE);
    }
}
