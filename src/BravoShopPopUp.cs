/*
 * Shop panel root: Open activates it, and while it is enabled its close button asks the shop
 * instance to close.
 */
using UnityEngine;

public class BravoShopPopUp : MonoBehaviour {
	public UIEventListener closeButton;
	protected virtual void OnEnable()
	{
		closeButton.onClick += CloseAction;
	}
	protected virtual void OnDisable()
	{
		closeButton.onClick -= CloseAction;
	}
    public void Open()
    {
        gameObject.SetActive(true);
    }
	public void CloseAction(GameObject _target)
	{
        BravoShop.Instance.Close(null);
	}
}
