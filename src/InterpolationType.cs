/// <summary>
/// Three interpolation modes, numbered 0 to 2, returned by ITurret.GetInterpolationType.
/// </summary>
public enum InterpolationType
{
	LERP,
	SLERP,
	TOWARDS
}
