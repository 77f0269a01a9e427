// Stand-in for the texture-painting package's brush (the package is not here): holds its colour details.
using System;
using UnityEngine;

public class TexturePaintInfluenceActor : MonoBehaviour
{
	[Serializable]
	public class ColorDetails
	{
		public float colorSize;
		public bool addColor;
		public Texture2D colorMaskTexture;
	}

	public ColorDetails colorDetails = new ColorDetails();
}
