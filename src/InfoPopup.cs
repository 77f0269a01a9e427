/*
 * Shows a generic message. Setup passes the title and description through Localization, while
 * SetupWithoutLocalization uses them as given, and either can hide the cross. Open hooks the cross
 * to Close, and the GameObject overload of Close unhooks it before closing.
 */
using UnityEngine;

public class InfoPopup : DRWindow
{
	[SerializeField]
	private UILabel titleLbl;
	[SerializeField]
	private UILabel descLbl;
	[SerializeField]
	private GameObject crossBtn;
	
	public void Setup(string _title, string _desc, bool cross = true)
	{
		titleLbl.text = Localization.Get(_title);
		descLbl.text = Localization.Get(_desc);

		crossBtn.SetActive(cross);
	}

	public void SetupWithoutLocalization(string _title, string _desc, bool cross = true)
	{
		titleLbl.text = _title;
		descLbl.text = _desc;
		
		crossBtn.SetActive(cross);
	}
	
	public override void Open()
	{
		UIEventListener.Get(crossBtn).onClick += Close;
		
		base.Open();
	}
	
	public override void Close(GameObject o)
	{
		UIEventListener.Get(crossBtn).onClick -= Close;
		
		base.Close(true);
	}
}
