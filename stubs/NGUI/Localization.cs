// Stand-in for NGUI's Localization (the UI library is not here): the text of each key in the chosen
// language, from the text resource "Localization" if there is one: a CSV whose first row is
// "KEY,<language>,<language>..." and each further row a key and its texts. Without it the table is empty.
using System;
using System.Collections.Generic;
using System.Text;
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
		List<List<string>> rows = ParseCsv(asset.text);
		if (rows.Count == 0)
		{
			return;
		}
		languages = rows[0].GetRange(1, rows[0].Count - 1).ToArray();
		current = languages.Length > 0 ? languages[0] : string.Empty;
		for (int i = 1; i < rows.Count; i++)
		{
			List<string> row = rows[i];
			if (row[0].Length == 0)
			{
				continue;
			}
			string[] texts = new string[row.Count - 1];
			for (int j = 1; j < row.Count; j++)
			{
				texts[j - 1] = row[j].Replace("\\n", "\n");
			}
			table[row[0]] = texts;
		}
	}

	// Fields are split by commas; a quoted field may hold commas, line breaks and doubled quotes.
	private static List<List<string>> ParseCsv(string text)
	{
		List<List<string>> rows = new List<List<string>>();
		List<string> row = new List<string>();
		StringBuilder field = new StringBuilder();
		bool quoted = false;
		for (int i = 0; i < text.Length; i++)
		{
			char c = text[i];
			if (quoted)
			{
				if (c != '"')
				{
					field.Append(c);
				}
				else if (i + 1 < text.Length && text[i + 1] == '"')
				{
					field.Append('"');
					i++;
				}
				else
				{
					quoted = false;
				}
			}
			else if (c == '"')
			{
				quoted = true;
			}
			else if (c == ',')
			{
				row.Add(field.ToString());
				field.Length = 0;
			}
			else if (c == '\n' || c == '\r')
			{
				if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
				{
					i++;
				}
				row.Add(field.ToString());
				field.Length = 0;
				rows.Add(row);
				row = new List<string>();
			}
			else
			{
				field.Append(c);
			}
		}
		if (field.Length > 0 || row.Count > 0)
		{
			row.Add(field.ToString());
			rows.Add(row);
		}
		return rows;
	}
}
