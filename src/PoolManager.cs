using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The pools of the scene, one per prefab. Made on first use when the scene has none.
/// </summary>
public class PoolManager : MonoBehaviour
{
	private static PoolManager instance;

	private readonly Dictionary<GameObject, Pool> pools = new Dictionary<GameObject, Pool>();

	public static PoolManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType<PoolManager>();
				if (instance == null)
				{
					instance = new GameObject("PoolManager").AddComponent<PoolManager>();
				}
			}
			return instance;
		}
	}

	// Registering a prefab again keeps its pool.
	public void Register(GameObject _prefab)
	{
		if (!pools.ContainsKey(_prefab))
		{
			pools.Add(_prefab, new Pool(_prefab));
		}
	}

	public Pool GetPool(GameObject _prefab)
	{
		Register(_prefab);
		return pools[_prefab];
	}

	// An active instance of the prefab at that place, reused when one is free.
	public static Poolable Get(GameObject _prefab, Vector3 _position, Quaternion _rotation)
	{
		return Instance.GetPool(_prefab).Get(_position, _rotation);
	}

	public static T Get<T>(GameObject _prefab, Vector3 _position, Quaternion _rotation) where T : Component
	{
		return Get(_prefab, _position, _rotation).GetComponent<T>();
	}
}
