/*
 * Asks the player to confirm leaving the game. The exit button quits the application, and the
 * return and cross buttons close the window. All three handlers are attached on enable and removed
 * on disable, so no handler is added twice. Open fills the title and description from localized
 * text.
 */
using UnityEngine;

public class ExitGamePopUp : DRWindow
{
	public UILabel title;
	public UILabel description;
	
	public GameObject exitBtn;
	public GameObject returnBtn;	
	public GameObject cross;

	public string titleKey = "EXIT_GAME";
	public string descriptionKey = "EXIT_GAME_DESCRIPTION";
		
	protected override void OnEnable()
	{
		base.OnEnable();
		UIEventListener.Get(exitBtn).onClick += Exit;
		UIEventListener.Get(returnBtn).onClick += Return;
		UIEventListener.Get(cross).onClick += Close;
	}
	
	protected override void OnDisable()
	{
		base.OnDisable();

		UIEventListener.Get(exitBtn).onClick -= Exit;
		UIEventListener.Get(returnBtn).onClick -= Return;
		UIEventListener.Get(cross).onClick -= Close;
	}

	public override void Open(){
		base.Open();
		title.text = Localization.Get("EXIT_GAME");
		description.text = Localization.Get("EXIT_GAME_DESCRIPTION");
	}
	
	void Exit(GameObject _target)
	{		
		Application.Quit();
	}
	
	void Return(GameObject _target)
	{
		Close();
	}
}
