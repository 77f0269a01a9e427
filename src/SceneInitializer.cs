using UnityEngine;

/// <summary>
/// Sets up a race scene and raises OnInitialize once it is ready.
/// </summary>
public class SceneInitializer : MonoBehaviour
{
	public delegate void InitializeHandler();

	public event InitializeHandler OnInitialize;
}
