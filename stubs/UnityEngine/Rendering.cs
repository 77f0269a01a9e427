// Stand-in for the engine's meshes, renderers, materials, textures and shaders (the engine is not here):
// they hold the values set on them and draw nothing.
using System;

namespace UnityEngine
{
	public partial class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];

		public int vertexCount
		{
			get { return vertices.Length; }
		}
	}

	public partial class MeshFilter : Component
	{
		public Mesh sharedMesh;

		// Reading mesh gives the filter its own copy of the shared mesh, as in the engine.
		public Mesh mesh
		{
			get
			{
				if (sharedMesh == null || !ownsMesh)
				{
					sharedMesh = sharedMesh == null ? new Mesh() : (Mesh)Instantiate(sharedMesh);
					ownsMesh = true;
				}
				return sharedMesh;
			}
			set
			{
				sharedMesh = value;
				ownsMesh = true;
			}
		}

		private bool ownsMesh;
	}

	public partial class Renderer : Component
	{
		public bool enabled = true;
		public Material sharedMaterial;
	}

	public partial class MeshRenderer : Renderer
	{
	}

	public partial class Material : Object
	{
		public Color color = Color.white;
	}

	public partial class Texture : Object
	{
		public int width;
		public int height;

		public static void SetGlobalAnisotropicFilteringLimits(int forcedMin, int globalMax)
		{
		}
	}

	public partial class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}
	}

	public static partial class Shader
	{
		public static int globalMaximumLOD;
	}

	public class TextAsset : Object
	{
		private readonly string content;

		public TextAsset(string text)
		{
			content = text;
		}

		public string text
		{
			get { return content; }
		}
	}
}
