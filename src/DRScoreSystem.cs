using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The race's score counters, one per ScoreTypes, registered by GameMode.
/// </summary>
public class DRScoreSystem : MonoBehaviour
{
	public delegate void ScoreChangeHandler(BravoScore<ScoreTypes> _score);
	public event ScoreChangeHandler OnScoreChange;

	private Dictionary<ScoreTypes, DRScore> scores = new Dictionary<ScoreTypes, DRScore>();

	public void RegisterScore(params DRScore[] _scores)
	{
		foreach (DRScore score in _scores)
		{
			scores[score.type] = score;
		}
	}

	public void IncreaseScore(ScoreTypes _type, float _amount)
	{
		DRScore score = GetScore(_type);
		if (score == null)
		{
			Debug.LogError("Score " + _type + " is not registered");
			return;
		}
		score.Increase(_amount);
		if (OnScoreChange != null)
			OnScoreChange(score);
	}

	public DRScore GetScore(ScoreTypes _type)
	{
		DRScore score;
		scores.TryGetValue(_type, out score);
		return score;
	}

	/// <summary>
	/// The sum of the counters that count in the total, rounded to a whole number for display.
	/// </summary>
	public int GetTotal()
	{
		float total = 0f;
		foreach (DRScore score in scores.Values)
		{
			if (score.availableToCalculateAll)
				total += score.Value;
		}
		return Mathf.RoundToInt(total);
	}
}
