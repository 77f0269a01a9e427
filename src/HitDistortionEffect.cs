using UnityEngine;

/// <summary>
/// Image effect on the main camera that warps the view for a moment when the player's car is hit;
/// the camera switches it on with each hit. Nothing is drawn here: the warp fades out over
/// duration, and then the effect switches itself off.
/// </summary>
public class HitDistortionEffect : MonoBehaviour
{
	public float duration = 0.3f;

	private float strength;

	private void OnEnable()
	{
		strength = 1f;
	}

	private void Update()
	{
		strength -= Time.deltaTime / duration;
		if (strength <= 0f)
		{
			enabled = false;
		}
	}
}
