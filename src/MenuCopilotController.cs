/*
 * Drives a menu copilot. It uses FinalIK's LookAtIK to blend the character's look toward the main
 * camera. It also exposes switches for the IK, for the animator's idle state, secondary pose and
 * purchase trigger, and for swapping between the two weapons that Awake takes from
 * CopilotController.
 */
using UnityEngine;
using RootMotion.FinalIK;

public class MenuCopilotController : MonoBehaviour
{
    public AudioClip soundOnPurchased;
    
    private readonly int PRIMARY_IDLE = Animator.StringToHash("Base Layer.PrimaryIdle");
    private LookAtIK lookAtIK;
    private Transform cameraTransform;
    private GameObject primaryWeapon = null;
    private GameObject secondaryWeapon = null;

    void Awake()
    {
        primaryWeapon = GetComponent<CopilotController>().primaryWeapon;
        secondaryWeapon = GetComponent<CopilotController>().secondaryWeapon;
        lookAtIK = GetComponent<LookAtIK>(); // store IK component
    }

    void Start()
    {
        cameraTransform = Camera.main.transform; // store camera transform

        gameObject.SetActive(true);
    }
    
    void OnEnable()
    {
        // Each enable restarts the look weight at 0 so that LateUpdate blends it in instead of
        // snapping.
        lookAtIK.solver.IKPositionWeight = 0;
    }
    
    void LateUpdate()
    {
        // No IK update runs until Start has cached the camera.
        if(cameraTransform == null)
            return;

        // The weight rises by 3.5 per second toward 1, so a full blend from 0 takes about 0.29
        // seconds; the target is refreshed every frame to follow the camera.
        lookAtIK.solver.IKPositionWeight = Mathf.MoveTowards(lookAtIK.solver.IKPositionWeight, 1f, Time.deltaTime * 3.5f);
        lookAtIK.solver.SetIKPosition(cameraTransform.position); // update target position to be same as camera position

    }

    public void Toggle(bool _option)
    {
        if (lookAtIK == null)
        {
            // Toggle may run before Awake has cached the component, so it is looked up here if
            // missing.
            lookAtIK = GetComponent<LookAtIK>();
        }

        lookAtIK.enabled    = _option;
        // Disabling this component also stops the IK blending in LateUpdate.
        enabled             = _option;

        if (_option)
            GetComponent<Animator>().Play(PRIMARY_IDLE);
    }

    public void ToggleSecondary(bool _option)
    {
        GetComponent<Animator>().SetBool("toggleSecondary", _option);
    }

    public void ChangeWeapon()
    {
        // Each call flips the active state of both weapons, so when exactly one is active, the two
        // swap.
        primaryWeapon.SetActive(!primaryWeapon.activeInHierarchy);
        secondaryWeapon.SetActive(!secondaryWeapon.activeInHierarchy);
    }

    public void PurchaseCopilot()
    {
        GetComponent<Animator>().SetTrigger("copilotPurchased");
    }
    
    public void PurchasedAnim()
    {
        SoundManager.Instance.PlaySound(soundOnPurchased);
    }
}
