// Stand-in for UnityEngine.Camera (the engine is not here): holds its values and draws nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Camera : Behaviour
	{
		public Color backgroundColor;

		// The first enabled camera tagged MainCamera.
		public static Camera main
		{
			get
			{
				foreach (Component c in EngineLoop.ActiveComponents(typeof(Camera)))
				{
					Camera camera = (Camera)c;
					if (camera.enabled && camera.CompareTag("MainCamera"))
					{
						return camera;
					}
				}
				return null;
			}
		}
	}
}
