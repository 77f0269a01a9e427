using System;
using UnityEngine;

public static class BravoMaths
{
	/// <summary>
	/// Yaw in degrees, on the ground plane, that turns _to onto _forward: negative when _to lies to
	/// the right of _forward, positive to its left.
	/// </summary>
	public static float GetSignedAngle(Vector3 _to, Vector3 _forward)
	{
		_to.y = 0f;
		_forward.y = 0f;
		return AngleSigned(_to, _forward, Vector3.up);
	}

	/// <summary>
	/// Angle in degrees from _v1 to _v2 about _normal, positive clockwise when looking along it.
	/// </summary>
	public static float AngleSigned(Vector3 _v1, Vector3 _v2, Vector3 _normal)
	{
		return (float)Math.Atan2(Vector3.Dot(_normal, Vector3.Cross(_v1, _v2)), Vector3.Dot(_v1, _v2)) * Mathf.Rad2Deg;
	}

	// Modulo that never goes negative: Mod(-1, 5) is 4.
	public static int Mod(int _value, int _n)
	{
		int r = _value % _n;
		return r < 0 ? r + _n : r;
	}
}
