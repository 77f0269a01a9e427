// Stand-in for UnityEngine.Rigidbody, ForceMode and ConstantForce (the engine is not here): each physics
// step integrates the forces added since the last step and gravity into the velocity, applies drag, and
// moves and turns the object's transform; there are no contacts. The turning inertia is taken as the
// mass (the same about every axis).
using System;

namespace UnityEngine
{
	public enum ForceMode
	{
		Force,
		Acceleration,
		Impulse,
		VelocityChange
	}

	public partial class Rigidbody : Component
	{
		private static readonly Vector3 gravity = new Vector3(0f, -9.81f, 0f);
		private const float maxAngularVelocity = 7f;

		public float mass = 1f;
		public float drag;
		public float angularDrag = 0.05f;
		public bool useGravity = true;
		public Vector3 centerOfMass = Vector3.zero;
		public Quaternion inertiaTensorRotation = Quaternion.identity;

		private Vector3 linearVelocity;
		private Vector3 spin;
		private Vector3 acceleration;
		private Vector3 angularAcceleration;
		private bool kinematic;
		private bool sleeping;

		public Vector3 velocity
		{
			get { return linearVelocity; }
			set
			{
				linearVelocity = value;
				sleeping = false;
			}
		}

		// In radians per second, world space.
		public Vector3 angularVelocity
		{
			get { return spin; }
			set
			{
				spin = value;
				sleeping = false;
			}
		}

		// Becoming kinematic stops the body where it is.
		public bool isKinematic
		{
			get { return kinematic; }
			set
			{
				if (value && !kinematic)
				{
					linearVelocity = Vector3.zero;
					spin = Vector3.zero;
					acceleration = Vector3.zero;
					angularAcceleration = Vector3.zero;
				}
				kinematic = value;
			}
		}

		public Quaternion rotation
		{
			get { return transform.rotation; }
			set { transform.rotation = value; }
		}

		private Vector3 worldCenterOfMass
		{
			get { return transform.TransformPoint(centerOfMass); }
		}

		// Turns the body at once.
		public void MoveRotation(Quaternion rot)
		{
			transform.rotation = rot;
		}

		// Still until a force or a velocity is given to it.
		public void Sleep()
		{
			linearVelocity = Vector3.zero;
			spin = Vector3.zero;
			sleeping = true;
		}

		// Force and Acceleration act over the next step, Impulse and VelocityChange at once; Force and
		// Impulse are divided by the mass.
		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			Apply(force, mode, ref linearVelocity, ref acceleration);
		}

		public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
		{
			Apply(torque, mode, ref spin, ref angularAcceleration);
		}

		public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
		{
			AddTorque(transform.TransformDirection(torque), mode);
		}

		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
		{
			AddForce(force, mode);
			AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
		}

		// Pushes away from the explosion, lowered by upwardsModifier, with a force falling linearly
		// to zero at the radius (a radius of 0 gives the full force at any distance).
		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
		{
			Vector3 center = worldCenterOfMass;
			float distance = (center - explosionPosition).magnitude;
			if (explosionRadius > 0f && distance > explosionRadius)
			{
				return;
			}
			float falloff = explosionRadius > 0f ? 1f - distance / explosionRadius : 1f;
			Vector3 direction = (center - (explosionPosition - Vector3.up * upwardsModifier)).normalized;
			AddForce(direction * explosionForce * falloff, mode);
		}

		public Vector3 GetPointVelocity(Vector3 worldPoint)
		{
			return linearVelocity + Vector3.Cross(spin, worldPoint - worldCenterOfMass);
		}

		private void Apply(Vector3 amount, ForceMode mode, ref Vector3 rate, ref Vector3 pending)
		{
			if (kinematic)
			{
				return;
			}
			sleeping = false;
			float inverseMass = mass > 0f ? 1f / mass : 0f;
			switch (mode)
			{
				case ForceMode.Force:
					pending += amount * inverseMass;
					break;
				case ForceMode.Acceleration:
					pending += amount;
					break;
				case ForceMode.Impulse:
					rate += amount * inverseMass;
					break;
				default:
					rate += amount;
					break;
			}
		}

		// One physics step: a kinematic or sleeping body stays where it is.
		internal void Integrate(float dt)
		{
			Vector3 push = acceleration, turn = angularAcceleration;
			acceleration = Vector3.zero;
			angularAcceleration = Vector3.zero;
			if (kinematic || sleeping)
			{
				return;
			}
			linearVelocity += (push + (useGravity ? gravity : Vector3.zero)) * dt;
			spin += turn * dt;
			linearVelocity *= Mathf.Clamp01(1f - drag * dt);
			spin *= Mathf.Clamp01(1f - angularDrag * dt);
			spin = Vector3.ClampMagnitude(spin, maxAngularVelocity);
			Transform t = transform;
			float angle = spin.magnitude * dt;
			if (angle > 0f)
			{
				Vector3 center = worldCenterOfMass;
				Quaternion q = Quaternion.AngleAxis(angle * Mathf.Rad2Deg, spin.normalized);
				t.position = center + q * (t.position - center);
				Quaternion r = q * t.rotation;
				float n = (float)Math.Sqrt(r.x * r.x + r.y * r.y + r.z * r.z + r.w * r.w);
				t.rotation = new Quaternion(r.x / n, r.y / n, r.z / n, r.w / n);
			}
			t.position += linearVelocity * dt;
		}
	}

	// Adds its force to the rigidbody beside it every physics step.
	[RequireComponent(typeof(Rigidbody))]
	public class ConstantForce : Behaviour
	{
		public Vector3 force;
	}
}
