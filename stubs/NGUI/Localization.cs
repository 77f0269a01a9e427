// Stand-in for NGUI's Localization (the UI library is not here): the text of each key in the chosen
// language, from the text resource "Localization" if there is one: a CSV whose first row is
// "KEY,<language>,<language>..." and each further row a key and its texts. Without it the table is empty.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Localization
{
	private static Dictionary<string, string[]> table;
	private static string[] languages;
	private static string current;

	public static string[] knownLanguages
	{
		get
		{
			Load();
			return languages;
		}
	}

	// Only a known language can be chosen; every object then gets the OnLocalize message.
	public static string language
	{
		get
		{
			Load();
			return current;
		}
		set
		{
			Load();
			if (value == current || Array.IndexOf(languages, value) < 0)
			{
				return;
			}
			current = value;
			foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
			{
				if (t.parent == null)
				{
					t.gameObject.BroadcastMessage("OnLocalize", SendMessageOptions.DontRequireReceiver);
				}
			}
		}
	}

	public static bool Exists(string key)
	{
		Load();
		return key != null && table.ContainsKey(key);
	}

	// The key's text in the current language, else the key itself.
	public static string Get(string key)
	{
		Load();
		string[] texts;
		int column = Array.IndexOf(languages, current);
		if (key != null && table.TryGetValue(key, out texts) && column >= 0 && column < texts.Length && texts[column].Length > 0)
		{
			return texts[column];
		}
		return key;
	}

	private static void Load()
	{
		if (table != null)
		{
			return;
		}
		table = new Dictionary<string, string[]>();
		languages = new string[0];
		current = string.Empty;
		TextAsset asset = Resources.Load("Localization", typeof(TextAsset)) as TextAsset;
		if (asset == null)
		{
			return;
		}
		string[] rows = asset.text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
		if (rows.Length == 0)
		{
			return;
		}
		string[] header = rows[0].Split(',');
		languages = new string[header.Length - 1];
		Array.Copy(header, 1, languages, 0, languages.Length);
		current = languages.Length > 0 ? languages[0] : string.Empty;
		for (int i = 1; i < rows.Length; i++)
		{
			string[] row = rows[i].Split(',');
			string[] texts = new string[row.Length - 1];
			for (int j = 1; j < row.Length; j++)
			{
				texts[j - 1] = row[j].Replace("\\n", "\n");
			}
			table[row[0]] = texts;
		}
	}

}
