/*
 * Connects the TextAdapter base to the TextMesh on the same object, passing text, scale and anchor
 * reads and writes straight through to it. RequireComponent keeps a TextMesh present, and
 * GetTextComponent looks it up once and then caches it.
 */
using UnityEngine;
using GalsaTra;

namespace GalsaTra
{
	[ RequireComponent( typeof( TextMesh ) ) ]
	public class Unity3DTextAdapter: TextAdapter
	{
		private TextMesh myText;
		
		private TextMesh GetTextComponent()
		{
			if( myText == null )
			{
				myText = GetComponent<TextMesh>();
			}
			
			return myText;
		}
		
		public override void SetText( string _newText)
		{
			GetTextComponent().text = _newText;
		}
		
		public override string GetText()
		{
			return GetTextComponent().text;
		}
		
		public override Vector2 GetTextScale()
		{
			return new Vector2( GetTextComponent().characterSize, GetTextComponent().characterSize );
		}
		
		/// <summary>
		/// characterSize is a single number, so only x is stored; a scale of (2, 3) reads back from
		/// GetTextScale as (2, 2).
		/// </summary>
		public override void SetTextScale( Vector2 _textScale )
		{
			GetTextComponent().characterSize = _textScale.x;
		}		
		
		protected override TextAnchor GetTextAnchor()
		{
			return GetTextComponent().anchor;
		}
		
		protected override void SyncBoundings( Vector2 _boundings)
		{
		}
	}
}
