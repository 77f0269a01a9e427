// Stand-in for UnityEngine.Resources (the engine is not here). A prefab is a JSON file Resources/<path>.json
// beside the program: {"name", "active", "tag", "layer", "position", "rotation", "scale", "components":
// [{"type": "<class>", "enabled", "<field>": value...}], "children": [...]}. A field that names "#Path/Below"
// gets that object (or its component of the field's type) in the same prefab. A texture, material or audio
// clip asked for by type is a blank placeholder; a text asset is the file's text; anything else is null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using LitJson;

namespace UnityEngine
{
	public static class Resources
	{
		private static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
		private static Dictionary<string, Type> typesByName;

		private static string Folder
		{
			get { return Path.Combine(AppContext.BaseDirectory, "Resources"); }
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path, Type type)
		{
			string key = type.Name + ":" + path;
			Object asset;
			if (loaded.TryGetValue(key, out asset))
			{
				return asset;
			}
			asset = Find(path, type);
			if (asset != null)
			{
				asset.name = Path.GetFileName(path);
				loaded[key] = asset;
			}
			return asset;
		}

		/// <summary>
		/// Does nothing in this stub, unlike the engine, which frees the asset from memory; the
		/// cached copy stays in the load table and is returned by the next Load.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload)
		{
		}

		internal static void ClearCache()
		{
			loaded.Clear();
		}

		private static Object Find(string path, Type type)
		{
			// Only files ending .json, .txt or .bytes are read as text assets here, fewer
			// extensions than the engine accepts.
			if (type == typeof(TextAsset))
			{
				foreach (string extension in new string[] { ".json", ".txt", ".bytes" })
				{
					string file = Path.Combine(Folder, path + extension);
					if (File.Exists(file))
					{
						return new TextAsset(File.ReadAllText(file));
					}
				}
				return null;
			}
			// A texture request gives a new blank 2 by 2 texture whether or not any file exists at
			// the path, while the engine gives null for a path with no asset.
			if (type == typeof(Texture) || type == typeof(Texture2D))
			{
				return new Texture2D(2, 2);
			}
			// A material or audio clip is likewise a blank instance for any path, even one with
			// nothing behind it, rather than null.
			if (type == typeof(Material) || type == typeof(AudioClip))
			{
				return (Object)Activator.CreateInstance(type, true);
			}
			// Asked for as a plain Object or GameObject, only a JSON prefab is found here; the
			// engine would also return other kinds of asset at that path.
			if (type == typeof(Object) || type == typeof(GameObject))
			{
				string file = Path.Combine(Folder, path + ".json");
				if (File.Exists(file))
				{
					return BuildPrefab(JsonMapper.ToObject(File.ReadAllText(file)));
				}
			}
			return null;
		}

		// ---- prefabs ----

		private class PendingReference
		{
			public Action<object> assign;
			public Type type;
			public string path;
		}

		private static GameObject BuildPrefab(JsonData data)
		{
			List<PendingReference> references = new List<PendingReference>();
			GameObject root = BuildObject(data, null, references);
			foreach (PendingReference r in references)
			{
				Transform t = r.path.Length == 0 ? root.transform : root.transform.Find(r.path);
				if (t == null)
				{
					Debug.LogError("Prefab " + root.name + ": no object at #" + r.path);
					continue;
				}
				object value = r.type == typeof(GameObject) ? (object)t.gameObject : t.gameObject.GetComponent(r.type);
				r.assign(value);
			}
			return root;
		}

		private static GameObject BuildObject(JsonData data, Transform parent, List<PendingReference> references)
		{
			GameObject go = new GameObject(Has(data, "name") ? (string)data["name"] : "GameObject", true);
			if (parent != null)
			{
				go.transform.SetParentQuiet(parent);
			}
			if (Has(data, "active"))
			{
				go.activeSelfFlag = (bool)data["active"];
			}
			if (Has(data, "tag"))
			{
				go.tag = (string)data["tag"];
			}
			if (Has(data, "layer"))
			{
				go.layer = (int)data["layer"];
			}
			if (Has(data, "position"))
			{
				go.transform.localPosition = (Vector3)Convert(data["position"], typeof(Vector3), null, references);
			}
			if (Has(data, "rotation"))
			{
				go.transform.localRotation = Quaternion.Euler((Vector3)Convert(data["rotation"], typeof(Vector3), null, references));
			}
			if (Has(data, "scale"))
			{
				go.transform.localScale = (Vector3)Convert(data["scale"], typeof(Vector3), null, references);
			}
			if (Has(data, "components"))
			{
				foreach (JsonData c in data["components"])
				{
					Type type = FindType((string)c["type"]);
					if (type == null)
					{
						Debug.LogError("Prefab " + go.name + ": no component type " + (string)c["type"]);
						continue;
					}
					Component component = (Component)Activator.CreateInstance(type, true);
					Instantiator.FillDefaults(component, 0);
					component.AttachTo(go);
					go.components.Add(component);
					foreach (string key in c.Keys)
					{
						if (key == "type")
						{
							continue;
						}
						if (key == "enabled" && component is Behaviour)
						{
							((Behaviour)component).enabledFlag = (bool)c[key];
							continue;
						}
						MemberInfo member = FindMember(type, key);
						if (member == null)
						{
							Debug.LogError("Prefab " + go.name + ": " + type.Name + " has no member " + key);
							continue;
						}
						SetMember(component, member, Convert(c[key], MemberType(member), v => SetMember(component, member, v), references));
					}
				}
			}
			if (Has(data, "children"))
			{
				foreach (JsonData child in data["children"])
				{
					BuildObject(child, go.transform, references);
				}
			}
			return go;
		}

		private static bool Has(JsonData data, string key)
		{
			return data.IsObject && data.ContainsKey(key);
		}

		private static Type FindType(string name)
		{
			if (typesByName == null)
			{
				typesByName = new Dictionary<string, Type>();
				foreach (Type t in typeof(Resources).Assembly.GetTypes())
				{
					typesByName[t.FullName] = t;
					if (!typesByName.ContainsKey(t.Name))
					{
						typesByName[t.Name] = t;
					}
				}
			}
			Type found;
			return typesByName.TryGetValue(name, out found) ? found : null;
		}

		private static MemberInfo FindMember(Type type, string name)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			for (Type t = type; t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, flags | BindingFlags.DeclaredOnly);
				if (f != null)
				{
					return f;
				}
				PropertyInfo p = t.GetProperty(name, flags | BindingFlags.DeclaredOnly);
				if (p != null && p.CanWrite)
				{
					return p;
				}
			}
			return null;
		}

		private static Type MemberType(MemberInfo member)
		{
			FieldInfo f = member as FieldInfo;
			return f != null ? f.FieldType : ((PropertyInfo)member).PropertyType;
		}

		private static void SetMember(object target, MemberInfo member, object value)
		{
			FieldInfo f = member as FieldInfo;
			if (f != null)
			{
				f.SetValue(target, value);
			}
			else
			{
				((PropertyInfo)member).SetValue(target, value, null);
			}
		}

		private static float Number(JsonData d)
		{
			if (d.IsDouble)
			{
				return (float)(double)d;
			}
			if (d.IsLong)
			{
				return (long)d;
			}
			return (int)d;
		}

		// The JSON value as the member's type; a "#path" reference is set once the whole prefab is built.
		private static object Convert(JsonData d, Type type, Action<object> assignLater, List<PendingReference> references)
		{
			if (d == null)
			{
				return null;
			}
			if (d.IsString)
			{
				string s = (string)d;
				if (typeof(Object).IsAssignableFrom(type))
				{
					if (s.StartsWith("#"))
					{
						references.Add(new PendingReference { assign = assignLater, type = type, path = s.Substring(1) });
						return null;
					}
					return Load(s, type);
				}
				return type.IsEnum ? Enum.Parse(type, s) : (object)s;
			}
			if (d.IsBoolean)
			{
				return (bool)d;
			}
			if (d.IsInt || d.IsLong || d.IsDouble)
			{
				if (type.IsEnum)
				{
					return Enum.ToObject(type, (int)Number(d));
				}
				return System.Convert.ChangeType(Number(d), type);
			}
			if (d.IsArray)
			{
				if (type == typeof(Vector2))
				{
					return new Vector2(Number(d[0]), Number(d[1]));
				}
				if (type == typeof(Vector3))
				{
					return new Vector3(Number(d[0]), Number(d[1]), Number(d[2]));
				}
				if (type == typeof(Color))
				{
					return new Color(Number(d[0]), Number(d[1]), Number(d[2]), d.Count > 3 ? Number(d[3]) : 1f);
				}
				Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
				IList items = type.IsArray ? (IList)Array.CreateInstance(element, d.Count) : (IList)Activator.CreateInstance(type);
				for (int i = 0; i < d.Count; i++)
				{
					int index = i;
					if (!type.IsArray)
					{
						items.Add(element.IsValueType ? Activator.CreateInstance(element) : null);
					}
					items[i] = Convert(d[i], element, v => items[index] = v, references);
				}
				return items;
			}
			// As the engine's serializer: a class without a constructor of no arguments is made without
			// one, and its serialized fields are never null.
			object value = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
			Instantiator.FillDefaults(value, 0);
			foreach (string key in d.Keys)
			{
				MemberInfo m = FindMember(type, key);
				if (m != null)
				{
					SetMember(value, m, Convert(d[key], MemberType(m), v => SetMember(value, m, v), references));
				}
			}
			return value;
		}
	}
}
