/*
 * Applies premium-mode layout once at Start: when the shared Blackboard flag is set, listed
 * objects are hidden and others are shown and optionally moved; when it is clear, nothing is
 * changed.
 */
using UnityEngine;

public class PremiumUISelector : MonoBehaviour
{

    public GameObject[] deactivate;

    [System.Serializable]
    public class PremiumGameObjectBundle
    {
        public GameObject obj;
        public bool overridePosition;
        public Vector3 position;
    }

    public PremiumGameObjectBundle[] activate;

    // Use this for initialization
    void Start()
    {
        if (Blackboard.Instance.premiumMode)
        {
            foreach(var deactivateObj in deactivate)
            {
                deactivateObj.SetActive(!Blackboard.Instance.premiumMode);
            }
            foreach(var activateObj in activate)
            {
                activateObj.obj.SetActive(Blackboard.Instance.premiumMode);
                if(activateObj.overridePosition)
                {
                    // The position is local, so it is relative to the object's parent.
                    activateObj.obj.transform.localPosition = activateObj.position;
                }
            }

        }
    }
}
