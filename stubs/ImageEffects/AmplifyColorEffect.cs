// Stand-in for Amplify Color's camera effect (the package is not here): a component that draws nothing.
using UnityEngine;

public class AmplifyColorEffect : MonoBehaviour
{
}
