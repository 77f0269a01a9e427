// Stand-in for UnityEngine.Camera (the engine is not here): holds its values, draws nothing, and maps
// points between the world and its view with the perspective or orthographic math of its settings.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		Nothing = 4
	}

	public partial class Camera : Behaviour
	{
		public Color backgroundColor;
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public float depth;
		public int cullingMask = -1;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);
		public bool orthographic;
		public float orthographicSize = 5f;
		public bool hdr;
		public RenderTexture targetTexture;
		public float[] layerCullDistances = new float[32];
		public bool useOcclusionCulling = true;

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

		// The enabled cameras of active objects.
		public static Camera[] allCameras
		{
			get
			{
				List<Camera> cameras = new List<Camera>();
				foreach (Component c in EngineLoop.ActiveComponents(typeof(Camera)))
				{
					if (((Camera)c).enabled)
					{
						cameras.Add((Camera)c);
					}
				}
				return cameras.ToArray();
			}
		}

		// The size of its part of the screen, or of its target texture.
		public float pixelWidth
		{
			get { return (targetTexture != null ? targetTexture.width : Screen.width) * rect.width; }
		}

		public float pixelHeight
		{
			get { return (targetTexture != null ? targetTexture.height : Screen.height) * rect.height; }
		}

		private float Aspect()
		{
			return pixelHeight > 0f ? pixelWidth / pixelHeight : 1f;
		}

		// Nothing is drawn: a texture it targets stays as it was.
		public void Render()
		{
		}

		// The camera looks along its local z; its scale is not part of the view.
		// Viewport x and y run 0 to 1 across the view; z is the distance in front of the camera.
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float halfHeight = orthographic ? orthographicSize : p.z * HalfTan();
			float halfWidth = halfHeight * Aspect();
			return new Vector3(0.5f + 0.5f * p.x / halfWidth, 0.5f + 0.5f * p.y / halfHeight, p.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float halfHeight = orthographic ? orthographicSize : position.z * HalfTan();
			float halfWidth = halfHeight * Aspect();
			Vector3 p = new Vector3((position.x * 2f - 1f) * halfWidth, (position.y * 2f - 1f) * halfHeight, position.z);
			return transform.position + transform.rotation * p;
		}

		private float HalfTan()
		{
			return (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
		}

		// A ray from the near plane through the screen point, in pixels from the bottom left.
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 viewport = new Vector3((position.x - rect.x * Screen.width) / pixelWidth, (position.y - rect.y * Screen.height) / pixelHeight, nearClipPlane);
			Vector3 origin = ViewportToWorldPoint(viewport);
			return new Ray(origin, orthographic ? transform.forward : origin - transform.position);
		}
	}
}
