// Stand-in for RootMotion's FinalIK components (the package is not here): the solvers hold the targets
// and weights set on them and move no bone.
using System;
using UnityEngine;

namespace RootMotion.FinalIK
{
	public abstract class IK : MonoBehaviour
	{
		public abstract IKSolver GetIKSolver();

		// Stops the component updating its solver by itself; the caller then calls solver.Update().
		public void Disable()
		{
			enabled = false;
		}
	}

	[Serializable]
	public class IKSolver
	{
		public Vector3 IKPosition;
		public float IKPositionWeight = 1f;

		public void SetIKPosition(Vector3 position)
		{
			IKPosition = position;
		}

		public void SetIKPositionWeight(float weight)
		{
			IKPositionWeight = Mathf.Clamp01(weight);
		}

		public void Update()
		{
		}
	}

	[Serializable]
	public class IKSolverLimb : IKSolver
	{
		public Quaternion IKRotation = Quaternion.identity;
	}

	public class AimIK : IK
	{
		public IKSolver solver = new IKSolver();

		public override IKSolver GetIKSolver()
		{
			return solver;
		}
	}

	public class LimbIK : IK
	{
		public IKSolverLimb solver = new IKSolverLimb();

		public override IKSolver GetIKSolver()
		{
			return solver;
		}
	}

	public class LookAtIK : IK
	{
		public IKSolver solver = new IKSolver();

		public override IKSolver GetIKSolver()
		{
			return solver;
		}
	}
}
