// Stand-in for UnityEngine.NavMeshAgent (the engine is not here): there is no navmesh; the agent holds
// the values set on it, and its path is the straight line to the destination.
namespace UnityEngine
{
	public class NavMeshAgent : Behaviour
	{
		public bool updatePosition = true;
		public bool updateRotation = true;
		public float speed = 3.5f;
		public Vector3 velocity;

		private Vector3 destination;
		private bool pathSet;

		public bool SetDestination(Vector3 target)
		{
			destination = target;
			pathSet = true;
			return true;
		}

		public void ResetPath()
		{
			pathSet = false;
		}

		public bool hasPath
		{
			get { return pathSet; }
		}

		// Paths are found at once.
		public bool pathPending
		{
			get { return false; }
		}

		public float remainingDistance
		{
			get { return hasPath ? (destination - transform.position).magnitude : 0f; }
		}

		public Vector3 desiredVelocity
		{
			get { return hasPath ? (destination - transform.position).normalized * speed : Vector3.zero; }
		}
	}
}
