// Stand-in for NGUI's UIRect (the UI library is not here): the anchored base of widgets and panels; it draws nothing.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	[System.Serializable]
	public class AnchorPoint
	{
		public int absolute;
		public float relative;
	}

	public AnchorPoint leftAnchor = new AnchorPoint();
	public AnchorPoint rightAnchor = new AnchorPoint();
	public AnchorPoint bottomAnchor = new AnchorPoint();
	public AnchorPoint topAnchor = new AnchorPoint();

	public abstract float alpha { get; set; }

	public Transform cachedTransform
	{
		get { return transform; }
	}

	// Anchors the edges to the target's edges with the given offsets; the target itself is not kept.
	public void SetAnchor(GameObject target, int left, int bottom, int right, int top)
	{
		Set(leftAnchor, 0f, left);
		Set(bottomAnchor, 0f, bottom);
		Set(rightAnchor, 1f, right);
		Set(topAnchor, 1f, top);
	}

	private static void Set(AnchorPoint anchor, float relative, int absolute)
	{
		anchor.relative = relative;
		anchor.absolute = absolute;
	}
}
