using System;
using UnityEngine;

/// <summary>
/// Reveals a sprite: once set up and enabled, it lowers its material's alpha cut-off from 1, all
/// cut away, to 0, all shown, over the duration in scaled time, then switches itself off and calls
/// back.
/// </summary>
public class AlphaCutAnimation : MonoBehaviour
{
	private const string CUTOFF = "_Cutoff";

	private float duration;
	private float time;
	private Material material;
	private Action onComplete;

	public void Setup(float _duration, Material _material, Action _onComplete)
	{
		duration = _duration;
		material = _material;
		onComplete = _onComplete;
		time = 0f;
		material.SetFloat(CUTOFF, 1f);
	}

	private void Update()
	{
		if (material == null)
		{
			return;
		}
		time += Time.deltaTime;
		float progress = duration > 0f ? Mathf.Clamp01(time / duration) : 1f;
		material.SetFloat(CUTOFF, 1f - progress);
		if (progress >= 1f)
		{
			enabled = false;
			if (onComplete != null)
			{
				onComplete();
			}
		}
	}
}
