using UnityEngine;
using System;
using System.IO;
using LitJson;

/// <summary>
/// Stores one T as LitJson JSON in a file of its own under Application.persistentDataPath, named
/// after the type ("DRSaveGame.json"; a generic type adds its arguments: "List_Task_TaskTypes.json").
/// LitJson 0.19 handles what the saved classes hold (public fields and properties, also with
/// private setters, lists, arrays, string-keyed dictionaries, enums as numbers, float, double,
/// DateTime to the second), so nothing is registered with it.
/// </summary>
public static class SaveGame<T> where T : class, new()
{
	public static T LoadedSaveGame { get; private set; }

	private static string FilePath
	{
		get { return Path.Combine(Application.persistentDataPath, FileName(typeof(T)) + ".json"); }
	}

	/// <summary>
	/// Reads the stored T, or makes a new one when there is none or it cannot be read. The result
	/// is LoadedSaveGame, which Save writes.
	/// </summary>
	public static T Load()
	{
		T loaded = null;
		string path = FilePath;
		if (File.Exists(path))
		{
			try
			{
				loaded = JsonMapper.ToObject<T>(File.ReadAllText(path));
			}
			catch (Exception e)
			{
				Debug.LogError("Save file " + path + " unreadable, starting anew: " + e.Message);
			}
		}
		LoadedSaveGame = loaded ?? new T();
		return LoadedSaveGame;
	}

	/// <summary>
	/// Writes LoadedSaveGame (nothing if none was loaded).
	/// </summary>
	public static void Save()
	{
		if (LoadedSaveGame == null)
			return;
		File.WriteAllText(FilePath, JsonMapper.ToJson(LoadedSaveGame));
	}

	private static string FileName(Type _type)
	{
		if (!_type.IsGenericType)
			return _type.Name;
		string name = _type.Name.Substring(0, _type.Name.IndexOf('`'));
		foreach (Type argument in _type.GetGenericArguments())
		{
			name += "_" + FileName(argument);
		}
		return name;
	}
}
