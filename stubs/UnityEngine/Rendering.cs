// Stand-in for the engine's meshes, renderers, materials, shaders and text meshes (the engine is not
// here): they hold the values set on them and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Mesh : Object
	{
		private Vector3[] vertexArray = new Vector3[0];
		private Vector2[] uvArray = new Vector2[0];
		private int[] triangleArray = new int[0];

		// As in the engine, the arrays are copied in and out.
		public Vector3[] vertices
		{
			get { return (Vector3[])vertexArray.Clone(); }
			set { vertexArray = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
		}

		public Vector2[] uv
		{
			get { return (Vector2[])uvArray.Clone(); }
			set { uvArray = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
		}

		public int[] triangles
		{
			get { return (int[])triangleArray.Clone(); }
			set { triangleArray = value == null ? new int[0] : (int[])value.Clone(); }
		}

		public int vertexCount
		{
			get { return vertexArray.Length; }
		}

		// The meshes here have no blend shapes.
		public int blendShapeCount
		{
			get { return 0; }
		}

		// The box around the vertices, in the mesh's own space.
		public Bounds bounds
		{
			get
			{
				if (vertexArray.Length == 0)
				{
					return new Bounds(Vector3.zero, Vector3.zero);
				}
				Bounds b = new Bounds(vertexArray[0], Vector3.zero);
				foreach (Vector3 v in vertexArray)
				{
					b.Encapsulate(v);
				}
				return b;
			}
		}

		public void Clear()
		{
			vertexArray = new Vector3[0];
			uvArray = new Vector2[0];
			triangleArray = new int[0];
		}
	}

	public partial class MeshFilter : Component
	{
		public Mesh sharedMesh;

		// The instance id of the filter that owns sharedMesh as its own copy (a copied filter does not).
		private int meshOwner;

		// Reading mesh gives the filter its own copy of the shared mesh, as in the engine.
		public Mesh mesh
		{
			get
			{
				if (sharedMesh == null || meshOwner != GetInstanceID())
				{
					sharedMesh = sharedMesh == null ? new Mesh() : (Mesh)Instantiate(sharedMesh);
					meshOwner = GetInstanceID();
				}
				return sharedMesh;
			}
			set
			{
				sharedMesh = value;
				meshOwner = GetInstanceID();
			}
		}
	}

	public partial class Renderer : Component
	{
		public bool enabled = true;
		public Material[] sharedMaterials = new Material[0];

		// The instance id of the renderer whose own copies sharedMaterials are (a copied renderer's are not).
		private int materialsOwner;

		public Material sharedMaterial
		{
			get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
			set
			{
				if (sharedMaterials.Length == 0)
				{
					sharedMaterials = new Material[1];
				}
				sharedMaterials[0] = value;
			}
		}

		// Reading material or materials gives the renderer its own copies of its materials, as in the engine.
		public Material material
		{
			get { return materials.Length > 0 ? sharedMaterials[0] : null; }
			set
			{
				materials = new Material[] { value };
			}
		}

		public Material[] materials
		{
			get
			{
				if (materialsOwner != GetInstanceID())
				{
					Material[] own = new Material[sharedMaterials.Length];
					for (int i = 0; i < own.Length; i++)
					{
						own[i] = sharedMaterials[i] == null ? null : new Material(sharedMaterials[i]);
					}
					sharedMaterials = own;
					materialsOwner = GetInstanceID();
				}
				return (Material[])sharedMaterials.Clone();
			}
			set
			{
				sharedMaterials = value == null ? new Material[0] : (Material[])value.Clone();
				materialsOwner = GetInstanceID();
			}
		}

		// The world box of its mesh, or a unit box at its position when it has none.
		public Bounds bounds
		{
			get
			{
				Mesh mesh = RenderedMesh();
				if (mesh == null)
				{
					return new Bounds(transform.position, Vector3.one);
				}
				Bounds local = mesh.bounds;
				Vector3 min = local.min, max = local.max;
				Bounds world = new Bounds(transform.TransformPoint(min), Vector3.zero);
				for (int i = 1; i < 8; i++)
				{
					world.Encapsulate(transform.TransformPoint(new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z)));
				}
				return world;
			}
		}

		internal virtual Mesh RenderedMesh()
		{
			MeshFilter filter = GetComponent<MeshFilter>();
			return filter == null ? null : filter.sharedMesh;
		}
	}

	public partial class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh;
		public List<float> blendShapeWeights = new List<float>();

		public void SetBlendShapeWeight(int index, float value)
		{
			while (blendShapeWeights.Count <= index)
			{
				blendShapeWeights.Add(0f);
			}
			blendShapeWeights[index] = value;
		}

		internal override Mesh RenderedMesh()
		{
			return sharedMesh;
		}
	}

	public class SpriteRenderer : Renderer
	{
		public Color color = Color.white;
	}

	// Its values are kept by property name. A table is never changed in place but replaced, so a copy
	// made by Instantiate never shares changes with its original.
	public partial class Material : Object
	{
		public Shader shader;
		private Dictionary<string, object> values = new Dictionary<string, object>();

		private Material()
		{
		}

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			shader = source.shader;
			values = source.values;
			name = source.name + " (Instance)";
		}

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		private T Get<T>(string property, T fallback)
		{
			object value;
			return values.TryGetValue(property, out value) && value is T ? (T)value : fallback;
		}

		private void Set(string property, object value)
		{
			Dictionary<string, object> copy = new Dictionary<string, object>(values);
			copy[property] = value;
			values = copy;
		}

		// An unset colour reads white, as the engine's default material colour.
		public Color GetColor(string property)
		{
			return Get(property, Color.white);
		}

		public void SetColor(string property, Color value)
		{
			Set(property, value);
		}

		public float GetFloat(string property)
		{
			return Get(property, 0f);
		}

		public void SetFloat(string property, float value)
		{
			Set(property, value);
		}

		public Texture GetTexture(string property)
		{
			return Get<Texture>(property, null);
		}

		public void SetTexture(string property, Texture value)
		{
			Set(property, value);
		}

		// Nothing is drawn.
		public bool SetPass(int pass)
		{
			return true;
		}
	}

	public class Shader : Object
	{
		public static int globalMaximumLOD;

		private static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

		// Every name finds a shader of that name, the same one each time.
		public static Shader Find(string name)
		{
			Shader shader;
			if (!found.TryGetValue(name, out shader))
			{
				shader = new Shader();
				shader.name = name;
				found[name] = shader;
			}
			return shader;
		}

		internal static void ResetAll()
		{
			found.Clear();
			globalMaximumLOD = 0;
		}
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

	public enum TextAnchor
	{
		UpperLeft,
		UpperCenter,
		UpperRight,
		MiddleLeft,
		MiddleCenter,
		MiddleRight,
		LowerLeft,
		LowerCenter,
		LowerRight
	}

	public class TextMesh : Component
	{
		public string text = string.Empty;
		public TextAnchor anchor;
		public float characterSize = 1f;
	}

	public class GUIText : Behaviour
	{
		public string text = string.Empty;
	}

	public class LensFlare : Behaviour
	{
	}
}
