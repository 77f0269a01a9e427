/*
 * Starts hidden; while enabled, its button asks the shop instance to restore products.
 */
using UnityEngine;

public class BravoShopRestoreButton : MonoBehaviour {
	public UIEventListener restoreButton;
	void Awake()
	{
		gameObject.SetActive(false);
	}
    void OnEnable()
	{
		restoreButton.onClick += Restore;
	}

	void OnDisable()
	{
		restoreButton.onClick -= Restore;
	}
	void Restore(GameObject _target)
	{
		BravoShop.Instance.RestoreProducts();
	}
}
