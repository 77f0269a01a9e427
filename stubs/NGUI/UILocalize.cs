// Stand-in for NGUI's UILocalize (the UI library is not here): holds the key of its label's text.
using UnityEngine;

public class UILocalize : MonoBehaviour
{
	public string key;
}
