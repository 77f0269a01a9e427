using UnityEngine;

/// <summary>
/// Marks an instance made by a Pool. It goes back to its pool by deactivating its GameObject.
/// </summary>
public class Poolable : MonoBehaviour
{
}
