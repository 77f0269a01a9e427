using UnityEngine;

/// <summary>
/// A shadow under a copilot model; InitializeCopilot switches it off once the copilot sits in a car.
/// </summary>
public class ShadowProjector : MonoBehaviour
{
}
