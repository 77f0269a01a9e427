// Stand-in for NGUI's UICenterOnChild (the UI library is not here): centres a child in its scroll view at once.
using UnityEngine;

public class UICenterOnChild : MonoBehaviour
{
	// Moves the scroll view above so the target sits where the view's origin started.
	public void CenterOn(Transform target)
	{
		UIScrollView view = null;
		for (Transform t = transform; t != null && view == null; t = t.parent)
		{
			view = t.GetComponent<UIScrollView>();
		}
		if (view == null || target == null)
		{
			return;
		}
		Transform viewTransform = view.transform;
		Vector3 offset = viewTransform.InverseTransformPoint(target.position);
		Vector3 scale = viewTransform.localScale;
		Vector3 home = view.Home;
		viewTransform.localPosition = new Vector3(home.x - offset.x * scale.x, home.y - offset.y * scale.y, viewTransform.localPosition.z);
	}
}
