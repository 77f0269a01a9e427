// Stand-in for Amplify Motion's camera effect (the package is not here): holds its settings and blurs
// nothing.
using UnityEngine;

public class AmplifyMotionEffect : MonoBehaviour
{
	public AmplifyMotion.Quality QualityLevel;
	public int QualitySteps;
	public float MotionScale;
	public float MinVelocity;
	public float MaxVelocity;
	public int workerThreads;
	public bool AutoRegisterObjs;
}
