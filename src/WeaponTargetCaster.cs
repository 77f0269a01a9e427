/*
 * Casts a ray forward from this transform, bent by an optional spread offset, against a layer mask
 * up to a set distance. It also draws the straight ray as a gizmo.
 */
using UnityEngine;

public class WeaponTargetCaster : MonoBehaviour {

    public LayerMask    castMask;
    public float        maxCastDistance = 9999f;

    protected Transform myTransform;

    protected virtual void Awake() {

        myTransform = this.transform;
    }

    //Get raycast considering spread
    public virtual RaycastHit GetRaycastHit(Vector2 _spread = default(Vector2)) {

        RaycastHit hit = new RaycastHit();

        // Until Awake has cached the transform, an empty hit with no collider is returned.
        if(myTransform == null) {

            return hit;
        }

        Physics.Raycast(myTransform.position, GetRaycastDirection(_spread), out hit, maxCastDistance, castMask);
        return hit;
    }

    //Get raycast direction considering spread
    public virtual Vector3 GetRaycastDirection(Vector2 _spread = default(Vector2)) {


        if(myTransform == null) {

            return Vector3.zero;
        }

        Vector3 _raycastDirection = myTransform.forward;

        // Spread y shifts the local x axis (sideways) and spread x shifts the local y axis (up).
        // The sum is not normalized.
        _raycastDirection += myTransform.TransformDirection(new Vector3(_spread.y, _spread.x));

        return _raycastDirection;
    }   


    protected virtual void OnDrawGizmos() {

        Gizmos.color = Color.magenta;

        Gizmos.DrawSphere(this.transform.position, 0.3f);
        Gizmos.DrawRay(this.transform.position, this.transform.forward * maxCastDistance);
    }

}
