// Stand-in for the EasyFont package's EasyFontTextMesh (the package is not here): holds its text and alpha, draws nothing.
using UnityEngine;

public class EasyFontTextMesh : MonoBehaviour
{
	[SerializeField]
	private string text = string.Empty;
	[SerializeField]
	private float alpha = 1f;

	public string Text
	{
		get { return text; }
		set { text = value; }
	}

	// Set only by tweens, by name.
	public float Alpha
	{
		get { return alpha; }
		private set { alpha = value; }
	}
}
