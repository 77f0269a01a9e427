/*
 * Offers a one-time video reward. A finished video adds cashReward money; a finished or failed
 * video advances the tutorial and closes the window. The cross does not close the window directly:
 * it opens the confirm popup and then closes this one. Desubscriptor runs on the cross and
 * Close(GameObject) paths. The video callbacks call Close(false), which skips Desubscriptor.
 */
using UnityEngine;

public class InfoPopupExt : DRWindow
{
	[SerializeField]
	private UILabel titleLbl;
	[SerializeField]
	private UILabel descLbl;
	[SerializeField]
	private GameObject crossBtn;
	[SerializeField]
	private GameObject videoButton;
	[SerializeField]
	private ConfirmPopupExt confirm;
	/// <summary>
	/// The amount added when the video completes; it can be changed in the inspector.
	/// </summary>
	[SerializeField]
	private int cashReward = 50000;

	private void VideoButtonPressed(GameObject target)
	{
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("VideoClicked:UniqueOfferSPCar");
        FyberManager.Instance.LoadVideoReward(VideoFinished, VideoFail);
		// The button hides and a loading text shows while the video loads; the callbacks decide
		// what happens next.
		videoButton.SetActive(false);
		descLbl.text = "Loading...";
	}

	private void VideoFinished()
	{
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("VideoCompleted:UniqueOfferSPCar");
        Blackboard.saveGame.ModifyMoney(cashReward);
		TutorialManager.Instance.NextStage();
		Close(false);
	}
	
    private void VideoFail()
	{
		TutorialManager.Instance.NextStage();
		Close(false);
	}

	/// <summary>
	/// Unlike InfoPopup.Setup, this Setup sets the text as given, without localization.
	/// </summary>
	public void Setup(string _title, string _desc, bool cross = true)
	{
		titleLbl.text = _title;
		descLbl.text = _desc;
		crossBtn.SetActive(cross);
	}
	
	public void SetupWithoutLocalization(string _title, string _desc)
	{
		titleLbl.text = _title;
		descLbl.text = _desc;
		crossBtn.SetActive(true);
	}
	
	public override void Open()
	{
		UIEventListener.Get(crossBtn).onClick += Confirmation;

		if (videoButton != null)
			UIEventListener.Get(videoButton).onClick += VideoButtonPressed;

		base.Open();
	}

	public override void Close(GameObject o)
	{
		Desubscriptor();
		base.Close(true);
	}

	void Confirmation (GameObject o)
	{
		Desubscriptor();
		confirm.SetupWithoutLocalization("CONFIRMATION", "This is a one-time offer and won't show up in the future. Discard?", false);
		confirm.Open();
		base.Close(true);
	}

	void Desubscriptor()
	{
		UIEventListener.Get(crossBtn).onClick -= Confirmation;
		if (videoButton != null)
			UIEventListener.Get(videoButton).onClick -= VideoButtonPressed;
	}
}
