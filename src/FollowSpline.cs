/*
 * Moves its transform along a Bezier spline, either at constant speed over movementTime or at a
 * fixed point chosen by setSplineTime. Each frame it also turns the object toward a target
 * transform, a second look spline, or along the path tangent, in that order of preference.
 * Initialize must run first (directly or through playOnAwake); until then Update does nothing. A
 * progress callback fires once per Initialize when a set fraction of the path is reached, and
 * OnPathFinished is raised at the end.
 */
using System;
using UnityEngine;

public class FollowSpline : MonoBehaviour
{
    public delegate void PathFinished(string _pathId);

    public BezierSplineComponent moveBezierSpline;

    public BezierSplineComponent lookBezierSpline;

    public Transform lookAtTarget;

    public float lookAtTargetSpeed = 5f;

    public bool setPositionByTime;

    public float setSplineTime;

    public float movementTime = 1f;

    public float lookTime = 1f;

    public bool disableLookAt;

    public bool playOnAwake;

    public bool disableWhenFinish;

    public Vector3 upVector = Vector3.up;

    public bool alreadyNotify;

    public string pathID;

    private BaseSpline.SplineIterator moveIterator;

    private BaseSpline.SplineIterator lookIterator;

    private float movementSpeed;

    private float lookSpeed;

    private bool initialized;

    private Transform myTransform;

    private Vector3 lookAtPosition = Vector3.zero;

    private Action<string> callback;

    /// <summary>
    /// Fraction of the path, 0 to 1, at which the callback fires; the default of 1 means the end of
    /// the path.
    /// </summary>
    private float notifyWhenPercentage = 1f;

    public event PathFinished OnPathFinished;

    private void Awake()
    {
        if (this.playOnAwake)
        {
            this.Initialize();
        }
    }

    public void Initialize()
    {
        // Iterators are built only on the first call or after Reset; a repeat call just clears
        // alreadyNotify so the callback can fire again.
        if (!this.initialized)
        {
            this.myTransform = base.transform;
            this.initialized = true;
            this.moveIterator = this.moveBezierSpline.Spline.GetIterator();
            this.moveIterator.SetTransform(this.moveBezierSpline.transform);
            // Speed is path length over time: a 20-unit spline with movementTime 4 moves 5 units
            // per second.
            this.movementSpeed = this.moveBezierSpline.Spline.Length / this.movementTime;
            if (this.lookBezierSpline != null)
            {
                this.lookIterator = this.lookBezierSpline.Spline.GetIterator();
                this.lookIterator.SetTransform(this.lookBezierSpline.transform);
                this.lookSpeed = this.lookBezierSpline.Spline.Length / this.lookTime;
            }
        }
        this.alreadyNotify = false;
    }

    public void Initialize(Action<string> _action, float _percentageToNotify)
    {
        this.callback = _action;
        // For example, 0.5 calls _action with pathID once the mover passes the halfway point.
        this.notifyWhenPercentage = _percentageToNotify;
        this.Initialize();
    }

    public void Reset()
    {
        // Unity also calls Reset in the editor when the component is added or reset.
        this.initialized = false;
        this.alreadyNotify = false;
    }

    private void Update()
    {
        if (!this.initialized)
        {
            return;
        }
        if (!this.setPositionByTime)
        {
            // Advances the iterator by the distance covered this frame, so the object keeps
            // constant speed whatever the frame rate.
            this.moveIterator.Iterate(this.movementSpeed * Time.deltaTime);
            this.myTransform.position = this.moveIterator.GetPosition();
            if (this.lookAtTarget != null)
            {
                this.lookAtPosition = this.lookAtTarget.position;
                // Lerping by deltaTime times lookAtTargetSpeed eases toward the target, while the
                // look-spline branch snaps at once.
                this.myTransform.localRotation = Quaternion.Lerp(this.myTransform.localRotation, Quaternion.LookRotation(this.lookAtPosition - this.myTransform.position, this.upVector), Time.deltaTime * this.lookAtTargetSpeed);
            }
            else if (this.lookBezierSpline != null)
            {
                this.lookIterator.Iterate(this.lookSpeed * Time.deltaTime);
                this.lookAtPosition = this.lookIterator.GetPosition();
                Vector3 _Direction = (this.lookAtPosition - this.myTransform.position).normalized;
                this.myTransform.localRotation = Quaternion.LookRotation(_Direction, this.upVector);
            }
            else if (!this.disableLookAt)
            {
                // With no look target or look spline, the object faces along the path;
                // disableLookAt leaves its rotation unchanged.
                this.myTransform.localRotation = Quaternion.LookRotation(this.moveIterator.GetTangent(), this.upVector);
            }
        }
        else
        {
            // The same ratio as in Initialize: with length 20, movementTime 4 and setSplineTime 1,
            // the offset is 5, a quarter of the way.
            float offset = this.moveBezierSpline.Spline.Length * this.setSplineTime / this.movementTime;
            this.moveIterator.SetOffset(offset);
            this.myTransform.position = this.moveIterator.GetPosition();
            if (this.lookAtTarget != null)
            {
                this.lookAtPosition = this.lookAtTarget.position;
                this.myTransform.localRotation = Quaternion.Lerp(this.myTransform.localRotation, Quaternion.LookRotation(this.lookAtPosition - this.myTransform.position, this.upVector), Time.deltaTime * this.lookAtTargetSpeed);
            }
            else if (this.lookBezierSpline != null)
            {
                offset = this.lookBezierSpline.Spline.Length * this.setSplineTime / this.lookTime;
                this.lookIterator.SetOffset(offset);
                this.lookAtPosition = this.lookIterator.GetPosition();
                Vector3 _Direction2 = (this.lookAtPosition - this.myTransform.position).normalized;
                this.myTransform.localRotation = Quaternion.LookRotation(_Direction2, this.upVector);
            }
            else if (!this.disableLookAt)
            {
                this.myTransform.localRotation = Quaternion.LookRotation(this.moveIterator.GetTangent(), this.upVector);
            }
        }
        float _currentPathOffset = this.moveIterator.GetOffsetPercent();
        // alreadyNotify limits the callback to one call until Initialize runs again.
        if (!this.alreadyNotify && _currentPathOffset >= this.notifyWhenPercentage)
        {
            if (this.callback != null)
            {
                this.callback(this.pathID);
            }
            this.alreadyNotify = true;
        }
        // Approximately compares as floats, since the percent may not reach exactly 1.
        if (Mathf.Approximately(_currentPathOffset, 1f))
        {
            if (this.OnPathFinished != null)
            {
                this.OnPathFinished(this.pathID);
            }
            if (this.disableWhenFinish)
            {
                base.enabled = false;
            }
        }
    }

    public float GetCurrentPathOffset()
    {
        return this.moveIterator.GetOffsetPercent();
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawSphere(this.lookAtPosition, 0.5f);
    }
}
