// Stand-in for NGUI's UILocalize (the UI library is not here): sets its label's text to its key's text
// when it starts, when it is enabled again and on the OnLocalize message. With no key, the label's text is
// the key.
using UnityEngine;

public class UILocalize : MonoBehaviour
{
	public string key;

	private bool started;

	private void Start()
	{
		started = true;
		OnLocalize();
	}

	private void OnEnable()
	{
		if (started)
		{
			OnLocalize();
		}
	}

	private void OnLocalize()
	{
		UILabel label = GetComponent<UILabel>();
		if (label == null)
		{
			return;
		}
		if (string.IsNullOrEmpty(key))
		{
			key = label.text;
		}
		if (!string.IsNullOrEmpty(key))
		{
			label.text = Localization.Get(key);
		}
	}
}
