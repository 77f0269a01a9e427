// Stand-in for UnityEngine.Object (the engine is not here): names, the engine's null test, destroy, instantiate and find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		private string objectName = string.Empty;
		private static int nextInstanceId = 1;
		private int instanceId = nextInstanceId++;

		internal bool destroyed;

		/// <summary>
		/// For a destroyed object, Unity's getter throws MissingReferenceException, while this stub
		/// still returns the stored name.
		/// </summary>
		public virtual string name
		{
			get { return objectName; }
			set { objectName = value; }
		}

		// A copy of an asset that is not a game object (a material, a texture), for Instantiate.
		internal Object CloneAsset()
		{
			Object copy = (Object)MemberwiseClone();
			copy.instanceId = nextInstanceId++;
			return copy;
		}

		public int GetInstanceID()
		{
			return instanceId;
		}

		// A destroyed object equals null, as in the engine.
		private static bool IsNull(Object o)
		{
			return ReferenceEquals(o, null) || o.destroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = IsNull(a);
			bool bNull = IsNull(b);
			if (aNull || bNull)
			{
				return aNull && bNull;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return !IsNull(o);
		}

		public override bool Equals(object other)
		{
			Object o = other as Object;
			if (!ReferenceEquals(o, null))
			{
				return this == o;
			}
			return other == null && IsNull(this);
		}

		public override int GetHashCode()
		{
			return instanceId;
		}

		public override string ToString()
		{
			// Unity prints the full type name, as in "Cube (UnityEngine.GameObject)", while this
			// stub gives only the short name, "Cube (GameObject)".
			return name + " (" + GetType().Name + ")";
		}

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float delay)
		{
			if (!IsNull(obj))
			{
				EngineLoop.QueueDestroy(obj, delay);
			}
		}

		public static void DestroyImmediate(Object obj)
		{
			if (!IsNull(obj))
			{
				EngineLoop.DestroyNow(obj);
			}
		}

		public static void DontDestroyOnLoad(Object obj)
		{
			GameObject go = obj as GameObject;
			if (go == null && obj is Component)
			{
				go = ((Component)obj).gameObject;
			}
			if (go != null)
			{
				go.transform.root.gameObject.keptOnLoad = true;
			}
		}

		/// <summary>
		/// Unity also has overloads that take a parent Transform, which this stub lacks.
		/// </summary>
		public static Object Instantiate(Object original)
		{
			return Instantiator.Copy(original, null, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Instantiator.Copy(original, position, rotation);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Instantiator.Copy(original, null, null);
		}

		public static Object FindObjectOfType(Type type)
		{
			foreach (Component c in EngineLoop.ActiveComponents(type))
			{
				return c;
			}
			return null;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> found = new List<T>();
			foreach (Component c in EngineLoop.ActiveComponents(typeof(T)))
			{
				found.Add((T)(Object)c);
			}
			return found.ToArray();
		}
	}
}
