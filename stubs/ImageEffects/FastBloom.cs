// Stand-in for the FastBloom camera effect (the image effect is not here): a component that draws nothing.
using UnityEngine;

public class FastBloom : MonoBehaviour
{
}
