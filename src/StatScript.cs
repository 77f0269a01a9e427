/*
 * Puts localized text for a key in the left label and raw text in the right, hides both, then
 * shows them together after the given delay using Invoke.
 */
using UnityEngine;

public class StatScript : MonoBehaviour {
	public UILabel leftLbl;
	public UILabel rightLbl;
	
	public void Setup( string _leftTxt, string _rightTxt, float _appearTime )
	{
		leftLbl.text = Localization.Get( _leftTxt );
		rightLbl.text = _rightTxt;
		
		leftLbl.gameObject.SetActive( false );
		rightLbl.gameObject.SetActive( false );
		
		Invoke("Appear", _appearTime );
	}
	
	void Appear()
	{
		leftLbl.gameObject.SetActive( true );
		rightLbl.gameObject.SetActive( true );
	}
}
