// Part of the engine stand-in's own loop (not an engine API): the physics step after FixedUpdate, over
// the rigidbodies and constant forces of the active objects.
namespace UnityEngine
{
	public static partial class EngineLoop
	{
		static partial void PhysicsStep(float deltaTime)
		{
			foreach (Component c in ActiveComponents(typeof(ConstantForce)))
			{
				ConstantForce constant = (ConstantForce)c;
				Rigidbody body = constant.GetComponent<Rigidbody>();
				if (constant.enabled && body != null)
				{
					body.AddForce(constant.force, ForceMode.Force);
				}
			}
			foreach (Component c in ActiveComponents(typeof(Rigidbody)))
			{
				((Rigidbody)c).Integrate(deltaTime);
			}
		}
	}
}
