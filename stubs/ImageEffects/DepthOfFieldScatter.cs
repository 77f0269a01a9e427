// Stand-in for the DepthOfFieldScatter camera effect (the image effect is not here): holds its settings
// and blurs nothing.
using UnityEngine;

public class DepthOfFieldScatter : MonoBehaviour
{
	public enum BlurSampleCount
	{
		Low
	}

	public Transform focalTransform;
	public float focalLength;
	public float focalSize;
	public float aperture;
	public float maxBlurSize;
	public BlurSampleCount blurSampleCount;
}
