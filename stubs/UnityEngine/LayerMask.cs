// Stand-in for UnityEngine.LayerMask (the engine is not here): the members the game's scripts call.
using System;

namespace UnityEngine
{
	public struct LayerMask
	{
		// The engine's built-in layers, then the game's own from 8 up.
		static readonly string[] s_names = {
			"Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
			"Floor", "Player", "Enemy", "Weapon", "PlayerBullet", "Projectile", "Reflections", "UIDialog",
		};

		int m_mask;

		public int value { get { return m_mask; } set { m_mask = value; } }

		public static implicit operator int(LayerMask mask) { return mask.m_mask; }
		public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_mask = intVal; return m; }

		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName)) return -1;
			return Array.IndexOf(s_names, layerName);
		}

		public static string LayerToName(int layer)
		{
			return layer >= 0 && layer < s_names.Length ? s_names[layer] : "";
		}

		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string name in layerNames)
			{
				int layer = NameToLayer(name);
				if (layer >= 0) mask |= 1 << layer;
			}
			return mask;
		}
	}
}
