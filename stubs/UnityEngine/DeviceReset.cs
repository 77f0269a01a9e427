// Part of the engine stand-in: EngineLoop.Reset's hook that puts the device and media statics back.
namespace UnityEngine
{
	public static partial class EngineLoop
	{
		static partial void ResetDevice()
		{
			Input.ResetAll();
			Screen.showCursor = true;
			QualitySettings.ResetAll();
			RenderSettings.fog = false;
			Shader.ResetAll();
			RenderTexture.active = null;
			GUI.enabled = true;
			GUI.backgroundColor = Color.white;
			GUI.EndPass();
		}
	}
}
