/*
 * Only holds two spline component references assigned in the Inspector.
 */
using UnityEngine;

public class IntroCameraSplines : MonoBehaviour
{
    public BezierSplineComponent part1Spline;

    public BezierSplineComponent part1SplineLookat;
}
