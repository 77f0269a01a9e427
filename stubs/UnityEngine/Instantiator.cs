// Part of the engine stand-in: Instantiate's copy of an object with its children and components. Script
// fields are copied as the engine serializes them (public or [SerializeField], of serializable types);
// references into the copied hierarchy are pointed at the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Instantiator
	{
		private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static Object Copy(Object original, Vector3? position, Quaternion? rotation)
		{
			GameObject sourceObject = original as GameObject;
			Component sourceComponent = original as Component;
			if (sourceComponent != null)
			{
				sourceObject = sourceComponent.gameObject;
			}
			if (sourceObject == null)
			{
				Object asset = original.CloneAsset();
				asset.name = original.name + "(Clone)";
				return asset;
			}
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			List<GameObject> created = new List<GameObject>();
			GameObject copy = CopyObject(sourceObject, map, created);
			copy.name = sourceObject.name + "(Clone)";
			foreach (KeyValuePair<object, object> pair in map)
			{
				Component from = pair.Key as Component;
				// A transform's place was copied with its object; its parent and children are the copy's own.
				if (from != null && !(from is Transform))
				{
					CopyFields(from, (Component)pair.Value, map);
				}
			}
			// The copy is a root, standing where the original stands in the world.
			copy.transform.localPosition = sourceObject.transform.position;
			copy.transform.localRotation = sourceObject.transform.rotation;
			if (position.HasValue)
			{
				copy.transform.position = position.Value;
			}
			if (rotation.HasValue)
			{
				copy.transform.rotation = rotation.Value;
			}
			EngineLoop.Adopt(created);
			return sourceComponent != null ? (Object)map[sourceComponent] : copy;
		}

		private static GameObject CopyObject(GameObject source, Dictionary<object, object> map, List<GameObject> created)
		{
			GameObject copy = new GameObject(source.name, true);
			created.Add(copy);
			copy.tag = source.tag;
			copy.layer = source.layer;
			copy.isStatic = source.isStatic;
			copy.activeSelfFlag = source.activeSelfFlag;
			map[source] = copy;
			map[source.transform] = copy.transform;
			copy.transform.localPosition = source.transform.localPosition;
			copy.transform.localRotation = source.transform.localRotation;
			copy.transform.localScale = source.transform.localScale;
			foreach (Component c in source.components)
			{
				if (c is Transform || c.destroyed)
				{
					continue;
				}
				Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
				cc.AttachTo(copy);
				copy.components.Add(cc);
				Behaviour b = c as Behaviour;
				if (b != null)
				{
					((Behaviour)cc).enabledFlag = b.enabledFlag;
				}
				map[c] = cc;
			}
			foreach (Transform child in source.transform.children)
			{
				GameObject childCopy = CopyObject(child.gameObject, map, created);
				childCopy.transform.SetParentQuiet(copy.transform);
			}
			return copy;
		}

		internal static void CopyFields(object from, object to, Dictionary<object, object> map)
		{
			bool engineType = IsEngineType(from.GetType());
			for (Type t = from.GetType(); t != null && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					if (engineType || IsSerialized(f))
					{
						object value;
						if (TryCopy(f.GetValue(from), f.FieldType, map, engineType, out value))
						{
							f.SetValue(to, value);
						}
					}
				}
			}
		}

		private static bool IsEngineType(Type t)
		{
			return t.Namespace == "UnityEngine";
		}

		private static bool IsSerialized(FieldInfo f)
		{
			if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType))
			{
				return false;
			}
			return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
		}

		private static bool TryCopy(object value, Type type, Dictionary<object, object> map, bool keepOthers, out object result)
		{
			result = value;
			if (value == null || value is string || type.IsPrimitive || type.IsEnum)
			{
				return true;
			}
			Object obj = value as Object;
			if (obj != null)
			{
				object mapped;
				if (map.TryGetValue(obj, out mapped))
				{
					result = mapped;
				}
				return true;
			}
			if (value.GetType().IsValueType)
			{
				return true;
			}
			Array array = value as Array;
			if (array != null)
			{
				Type element = array.GetType().GetElementType();
				Array newArray = Array.CreateInstance(element, array.Length);
				for (int i = 0; i < array.Length; i++)
				{
					object item;
					TryCopy(array.GetValue(i), element, map, true, out item);
					newArray.SetValue(item, i);
				}
				result = newArray;
				return true;
			}
			Type valueType = value.GetType();
			if (valueType.IsGenericType && valueType.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type element = valueType.GetGenericArguments()[0];
				IList list = (IList)Activator.CreateInstance(valueType);
				foreach (object item in (IList)value)
				{
					object copied;
					TryCopy(item, element, map, true, out copied);
					list.Add(copied);
				}
				result = list;
				return true;
			}
			if (valueType.IsSerializable && !(value is IDictionary) && !(value is Delegate))
			{
				object copy = RuntimeHelpers.GetUninitializedObject(valueType);
				// Every field of a nested [Serializable] object is copied here, private and
				// [NonSerialized] ones included, onto an instance whose constructor never ran.
				// Unity, by contrast, copies only the fields it serializes (public or
				// [SerializeField]) in nested classes too.
				foreach (FieldInfo f in AllFields(valueType))
				{
					object fieldValue;
					if (TryCopy(f.GetValue(value), f.FieldType, map, true, out fieldValue))
					{
						f.SetValue(copy, fieldValue);
					}
				}
				result = copy;
				return true;
			}
			return keepOthers;
		}

		// What the engine's serializer gives a new script: its serialized strings, arrays, lists and
		// [Serializable] class fields are never null.
		internal static void FillDefaults(object target, int depth)
		{
			if (depth > 7 || IsEngineType(target.GetType()))
			{
				return;
			}
			foreach (FieldInfo f in AllFields(target.GetType()))
			{
				if (!IsSerialized(f) || f.GetValue(target) != null)
				{
					continue;
				}
				Type t = f.FieldType;
				object value = null;
				if (t == typeof(string))
				{
					value = string.Empty;
				}
				else if (t.IsArray && t.GetArrayRank() == 1)
				{
					value = Array.CreateInstance(t.GetElementType(), 0);
				}
				else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				{
					value = Activator.CreateInstance(t);
				}
				else if (t.IsClass && !t.IsAbstract && t.IsSerializable && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t) && !typeof(IDictionary).IsAssignableFrom(t) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
				{
					value = Activator.CreateInstance(t, true);
					FillDefaults(value, depth + 1);
				}
				if (value != null)
				{
					f.SetValue(target, value);
				}
			}
		}

		private static IEnumerable<FieldInfo> AllFields(Type type)
		{
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					yield return f;
				}
			}
		}
	}
}
