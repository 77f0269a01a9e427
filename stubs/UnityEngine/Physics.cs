// Stand-in for the engine's physics components (the engine is not here).
namespace UnityEngine
{
	public partial class Collider : Component
	{
		public bool enabled = true;
	}

	public partial class Rigidbody : Component
	{
		public Vector3 velocity;
	}
}
