using UnityEngine;

/// <summary>
/// The race's input: the HUD's virtual buttons, keyed by DRButtonKey, the finger on the screen and
/// the tilt of the device. A button set pressed or released reads as down or up during the next
/// frame only, and as held from the moment it is set.
/// </summary>
public class DRInput : MonoBehaviour
{
	private static DRInput instance;

	private readonly bool[] touches = new bool[(int)DRButtonKey.MAX];
	private readonly int[] downFrames = { -1, -1, -1 };
	private readonly int[] upFrames = { -1, -1, -1 };

	private Vector3 accelerometerCenter;

	public static DRInput Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType<DRInput>();
				if (instance == null)
				{
					instance = new GameObject("DRInput").AddComponent<DRInput>();
				}
			}
			return instance;
		}
	}

	/// <summary>
	/// The active sample decides whether the player aims with a finger on a reticle or by tilting.
	/// </summary>
	public bool useFingerReticle
	{
		get { return GameInitializer.Instance.GetActiveData().useFingerReticle; }
	}

	/// <summary>
	/// How fast SmoothAccelerometerXorZ follows the input, per second.
	/// </summary>
	public float accelerometerLerpSmooth { get; set; }

	/// <summary>
	/// The sideways input from -1 to 1, eased: with the finger reticle, where the finger is across
	/// the screen (0 when no finger is down); otherwise the sideways tilt from the centre taken at
	/// the last refresh.
	/// </summary>
	public float SmoothAccelerometerXorZ { get; private set; }

	/// <summary>
	/// Tilt from the centre taken at the last refresh: x sideways, y forward and back, in g.
	/// </summary>
	public Vector2 Tilt
	{
		get { return Input.acceleration - accelerometerCenter; }
	}

	private void Awake()
	{
		accelerometerLerpSmooth = 10f;
		RefreshAccelerometerCenterPosition();
	}

	private void Update()
	{
		float target = Tilt.x;
		if (useFingerReticle)
		{
			target = Input.GetMouseButton(0) ? Input.mousePosition.x / Screen.width * 2f - 1f : 0f;
		}
		SmoothAccelerometerXorZ = Mathf.Lerp(SmoothAccelerometerXorZ, Mathf.Clamp(target, -1f, 1f), Time.deltaTime * accelerometerLerpSmooth);
	}

	public void SetTouch(DRButtonKey _key, bool _pressed)
	{
		int key = (int)_key;
		if (touches[key] == _pressed)
		{
			return;
		}
		touches[key] = _pressed;
		if (_pressed)
		{
			downFrames[key] = Time.frameCount + 1;
		}
		else
		{
			upFrames[key] = Time.frameCount + 1;
		}
	}

	public bool GetTouch(DRButtonKey _key)
	{
		return touches[(int)_key];
	}

	public bool GetTouchDown(DRButtonKey _key)
	{
		return downFrames[(int)_key] == Time.frameCount;
	}

	public bool GetTouchUp(DRButtonKey _key)
	{
		return upFrames[(int)_key] == Time.frameCount;
	}

	/// <summary>
	/// Where the finger (the mouse here) is in the camera's viewport, 0 to 1 across its view.
	/// </summary>
	public Vector2 GetMouseViewportCoordinates(Camera _camera)
	{
		Vector3 position = Input.mousePosition;
		return new Vector2((position.x - _camera.rect.x * Screen.width) / _camera.pixelWidth,
		                   (position.y - _camera.rect.y * Screen.height) / _camera.pixelHeight);
	}

	/// <summary>
	/// Takes the way the device is held now as level.
	/// </summary>
	public void RefreshAccelerometerCenterPosition()
	{
		accelerometerCenter = Input.acceleration;
	}
}
