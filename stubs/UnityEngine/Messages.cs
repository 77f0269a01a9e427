// Part of the engine stand-in: finds and calls the script methods that the engine calls by name.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Messages
	{
		private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		private static readonly Dictionary<string, MethodInfo> cache = new Dictionary<string, MethodInfo>();

		// The method of that name, of any access, declared on the type or a base type: with no
		// parameter, or with one when a value is given.
		internal static MethodInfo Find(Type type, string name, object value)
		{
			string key = type.FullName + ":" + name + ":" + (value != null);
			MethodInfo found;
			if (cache.TryGetValue(key, out found))
			{
				return found;
			}
			MethodInfo none = null;
			MethodInfo one = null;
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(Flags))
				{
					if (m.Name != name || m.IsGenericMethodDefinition)
					{
						continue;
					}
					int count = m.GetParameters().Length;
					if (count == 0 && none == null)
					{
						none = m;
					}
					else if (count == 1 && one == null)
					{
						one = m;
					}
				}
			}
			found = value != null ? (one ?? none) : (none ?? one);
			cache[key] = found;
			return found;
		}

		internal static object Call(object target, MethodInfo m, object[] args)
		{
			if (args == null && m.GetParameters().Length == 1)
			{
				args = new object[] { null };
			}
			try
			{
				return m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
				return null;
			}
		}

		// Calls a message with no argument if the script declares it.
		internal static object Send(MonoBehaviour target, string name)
		{
			MethodInfo m = Find(target.GetType(), name, null);
			if (m == null || m.GetParameters().Length != 0)
			{
				return null;
			}
			return Call(target, m, null);
		}
	}
}
