using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the sound effects from pools of audio sources: a shared pool of its own, and pools
/// that objects such as cars get with CreatePoolInObject. Volume and pitch are scaled by the
/// global factors, which pause and bullet time change.
/// </summary>
public class SoundManager : MonoBehaviour
{
	public float defaultVolume = 1f;

	public float volume = 1f;

	public float pitch = 1f;

	public int maxSounds = 16;

	private static SoundManager instance;

	private AudioSourcePool sharedPool;

	private readonly Dictionary<GameObject, AudioSourcePool> objectPools = new Dictionary<GameObject, AudioSourcePool>();

	/// <summary>
	/// Each source's own volume and pitch, before the global factors.
	/// </summary>
	private readonly Dictionary<AudioSource, Vector2> sourceSettings = new Dictionary<AudioSource, Vector2>();

	public static SoundManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType<SoundManager>();
				if (instance == null)
				{
					instance = new GameObject("SoundManager").AddComponent<SoundManager>();
				}
			}
			return instance;
		}
	}

	public void PrepareAudioSources()
	{
		if (sharedPool == null)
		{
			sharedPool = new AudioSourcePool(maxSounds, gameObject, true);
		}
	}

	/// <summary>
	/// Gives the object its own sources, set up like the template.
	/// </summary>
	public void CreatePoolInObject(GameObject _owner, int _count, AudioSource _template)
	{
		AudioSourcePool pool = new AudioSourcePool(_count, _owner, false);
		if (_template != null)
		{
			foreach (AudioSource source in _owner.GetComponents<AudioSource>())
			{
				if (source != _template)
				{
					source.rolloffMode = _template.rolloffMode;
					source.minDistance = _template.minDistance;
					source.maxDistance = _template.maxDistance;
				}
			}
		}
		objectPools[_owner] = pool;
	}

	public AudioSource PlaySound(AudioClip _clip)
	{
		return PlaySound(_clip, 1f, 1f, false, null);
	}

	public AudioSource PlaySound(AudioClip _clip, bool _loop)
	{
		return PlaySound(_clip, 1f, 1f, _loop, null);
	}

	public AudioSource PlaySound(AudioClip _clip, float _volume, float _pitch)
	{
		return PlaySound(_clip, _volume, _pitch, false, null);
	}

	public AudioSource PlaySound(AudioClip _clip, bool _loop, GameObject _owner)
	{
		return PlaySound(_clip, 1f, 1f, _loop, _owner);
	}

	/// <summary>
	/// Plays on the given source, or on a free one when there is none.
	/// </summary>
	public AudioSource PlaySound(AudioClip _clip, AudioSource _source, GameObject _owner)
	{
		if (_source == null)
		{
			return PlaySound(_clip, 1f, 1f, false, _owner);
		}
		return Play(_source, _clip, 1f, 1f, _source.loop);
	}

	/// <summary>
	/// A sound heard from a point in the world, fading out up to _maxDistance.
	/// </summary>
	public AudioSource PlaySound(AudioClip _clip, Vector3 _position, float _maxDistance, float _volume, float _minDistance, float _pitch)
	{
		return PlaySound(_clip, _position, _maxDistance, _volume, _minDistance, _pitch, false);
	}

	public AudioSource PlaySound(AudioClip _clip, Vector3 _position, float _maxDistance, float _volume, float _minDistance, float _pitch, bool _loop)
	{
		AudioSource source = PlaySound(_clip, _volume, _pitch, _position, _loop, null);
		source.maxDistance = _maxDistance;
		source.minDistance = _minDistance;
		return source;
	}

	public AudioSource PlaySound(AudioClip _clip, float _volume, float _pitch, bool _loop, GameObject _owner)
	{
		return Play(GetSource(_owner), _clip, _volume, _pitch, _loop);
	}

	public AudioSource PlaySound(AudioClip _clip, float _volume, float _pitch, Vector3 _position, bool _loop, GameObject _parent)
	{
		AudioSource source = GetSource(_parent);
		if (_parent == null)
		{
			source.transform.position = _position;
		}
		return Play(source, _clip, _volume, _pitch, _loop);
	}

	public void Stop(AudioSource _source)
	{
		if (_source != null)
		{
			_source.Stop();
		}
	}

	/// <summary>
	/// The global volume factor of the effects: 0 mutes them, as on pause.
	/// </summary>
	public void SetVolume(float _volume)
	{
		volume = _volume;
		Apply();
	}

	public void SetVolume(float _volume, AudioSource _source)
	{
		if (_source != null)
		{
			_source.volume = _volume;
		}
	}

	/// <summary>
	/// The global pitch factor, lowered in bullet time.
	/// </summary>
	public void SetPitch(float _pitch)
	{
		pitch = _pitch;
		Apply();
	}

	public List<AudioSource> GetAllAudioSources()
	{
		List<AudioSource> sources = new List<AudioSource>();
		foreach (AudioSource source in sourceSettings.Keys)
		{
			if (source != null)
			{
				sources.Add(source);
			}
		}
		return sources;
	}

	private AudioSource GetSource(GameObject _owner)
	{
		AudioSourcePool pool;
		if (_owner != null && objectPools.TryGetValue(_owner, out pool))
		{
			return pool.getAudioSource();
		}
		PrepareAudioSources();
		return sharedPool.getAudioSource();
	}

	private AudioSource Play(AudioSource _source, AudioClip _clip, float _volume, float _pitch, bool _loop)
	{
		sourceSettings[_source] = new Vector2(_volume, _pitch);
		_source.clip = _clip;
		_source.loop = _loop;
		_source.volume = _volume * volume;
		_source.pitch = _pitch * pitch;
		_source.Play();
		return _source;
	}

	private void Apply()
	{
		foreach (KeyValuePair<AudioSource, Vector2> pair in sourceSettings)
		{
			if (pair.Key != null)
			{
				pair.Key.volume = pair.Value.x * volume;
				pair.Key.pitch = pair.Value.y * pitch;
			}
		}
	}
}
