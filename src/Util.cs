using System.Collections.Generic;
using LitJson;
using UnityEngine;

/// <summary>
/// Helpers for the Facebook calls: logging, Graph API paths and reading the Graph replies.
/// </summary>
public static class Util
{
	public static void Log(string _message)
	{
		Debug.Log(_message);
	}

	public static void LogError(string _message)
	{
		Debug.LogError(_message);
	}

	/// <summary>
	/// Graph path of a user's picture. It asks for the reply as JSON (redirect=false), which
	/// DeserializePictureURLString reads. Sizes of 0 or less and a null type are left out.
	/// </summary>
	public static string GetPictureURL(string _facebookId, int _width, int _height, string _type)
	{
		string url = "/" + _facebookId + "/picture?redirect=false";
		if (_width > 0)
			url += "&width=" + _width;
		if (_height > 0)
			url += "&height=" + _height;
		if (!string.IsNullOrEmpty(_type))
			url += "&type=" + _type;
		return url;
	}

	/// <summary>
	/// The reply's top-level fields, such as "first_name", as strings. Nested objects are left out.
	/// </summary>
	public static Dictionary<string, string> DeserializeJSONProfile(string _json)
	{
		Dictionary<string, string> profile = new Dictionary<string, string>();
		JsonData data = JsonMapper.ToObject(_json);
		foreach (string key in data.Keys)
		{
			JsonData value = data[key];
			if (value != null && !value.IsObject && !value.IsArray)
				profile[key] = value.IsString ? (string)value : value.ToJson();
		}
		return profile;
	}

	/// <summary>
	/// The entries of the reply's "data" list: each a Dictionary&lt;string, object&gt; with
	/// "score" and "user", and "user" one with "id". Empty when there is no list.
	/// </summary>
	public static List<object> DeserializeScores(string _json)
	{
		JsonData data = JsonMapper.ToObject(_json);
		if (data.IsObject && data.Keys.Contains("data"))
			data = data["data"];
		List<object> scores = ToPlain(data) as List<object>;
		return scores ?? new List<object>();
	}

	// The address in a picture reply: {"data": {"url": ...}}.
	public static string DeserializePictureURLString(string _json)
	{
		JsonData data = JsonMapper.ToObject(_json);
		if (data.Keys.Contains("data"))
			data = data["data"];
		return (string)data["url"];
	}

	// JSON as dictionaries, lists, strings, numbers and bools.
	private static object ToPlain(JsonData _data)
	{
		if (_data == null)
			return null;
		if (_data.IsObject)
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			foreach (string key in _data.Keys)
				dictionary[key] = ToPlain(_data[key]);
			return dictionary;
		}
		if (_data.IsArray)
		{
			List<object> list = new List<object>();
			for (int i = 0; i < _data.Count; i++)
				list.Add(ToPlain(_data[i]));
			return list;
		}
		if (_data.IsString)
			return (string)_data;
		if (_data.IsInt)
			return (int)_data;
		if (_data.IsLong)
			return (long)_data;
		if (_data.IsDouble)
			return (double)_data;
		return (bool)_data;
	}
}
