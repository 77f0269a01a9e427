using System;
using UnityEngine;

/// <summary>
/// A range to draw random values from; the last value drawn or set is kept.
/// </summary>
[Serializable]
public class MinMax
{
	public float min;
	public float max;

	private float value;

	public float SetWithRandomValue()
	{
		value = UnityEngine.Random.Range(min, max);
		return value;
	}

	public float GetValue()
	{
		return value;
	}

	public void SetValue(float _value)
	{
		value = _value;
	}
}
