/*
 * Scrolls a UITexture endlessly by shifting its UV rectangle by offset every frame, starting from
 * the rect cached in Awake.
 */
using UnityEngine;

public class EndlessUVTween : MonoBehaviour
{
	#region GET SET
	#endregion

	#region PUBLIC MEMBERS
	public Vector2 offset;
	#endregion

	#region PROTECTED MEMBERS
	#endregion

	#region PRIVATE MEMBERS
	private Rect textureRect;
	private UITexture texture;
	#endregion

	#region UNITY METHODS
	private void Awake()
	{
		texture = GetComponent<UITexture>();
		textureRect = texture.uvRect;
	}

	/// <summary>
	/// Offset is applied once per rendered frame in UV units, so an x of 0.01 moves the texture a
	/// hundredth of its width each frame.
	/// </summary>
	private void Update()
	{
		// Horizontal and Vertical
		textureRect.x += offset.x;
		textureRect.y += offset.y;

		// Rect is a struct, so the cached copy must be written back for the change to reach the
		// texture.
		texture.uvRect = textureRect;
	}
	#endregion

	#region PUBLIC METHODS
	#endregion

	#region PROTECTED METHODS
	#endregion

	#region PRIVATE METHODS
	#endregion

	#region EVENT HANDLERS
	#endregion

}
