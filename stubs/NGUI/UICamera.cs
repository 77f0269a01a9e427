// Stand-in for NGUI's UICamera (the UI library is not here): no touch reaches the interface here.
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public static bool isOverUI
	{
		get { return false; }
	}
}
