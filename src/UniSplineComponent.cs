using UnityEngine;

/// <summary>
/// A spline holder that circuit configurations refer to; nothing reads it.
/// </summary>
public class UniSplineComponent : MonoBehaviour
{
}
