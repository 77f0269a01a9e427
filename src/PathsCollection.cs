/*
 * Holds named path definitions, each tied to a StartPoint and pairing a sequence of game modes
 * with ordered player and enemy Circuit lists. The index setters grow a list one entry at a time:
 * a set at an index equal to the count appends, and a remove truncates from an index to the end.
 * Name lookups return the first match for the index but the last match for the definition itself.
 */
using System.Collections.Generic;
using UnityEngine;

public class PathsCollection : MonoBehaviour
{
	[SerializeField]
	public List<PathDefinition> pathsCollection = new List<PathDefinition>();

	[System.Serializable]
	public class PathDefinition
	{
		public string name;
		public StartPoint startPoint;
		public List<GameModeTypes> gameModesSequence = new List<GameModeTypes>();
		public List<GameModeTrigger> gameModeTriggers = new List<GameModeTrigger>();
		public List<Circuit> playerPaths = new List<Circuit>();
		public List<Circuit> enemyPaths = new List<Circuit>();

		public bool IsGameMode(GameModeTypes _gameMode, int _index)
		{
			// Indexes past the end answer false instead of throwing; negative ones still throw.
			if(_index >= gameModesSequence.Count)
			{
				return false;
			}

			return gameModesSequence[_index] == _gameMode;
		}

		public void SetGameMode(GameModeTypes _gameMode, int _index)
		{
			// No bounds check is made, so the index must already exist.
			gameModesSequence[_index] = _gameMode;
		}

		public bool IsPlayerPath(Circuit _circuit, int _index)
		{
			if(playerPaths.Count == 0 || _index >= playerPaths.Count)
			{
				return false;
			}

			return playerPaths[_index] == _circuit;
		}
	
		public void SetPlayerPath(Circuit _circuit, int _index)
		{
			// An index equal to Count appends, e.g. index 2 on a two-entry list adds a third
			// entry; larger indexes throw.
			if(_index == playerPaths.Count)
			{
				playerPaths.Add(_circuit);
			}
			else
			{
				playerPaths[_index] = _circuit;
			}
		}

		public void RemovePlayerPath(int _index)
		{
			// Removes the entry at _index and every entry after it, working from the end backward;
			// an index past the end removes nothing.
			for(int i = playerPaths.Count - 1; i >= _index; --i)
			{
				playerPaths.RemoveAt (i);
			}
		}

		public bool IsEnemyPath(Circuit _circuit, int _index)
		{
			if(enemyPaths.Count == 0 || _index >= enemyPaths.Count)
			{
				return false;
			}

			return enemyPaths[_index] == _circuit;
		}
		
		public void SetEnemyPath(Circuit _circuit, int _index)
		{
			if(_index == enemyPaths.Count)
			{
				enemyPaths.Add(_circuit);
			}
			else
			{
				enemyPaths[_index] = _circuit;
			}
		}

		public void RemoveEnemyPath(int _index)
		{
			for(int i = enemyPaths.Count - 1; i >= _index; --i)
			{
				enemyPaths.RemoveAt (i);
			}
		}

		public int GetIndex ()
		{
			// Returns the mode count, which is the index one past the last mode.
			return gameModesSequence.Count;
		}

		public override string ToString ()
		{
			string gameModes = string.Empty;
			for(int i=0; i < gameModesSequence.Count; ++i)
			{
				gameModes += gameModesSequence[i];
				
				if(i < gameModesSequence.Count - 1)
				{
					gameModes += ",";
				}
			}
			// Produces text such as Name: A GameModes: [ATTACK,CURVE].
			return string.Format ("Name: {0} GameModes: [{1}]", name, gameModes);
		}
	}

	public string[] GetNamesInCollection(StartPoint _startPoint)
	{
		List<string> list = new List<string>();
		foreach(PathDefinition path in pathsCollection)
		{
			if(path.startPoint == _startPoint)
			{
				list.Add(path.name);
			}
		}
		return list.ToArray();
	}

	public int GetIndexInCollection(string _pathDefinitionId)
	{
		int result = -1;

		for (int i = 0; i < pathsCollection.Count; ++i) 
		{
			if(pathsCollection[i].name == _pathDefinitionId)
			{
				result = i;
				break;
			}
		}

		return result;
	}

	public PathDefinition SearchPathDefinition (string _id)
	{
		PathDefinition pathDefinition = null;
		foreach(PathDefinition path in pathsCollection)
		{
			// There is no break, so with duplicate names the last match wins, unlike
			// GetIndexInCollection, which returns the first.
			if(path.name == _id)
			{
				pathDefinition = path;
			}
		}
		return pathDefinition;
	}
}
