// Stand-in for NGUI's UIRoot (the UI library is not here): marks the top of an interface; its size is
// NGUITools.GetRootSize's fixed virtual screen.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
}
