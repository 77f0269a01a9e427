/*
 * Extension helpers that set one component of a position, velocity or material alpha, format
 * seconds as clock text, and clamp the Euler angles of a rotation. Each setter reads the current
 * vector, changes one component and writes the whole value back, because Vector3 and Color are
 * structs returned by value and cannot be edited in place through the property.
 */
using UnityEngine;

public static class BravoExtensionMethods 
{
	#region 	V3 Positions

	public static void SetPositionX(this Transform _source, float _newX)
	{
		_source.position = new Vector3(_newX, _source.position.y, _source.position.z);
	}

	public static void SetPositionY(this Transform _source, float _newY)
	{
		_source.position = new Vector3(_source.position.x, _newY, _source.position.z);
	}

	public static void SetPositionZ(this Transform _source, float _newZ)
	{
		_source.position = new Vector3(_source.position.x, _source.position.y, _newZ);
	}

	public static void SetVelocityX(this Rigidbody _source, float _newX)
	{
		_source.velocity = new Vector3(_newX, _source.velocity.y, _source.velocity.z);
	}

	public static void SetVelocityY(this Rigidbody _source, float _newY)
	{
		_source.velocity = new Vector3(_source.velocity.x, _newY, _source.velocity.z);
	}

	public static void SetVelocityZ(this Rigidbody _source, float _newZ)
	{
		_source.velocity = new Vector3(_source.velocity.x, _source.velocity.y, _newZ);
	}

	public static void SetAlpha(this Material _material, float _alpha)
	{
		_material.color = new Color(_material.color.r, _material.color.g, _material.color.b, _alpha);
	}
	#endregion
	/// <summary>
	/// Formats a float to a mm:ss:ff or mm:ss time format,
	/// Ex: 60f => 01:00:00
	/// </summary>
	public static string FormatFloatToTime(this float _time, TIME_FORMAT _timeFormat)
	{
        string formatedTime = string.Empty;
        if (_time == float.MaxValue)
        {
            Debug.LogError("[ERROR] Format overflow");

            return "[ERROR] Format Owerflow";
        }
		// FromSeconds splits the value into fields, and only its Minutes, Seconds and Milliseconds
		// parts are printed below.
		System.TimeSpan elapsedTime = System.TimeSpan.FromSeconds(_time);

		switch(_timeFormat)
		{
		case TIME_FORMAT.ToMilliseconds:

			formatedTime = string.Format("{0:D2}:{1:D2}:{2:D3}", 
											                  elapsedTime.Minutes, 
											                  elapsedTime.Seconds, 
											                  elapsedTime.Milliseconds);

			// This keeps the first eight characters and drops the last millisecond digit. For
			// example, 61.5 gives 01:01:500, which is cut to 01:01:50.
			formatedTime = formatedTime.Substring(0,8);

			break;

		case TIME_FORMAT.ToSeconds:
			formatedTime = string.Format("{0:D2}:{1:D2}", 
			                             elapsedTime.Minutes, 
			                             elapsedTime.Seconds);
			break;
		}

		return formatedTime;
	}

	/// <summary>
	/// Clamps a axis from a quaternion
	/// You NEED to convert from Quaternion.eulerAngles to Quaternion.Euler with this method!
	/// </summary>
	public static Quaternion ClampAxisRotation(this Quaternion _source, Vector3 _clampVector)
	{
		// Unity reports eulerAngles from 0 to 360, so values below 180 act as positive turns and
		// values above act as negative ones.
		Vector3 sourceVector = _source.eulerAngles;

		float finalClampX = 0f;

		// With a limit of 30, an angle of 50 clamps to 30 and 300 clamps to 330, that is -30.
		// Angles within ±30 pass unchanged.
		if (sourceVector.x < 180)
			finalClampX = Mathf.Clamp(sourceVector.x, _clampVector.x - 360f, _clampVector.x);
		else
			finalClampX = Mathf.Clamp(sourceVector.x, 360f - _clampVector.x, 360f);

		float finalClampY = 0f;

		if (sourceVector.y < 180)
			finalClampY = Mathf.Clamp(sourceVector.y, _clampVector.y - 360f, _clampVector.y);
		else
			finalClampY = Mathf.Clamp(sourceVector.y, 360f - _clampVector.y, 360f);

		float finalClampZ = 0f;

		if (sourceVector.z < 180)
			finalClampZ = Mathf.Clamp(sourceVector.z, _clampVector.z - 360f, _clampVector.z);
		else
			finalClampZ = Mathf.Clamp(sourceVector.z, 360f - _clampVector.z, 360f);


		return Quaternion.Euler(finalClampX, finalClampY, finalClampZ);
	}



	/// <summary>
	/// Selects minutes:seconds:hundredths output or minutes:seconds output in FormatFloatToTime.
	/// </summary>
	public enum TIME_FORMAT
	{
		ToMilliseconds,
		ToSeconds
	};
}
