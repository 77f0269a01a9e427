/*
 * Shows a localized label that follows a 3D object on screen. A template instance clones itself
 * under its own parent through Place. Each clone then moves every frame once it has a target.
 */
using UnityEngine;

public class WeakPartUI : MonoBehaviour
{
	public UILabel weakPart;
	public Camera camera2D;

	private Camera camera3D;
	private Transform target;

	private void Awake()
	{
		camera3D = Camera.main;
	}
	
	public void SetText(string _key)
	{
		weakPart.text = Localization.Get(_key);
	}

	/// <summary>
	/// Update is called directly so the clone is positioned before it is shown.
	/// </summary>
	public WeakPartUI Place(Transform _target, string _partKey)
	{
		WeakPartUI partUI = NGUITools.AddChild(transform.parent.gameObject, this.gameObject).GetComponent<WeakPartUI>();
		partUI.camera3D = Camera.main;
		partUI.camera2D = this.camera2D;
		partUI.target = _target;
		partUI.Update();
		partUI.SetText(_partKey);

		partUI.gameObject.SetActive(true);

		return partUI;
	}

	void Update()
	{
		if (target != null)
		{
			UpdatePosition();
		}
	}

	/// <summary>
	/// Maps the target from the 3D camera's viewport into the 2D UI camera's world space, then sets
	/// z to 0 to keep it on the UI plane.
	/// </summary>
	public void UpdatePosition()
	{
		Vector3 pos = camera3D.WorldToViewportPoint(target.position);
		pos = camera2D.ViewportToWorldPoint(pos);
		pos.z = 0;
		transform.position = pos;
	}
}
