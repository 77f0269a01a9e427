// Stand-in for NGUI's UIScrollView (the UI library is not here): nothing scrolls by touch here; it keeps
// the place where its content started.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
	private Vector3 home;
	private bool homeKept;

	internal Vector3 Home
	{
		get
		{
			KeepHome();
			return home;
		}
	}

	private void Awake()
	{
		KeepHome();
	}

	private void KeepHome()
	{
		if (!homeKept)
		{
			homeKept = true;
			home = transform.localPosition;
		}
	}

	public void ResetPosition()
	{
		transform.localPosition = Home;
	}
}
