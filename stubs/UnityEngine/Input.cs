// Stand-in for UnityEngine.Input (the engine is not here): nothing is pressed, touched or moved unless
// a test says so through the stand-in's own setters below.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		Escape = 27,
		Space = 32,
		K = 107,
		L = 108,
		O = 111,
		R = 114
	}

	public static class Input
	{
		// Keys by KeyCode and mouse buttons by MouseBase + button: the frame in which each went down or
		// up, and those held.
		private const int MouseBase = 100000;
		private static readonly HashSet<int> held = new HashSet<int>();
		private static readonly Dictionary<int, int> downFrame = new Dictionary<int, int>();
		private static readonly Dictionary<int, int> upFrame = new Dictionary<int, int>();
		private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

		public static Vector3 mousePosition { get; private set; }

		// The device's acceleration in g, gravity included.
		public static Vector3 acceleration { get; private set; }

		// No touch screen here.
		public static int touchCount
		{
			get { return 0; }
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return InFrame(downFrame, (int)key);
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return InFrame(upFrame, (int)key);
		}

		public static bool GetMouseButton(int button)
		{
			return held.Contains(MouseBase + button);
		}

		public static bool GetMouseButtonDown(int button)
		{
			return InFrame(downFrame, MouseBase + button);
		}

		public static bool GetMouseButtonUp(int button)
		{
			return InFrame(upFrame, MouseBase + button);
		}

		// There is no smoothing: both read the value set.
		public static float GetAxis(string axisName)
		{
			float value;
			return axes.TryGetValue(axisName, out value) ? value : 0f;
		}

		public static float GetAxisRaw(string axisName)
		{
			return GetAxis(axisName);
		}

		private static bool InFrame(Dictionary<int, int> frames, int code)
		{
			int frame;
			return frames.TryGetValue(code, out frame) && frame == Time.frameCount;
		}

		// ---- the stand-in's own setters, for tests (not the engine's API) ----
		// A key pressed between frames is "down" during the next EngineLoop.Step only, and held until
		// released; a release is "up" during the next Step only.

		public static void PressKey(KeyCode key)
		{
			Press((int)key);
		}

		public static void ReleaseKey(KeyCode key)
		{
			Release((int)key);
		}

		public static void PressMouseButton(int button)
		{
			Press(MouseBase + button);
		}

		public static void ReleaseMouseButton(int button)
		{
			Release(MouseBase + button);
		}

		public static void SetMousePosition(Vector3 position)
		{
			mousePosition = position;
		}

		public static void SetAcceleration(Vector3 value)
		{
			acceleration = value;
		}

		public static void SetAxis(string axisName, float value)
		{
			axes[axisName] = value;
		}

		private static void Press(int code)
		{
			if (held.Add(code))
			{
				downFrame[code] = Time.frameCount + 1;
			}
		}

		private static void Release(int code)
		{
			if (held.Remove(code))
			{
				upFrame[code] = Time.frameCount + 1;
			}
		}

		// Lets go of everything, for EngineLoop.Reset.
		internal static void ResetAll()
		{
			held.Clear();
			downFrame.Clear();
			upFrame.Clear();
			axes.Clear();
			mousePosition = Vector3.zero;
			acceleration = Vector3.zero;
		}
	}
}
