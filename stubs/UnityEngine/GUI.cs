// Stand-in for the engine's immediate-mode GUI, GL and Graphics (the engine is not here): they draw
// nothing; no button is ever clicked and no toggle changes.
namespace UnityEngine
{
	public class GUIStyleState
	{
		public Color textColor = Color.black;
	}

	public class GUIStyle
	{
		public GUIStyleState normal = new GUIStyleState();

		public GUIStyle(string styleName)
		{
		}
	}

	public static class GUI
	{
		public static bool enabled = true;
		public static Color backgroundColor = Color.white;

		public static bool Button(Rect position, string text)
		{
			return false;
		}
	}

	public static class GUILayout
	{
		public static void Label(string text)
		{
		}

		public static void Label(string text, GUIStyle style)
		{
		}

		public static bool Button(string text)
		{
			return false;
		}

		public static bool Toggle(bool value, string text)
		{
			return value;
		}

		public static void Space(float pixels)
		{
		}

		public static void BeginHorizontal()
		{
		}

		public static void EndHorizontal()
		{
		}

		public static void BeginVertical()
		{
		}

		public static void EndVertical()
		{
		}
	}

	public static class GL
	{
		public static void PushMatrix()
		{
		}

		public static void PopMatrix()
		{
		}

		public static void LoadOrtho()
		{
		}
	}

	public static class Graphics
	{
		public static void DrawMeshNow(Mesh mesh, Vector3 position, Quaternion rotation)
		{
		}
	}
}
