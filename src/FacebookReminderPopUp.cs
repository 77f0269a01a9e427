/*
 * Reminds the player to log in with the social account and shows the login reward. The login
 * handler is removed before it is added, so it stays attached only once however often Open runs;
 * the cross handler is removed again in Close. Which reward badge shows depends on premium mode,
 * and the badges are set only while the player has not yet logged in.
 */
using UnityEngine;

public class FacebookReminderPopUp : DRWindow
{
	[SerializeField]
	private UIEventListener facebookLogin;
	public UILabel fbLabel;
	public UILabel cashLabel;

	public GameObject fbReward;
	public GameObject fbRewardPremium;

	[SerializeField]
	private UILabel titleLbl;
	[SerializeField]
	private UILabel descLbl;
	[SerializeField]
	private GameObject crossBtn;

	public override void Open()
	{
		UIEventListener.Get(crossBtn).onClick += Close;
		facebookLogin.onClick -= FacebookLoginHandler;
		facebookLogin.onClick += FacebookLoginHandler;

		// The reward is shown in thousands with group separators, for example 25000 / 1000 gives
		// "+25k".
		cashLabel.text = "+" + (GameInitializer.Instance.GetActiveData().facebookReward/1000).ToString("n0")+"k";
		fbLabel.text = "+" + GameInitializer.Instance.GetActiveData().facebookReward.ToString();

		if (!Blackboard.saveGame.hasLoggedInFb)
		{
			if (Blackboard.Instance.premiumMode)
			{
				fbReward.SetActive(false);
				fbRewardPremium.SetActive(true);
			}
			else
			{
				fbReward.SetActive(true);
				fbRewardPremium.SetActive(false);
			}
		}

		base.Open();
	}
	
	public override void Close(bool _withAnimation)
	{
		UIEventListener.Get(crossBtn).onClick -= Close;
		
		base.Close(_withAnimation);
	}

	private void FacebookLoginHandler(GameObject _target)
	{
		Blackboard.Instance.FbLogin("Reminder Facebook Login");
		Close(_target);
	}
}
