/*
 * Keeps a HUD widget over a world transform by projecting the target through the main camera's
 * viewport into the HUD camera; the static Setup must supply both cameras first.
 */
using UnityEngine;

public class UITransformFollower : MonoBehaviour
{
    private UIWidget widget;

    private Transform target;

    private Vector3 offset;

    private static Camera mainCam;
    private static Camera hudCam;

    public static void Setup(Camera _main, Camera _hud)
    {
        mainCam = _main;
        hudCam = _hud;
    }

    // Use this for initialization
    void Awake()
    {
        widget = GetComponent<UIWidget>();
        // The component stays disabled, so LateUpdate never runs, until SetTarget receives a
        // non-null target.
        enabled = false;
    }

    public void SetTarget(Transform _target, Vector3 _offset = default(Vector3))
    {
        target = _target;
        offset = _offset;
        enabled = target != null;
    }

    void LateUpdate()
    {
        Vector3 worldPosition = mainCam.WorldToViewportPoint(target.position+offset);
        worldPosition.z = 0;
        widget.transform.position = hudCam.ViewportToWorldPoint(worldPosition);
    }
}
