/*
 * Chooses the next Circuit for a target from three inspector lists keyed by game mode.
 * SelectNewPath asks GameMode for the target's current mode, falling back to the mode after a
 * transition. It then picks the matching list, narrows it with FilterPaths by tag and short flag,
 * and returns a random entry. The editor gizmos link the end of this object's own Circuit to each
 * candidate's start. GetAllPaths gathers every distinct candidate across the three lists.
 */
using System.Collections.Generic;
using UnityEngine;

public class PathSelector : MonoBehaviour 
{
	public Circuit[] nextPossiblePaths;
	public Circuit[] nextPossiblePathsCharge;
	public Circuit[] nextPossiblePathsCurve;

	private DistanceController distanceController;

	private void Awake () 
	{
		distanceController = FindObjectOfType<DistanceController>();
	}

	public Circuit SelectNewPath(Transform _target, Circuit _playerCircuit = null, Circuit _enemyCircuit = null)  
	{
		GameModeTypes gameModeToSelect = GameMode.Instance.GetCurrentGameMode(_target);
		if(gameModeToSelect == GameModeTypes.NONE)
		{
			gameModeToSelect = GameMode.Instance.GetModeAfterTransition(_target);
		}

		if(gameModeToSelect == GameModeTypes.NONE)
		{
			Debug.LogError("Wrong case where current game mode is NONE and next game mode is NONE", this);
		}

		// ATTACK and DEFENSE share nextPossiblePaths; any other mode leaves the list null and
		// falls into the error branch below.
		Circuit[] possiblePaths = null;
		if(gameModeToSelect == GameModeTypes.CHARGE)
		{
			possiblePaths = nextPossiblePathsCharge;
		}
		else if (gameModeToSelect == GameModeTypes.CURVE)
		{
			possiblePaths = nextPossiblePathsCurve;
		}
		else if(gameModeToSelect == GameModeTypes.ATTACK || gameModeToSelect == GameModeTypes.DEFENSE)
		{
			possiblePaths = nextPossiblePaths;
		}

		// An empty list for the mode falls back to nextPossiblePaths, so that list must hold at
		// least one entry for the pick below to index.
		if(possiblePaths == null || possiblePaths.Length == 0)
		{
			Debug.LogError (string.Format ("There isn't paths for the next game mode: {0} in the track: {1}, returning one random from: {2}", gameModeToSelect, this.name, nextPossiblePaths.Length), this);
			possiblePaths = nextPossiblePaths;
		}

		// First pass: an Enemy-tagged target in ATTACK, or a Player-tagged one in DEFENSE, keeps
		// only short paths.
		possiblePaths = FilterPaths("Enemy", "Player", true, _target, gameModeToSelect, possiblePaths);
		// When the offset from the player exceeds 2 in either direction, a second pass is applied
		// to the already filtered list. It keeps only long paths for a Player in ATTACK or an
		// Enemy in DEFENSE.
		if(Mathf.Abs(distanceController.GetOffsetFromPlayer()) > 2)
		{
			possiblePaths = FilterPaths("Player", "Enemy", false, _target, gameModeToSelect, possiblePaths);
		}
		
		// Random.Range with int arguments excludes the upper bound, so every index of the filtered
		// array can be chosen.
		Circuit nextPath = possiblePaths[Random.Range(0, possiblePaths.Length)];
		return nextPath;
	}

	private void OnDrawGizmos() 
	{
		// Magenta for initial paths
		Gizmos.color = Color.magenta;
		DrawLines(nextPossiblePaths);

		// Yellow for charge paths
		Gizmos.color = Color.yellow;
		DrawLines(nextPossiblePathsCharge);

		// Green for curve paths
		Gizmos.color = Color.green;
		DrawLines(nextPossiblePathsCurve);
	}

	private void OnDrawGizmosSelected() 
	{
		// Magenta for initial paths
		Gizmos.color = Color.magenta;
		DrawPoints(nextPossiblePaths);

		// Yellow for charge paths
		Gizmos.color = Color.yellow;
		DrawPoints(nextPossiblePathsCharge);

		// Green for curve paths
		Gizmos.color = Color.green;
		DrawPoints(nextPossiblePathsCurve);
	}

	private void DrawLines( Circuit[] _tracks )
	{
		if(_tracks == null) return;
		
		for(int i = 0; i < _tracks.Length; i++)
		{
			if(_tracks[i] != null)
			{
				// Each candidate is joined from the last draw point of the first spline of this
				// object's Circuit to the first draw point of the candidate's first spline, both
				// in world space.
				Circuit _mainPath = GetComponent<Circuit>();
				Vector3[] _points = _mainPath.circuitSplines[0].Spline.GenerateDrawPoints(1);
				Vector3 lastPoint = _mainPath.circuitSplines[0].transform.TransformPoint(_points[_points.Length-1]); // get last point of main path

				_points = _tracks[i].circuitSplines[0].Spline.GenerateDrawPoints(1);
				Vector3 initPoint = _tracks[i].circuitSplines[0].transform.TransformPoint(_points[0]); // get initial point of possible next path
				
				Gizmos.DrawLine(lastPoint, initPoint);
			}
		}
	}

	private void DrawPoints( Circuit[] _tracks )
	{
		if(_tracks == null) return;
		
		for(int i = 0; i < _tracks.Length; i++)
		{
			if(_tracks[i] != null)
			{
				Vector3[] _points = _tracks[i].circuitSplines[0].Spline.GenerateDrawPoints(1);
				Vector3 initPoint = _tracks[i].circuitSplines[0].transform.TransformPoint(_points[0]); // get initial point of possible next path
					
				// Spheres of radius 3 mark each candidate's start, drawn only while this object is
				// selected.
				Gizmos.DrawSphere(initPoint, 3);
			}
		}	
	}
	
	private Circuit[] FilterPaths( string _tag1, string _tag2, bool _short, Transform _target, GameModeTypes _gameMode, Circuit[] _allPaths )
	{
		List<Circuit> paths = new List<Circuit>();

		// _tag1 is tested in ATTACK and _tag2 in DEFENSE; when neither matches, every path passes
		// the short filter.
		if((_gameMode == GameModeTypes.ATTACK && _target.CompareTag (_tag1)) ||
			(_gameMode == GameModeTypes.DEFENSE && _target.CompareTag (_tag2)))
		{
			foreach(Circuit path in _allPaths)
			{
				if(path.isShort == _short)
				{
					paths.Add(path);
				}
			}

			// If no path has the wanted short flag, all paths are taken instead.
			if(paths.Count == 0)
			{
				Debug.LogWarning ("No paths short: " + _short + " for: " + _target + " who have to defend now, take any");

				// Add all the paths by default
				paths.AddRange (_allPaths);
			}
		}
		else
		{
			// Add all the paths by default
			paths.AddRange (_allPaths);
		}

		// Drops branches marked nonElegible, unless that would leave none.
		for (int i = 0; i < paths.Count; i++) 
		{
			if(paths[i].nonElegible)
			{
				// i is stepped back after RemoveAt so the element shifted into slot i is checked
				// too.
				paths.RemoveAt (i);
				i--;
			}
		}

		// If every path was nonElegible the full input is restored, so the result is empty only
		// when the input was.
		if(paths.Count == 0)
		{
			paths.AddRange (_allPaths);
		}

		return paths.ToArray ();
	}

	public Circuit[] GetAllPaths()
	{
		// Duplicates across the three lists are skipped with Contains, keeping first-seen order;
		// each list must be non-null or its foreach throws.
		List<Circuit> list = new List<Circuit>();

		foreach(Circuit path in nextPossiblePaths)
		{
			if(!list.Contains(path))
			{
				list.Add(path);
			}
		}

		foreach(Circuit path in nextPossiblePathsCharge)
		{
			if(!list.Contains(path))
			{
				list.Add(path);
			}
		}

		foreach(Circuit path in nextPossiblePathsCurve)
		{
			if(!list.Contains(path))
			{
				list.Add(path);
			}
		}

		return list.ToArray();
	}
}
