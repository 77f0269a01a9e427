using UnityEngine;

/// <summary>
/// The race scene's lighting for a mission's time of day: one object per DAY_TIME, in the enum's
/// order, holding that time's lights and sky; Setup leaves only the chosen one active.
/// </summary>
public class SceneLightningSetup : MonoBehaviour
{
	public enum DAY_TIME
	{
		DAY,
		SUNSET,
		NIGHT
	}

	public GameObject[] dayTimes;

	public void Setup(DAY_TIME _dayTime)
	{
		for (int i = 0; i < dayTimes.Length; ++i)
		{
			if (dayTimes[i] != null)
			{
				dayTimes[i].SetActive(i == (int)_dayTime);
			}
		}
	}
}
