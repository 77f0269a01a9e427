/*
 * Abstract MonoBehaviour base whose subclasses must get and set their text and text scale; anchor
 * and bounds syncing stay protected.
 */
using UnityEngine;

namespace GalsaTra
{
	public abstract class TextAdapter : MonoBehaviour
	{
		public abstract void SetText( string _newText );

		public abstract string GetText();

		public abstract Vector2 GetTextScale();

		public abstract void SetTextScale( Vector2 _textScale );

		protected abstract TextAnchor GetTextAnchor();

		protected abstract void SyncBoundings( Vector2 _boundings );
	}
}
