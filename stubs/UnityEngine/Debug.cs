// Stand-in for UnityEngine.Debug (the engine is not here): messages go to Application.logMessageReceived.
using System;

namespace UnityEngine
{
	public enum LogType
	{
		Error,
		Assert,
		Warning,
		Log,
		Exception
	}

	public static class Debug
	{
		/// <summary>
		/// Always true here; Unity gives true only in the editor or a development build.
		/// </summary>
		public static bool isDebugBuild
		{
			get { return true; }
		}

		public static void Log(object message)
		{
			Application.Report(message, LogType.Log);
		}

		public static void LogWarning(object message)
		{
			Application.Report(message, LogType.Warning);
		}

		public static void LogError(object message)
		{
			Application.Report(message, LogType.Error);
		}

		public static void LogError(object message, Object context)
		{
			LogError(message);
		}

		public static void LogException(Exception exception)
		{
			Application.Report(exception, LogType.Exception);
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 direction, Color color)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 direction, Color color, float duration)
		{
		}

		public static void Break()
		{
		}
	}
}
