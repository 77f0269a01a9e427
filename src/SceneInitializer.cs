using UnityEngine;

/// <summary>
/// Sets up a race scene and raises OnInitialize once it is ready. The setup itself is in
/// SceneInitializer.Race.cs; other scenes have no SceneInitializer.
/// </summary>
public partial class SceneInitializer : MonoBehaviour
{
	public delegate void InitializeHandler();

	public event InitializeHandler OnInitialize;
}
