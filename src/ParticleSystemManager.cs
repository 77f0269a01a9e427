using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays particle effects from pooled copies of their prefabs: a copy whose systems have stopped
/// is used again.
/// </summary>
public class ParticleSystemManager : MonoBehaviour
{
	private static ParticleSystemManager instance;

	private readonly Dictionary<GameObject, List<GameObject>> pools = new Dictionary<GameObject, List<GameObject>>();

	public static ParticleSystemManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType<ParticleSystemManager>();
				if (instance == null)
				{
					instance = new GameObject("ParticleSystemManager").AddComponent<ParticleSystemManager>();
				}
			}
			return instance;
		}
	}

	/// <summary>
	/// A burst facing the normal, as for hits and collisions.
	/// </summary>
	public void Emit(GameObject _prefab, Vector3 _position, Vector3 _normal, bool _pooled)
	{
		foreach (ParticleSystem system in Place(_prefab, _position, Quaternion.LookRotation(_normal), _pooled))
		{
			system.Emit(1);
		}
	}

	public void Emit(GameObject _prefab, Vector3 _position, int _count, bool _pooled)
	{
		foreach (ParticleSystem system in Place(_prefab, _position, Quaternion.identity, _pooled))
		{
			system.Emit(_count);
		}
	}

	public void Play(GameObject _prefab, Vector3 _position, bool _pooled)
	{
		foreach (ParticleSystem system in Place(_prefab, _position, Quaternion.identity, _pooled))
		{
			system.Play();
		}
	}

	public void Play(GameObject _prefab, Vector3 _position, Vector3 _normal, bool _pooled)
	{
		foreach (ParticleSystem system in Place(_prefab, _position, Quaternion.LookRotation(_normal), _pooled))
		{
			system.Play();
		}
	}

	/// <summary>
	/// A copy of the prefab at the position: an idle pooled one if _pooled, else a new one.
	/// </summary>
	private ParticleSystem[] Place(GameObject _prefab, Vector3 _position, Quaternion _rotation, bool _pooled)
	{
		if (_prefab == null)
		{
			return new ParticleSystem[0];
		}
		List<GameObject> pool;
		if (!pools.TryGetValue(_prefab, out pool))
		{
			pool = new List<GameObject>();
			pools[_prefab] = pool;
		}
		pool.RemoveAll(copy => copy == null);
		GameObject effect = _pooled ? pool.Find(IsIdle) : null;
		if (effect == null)
		{
			effect = (GameObject)Instantiate(_prefab);
			effect.transform.parent = transform;
			pool.Add(effect);
		}
		effect.transform.position = _position;
		effect.transform.rotation = _rotation;
		effect.SetActive(true);
		return effect.GetComponentsInChildren<ParticleSystem>();
	}

	private static bool IsIdle(GameObject _effect)
	{
		foreach (ParticleSystem system in _effect.GetComponentsInChildren<ParticleSystem>(true))
		{
			if (system.isPlaying)
			{
				return false;
			}
		}
		return true;
	}
}
