using UnityEngine;

/// <summary>
/// Moves along a Bezier spline, snaps height to the ground below, tilts toward the ground normal,
/// and feeds a forward speed to VehicleController.
/// </summary>
public class TankFollowSpline : MonoBehaviour
{
#region Fields
    /// <summary>
    /// How fast the object should move via the defined movement spline. Remember the spline has a dynamic points-to-world ratio, so movementSpeed * Time.deltaTime will usually not be equal to unit/sec.
    /// </summary>
    public float movementSpeed = 1;
    /// <summary>
    /// The BezierSplineComponent that the object will follow to move.
    /// </summary>
    public BezierSplineComponent moveBezierSpline;
    /// <summary>
    /// Whether the object should start moving on Awake.
    /// </summary>
    public bool playOnAwake;
    /// <summary>
    /// This vector sets the up direction for the objects that are following the spline. Together with the results of spline.GetTangent, we define the full path-following rotation of the object.
    /// </summary>
    public Vector3 upVector = Vector3.up;
    /// <summary>
    /// The layers that represent the ground.
    /// </summary>
    public LayerMask checkCollisionAgainst;
    /// <summary>
    /// How fast to slerp to the terrain hugging rotation.
    /// </summary>
    public float huggingSpeed = 5f;

    /// <summary>
    /// Sets the intial offset percent from 0 to 1 that hte follower should start at.
    /// </summary>
    [Range(0f, 1f)]
    public float startOffset = 0f;
    #region private
    /// <summary>
    /// The main spline iterator; to help simplify the whole process/interface. Not serialized for Clone level...
    /// </summary>
    private BaseSpline.SplineIterator moveIterator = null;
    /// <summary>
    /// For bookkeeping in Initialize().
    /// </summary>
    private bool initialized = false;
    #region framereallocation caching (private)
    /// <summary>
    /// Cache for the local variable in Awake which is really used in Update, so we don't have to continually 
    /// do an expensive call to get the object's local Transform instance.
    /// </summary>
    private Transform myTransform = null;
    /// <summary>
    /// Cache for the delegate callback used in the SplineComponent callback broadcast.
    /// </summary>
    private System.Action<string> callback;
    /// <summary>
    /// Caching the previous rotation used to hug slopes so we can slerp to the next desired rotation.
    /// </summary>
    private Quaternion lastFrameDesiredHuggingRotation;
    /// <summary>
    /// Caching the hugged normal of the ground we are hovering over.
    /// </summary>
    private Vector3 terrainHuggingNormal = Vector3.zero;
    #endregion
    #endregion
    #endregion
#region Properties
   	public RaycastHit LasFloorHitInfo{
		get;private set;
	}
    #region private
    #endregion
    #endregion
    private VehicleController tankController;
#region Methods
    void Awake()
    {
        // Initialize runs before tankController is fetched. Update does nothing until initialized.
        if (playOnAwake)  Initialize();

        tankController = GetComponent<VehicleController>();

    }
    /// <summary>
    /// Initializes the object, building the spline iterator.
    /// Can be called directly or by the SplineController.
    /// </summary>
    public void Initialize()
    {
        // Runs once. Later calls keep the iterator where it is.
        if (!this.initialized)
        {
            myTransform = this.transform;
            this.initialized = true;

            moveIterator = moveBezierSpline.Spline.GetIterator();
            moveIterator.SetTransform(moveBezierSpline.transform);
            moveIterator.SetOffsetPercent(startOffset);
        }
    }
    /// <summary>
    /// Initializes the object; the callback and the percentage are not used.
    /// Can be called directly or by the SplineController.
    /// </summary>
    public void Initialize(System.Action<string> _action, float _percentageToNotify)
    {
       Initialize();
    }

    void Update()
    {
        if (!this.initialized) return;

         // move via iteration
        moveIterator.Iterate(movementSpeed * Time.deltaTime);
        Vector3 point = moveIterator.GetPosition();

        //RAYCAST TO GROUND
        Ray ray=new Ray(myTransform.position+Vector3.up*100,Vector3.down);
        RaycastHit groundHit=new RaycastHit();
        // The ray starts 100 units above the position before this frame's move, so the ground
        // sampled lies under the previous point.
        if(Physics.Raycast(ray, out groundHit, float.MaxValue, checkCollisionAgainst))
        {
			LasFloorHitInfo = groundHit;
			float heightDiff = myTransform.position.y;
			heightDiff = groundHit.point.y;
            // On a miss, the spline's own y and the last normal are kept.
            point.y = heightDiff;
			terrainHuggingNormal = groundHit.normal; 
		}

        myTransform.position = point;
 
        // terrain hugging
        // rotate to terrain
        lastFrameDesiredHuggingRotation = Quaternion.Lerp(lastFrameDesiredHuggingRotation, Quaternion.FromToRotation(Vector3.up, terrainHuggingNormal), Time.deltaTime * huggingSpeed);
        // Ground tilt eases in by deltaTime × huggingSpeed per frame (5 at 60 fps ≈ 0.083). The
        // spline tangent sets the heading.
        Quaternion desiredRotation = lastFrameDesiredHuggingRotation * Quaternion.LookRotation(this.moveIterator.GetTangent(), upVector);


        myTransform.rotation = desiredRotation ;


        //TO CONTROLLER
        Vector3 direction = Vector3.zero;
        direction .z = movementSpeed;


        // The controller gets movementSpeed as forward speed, whatever the spline's point-to-world
        // ratio.
        tankController.CurrentSpeed = direction;
    }
#endregion
}
