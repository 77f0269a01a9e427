// Stand-in for the engine's immediate-mode GUI, GL and Graphics (the engine is not here): they draw
// nothing; a button or toggle is clicked only when a test presses it by its text (GUI.Press), once, in
// the next OnGUI pass, and only while GUI.enabled. That one pass a frame is the repaint event.
using System.Collections.Generic;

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

	public enum EventType
	{
		Repaint
	}

	public class Event
	{
		public static Event current = new Event();

		public EventType type
		{
			get { return EventType.Repaint; }
		}
	}

	public static class GUI
	{
		public static bool enabled = true;
		public static Color backgroundColor = Color.white;

		private static readonly List<string> pressed = new List<string>();

		// The stand-in's own setter, for tests.
		public static void Press(string text)
		{
			pressed.Add(text);
		}

		internal static bool Clicked(string text)
		{
			return enabled && pressed.Remove(text);
		}

		// After each frame's OnGUI pass, and on reset.
		internal static void EndPass()
		{
			pressed.Clear();
		}

		public static bool Button(Rect position, string text)
		{
			return Clicked(text);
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
			return GUI.Clicked(text);
		}

		public static bool Toggle(bool value, string text)
		{
			return GUI.Clicked(text) ? !value : value;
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
