using UnityEngine;

/// <summary>
/// Passes the collisions of its object on to listeners.
/// </summary>
public class CollisionNotificator : MonoBehaviour
{
	public delegate void CollisionHandler(Collision _collision);
	public event CollisionHandler OnCollision;

	private void OnCollisionEnter(Collision _collision)
	{
		if (OnCollision != null)
		{
			OnCollision(_collision);
		}
	}
}
