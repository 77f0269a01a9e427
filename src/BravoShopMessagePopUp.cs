/*
 * A popup that starts hidden, shows a localized message on Open, and on Close shows a closing
 * message and then hides after a delay.
 */
using UnityEngine;
using System.Collections;

public class BravoShopMessagePopUp : MonoBehaviour {
	public UILabel messageText;
	void Awake()
	{
		gameObject.SetActive(false);
	}
	void OnDestroy()
	{
		
	}
	public void Open(string _message)
	{
		gameObject.SetActive(true);
		messageText.text = Localization.Get(_message);
	}

	public void Close(string _message, float _delay)
	{
		messageText.text = Localization.Get(_message);
	    // Coroutines need an active object, so a hidden popup only has its text updated.
	    if (this.gameObject.activeInHierarchy) StartCoroutine(DelayedClose(_delay));
	}

    IEnumerator DelayedClose(float _delay)
    {
        yield return new WaitForSeconds(_delay);
		gameObject.SetActive(false);
    }
}
