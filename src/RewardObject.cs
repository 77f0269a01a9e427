using UnityEngine;

/// <summary>
/// Reward shown in the game
/// </summary>
public class RewardObject : MonoBehaviour {
	[SerializeField] private UILabel rewardName;
	[SerializeField] private UILabel rewardAmountName;
	[SerializeField] private UILabel rewardAmount;
	[SerializeField] private UITexture rewardTex;
	[SerializeField] private GameObject rewardAmountGrp;
	public Color cashGradientColor;
	public Color goldGradientColor;

	/// <summary>
	/// Sets up the basic data of the reward
	/// </summary>
	/// <param name="_rewardSp">Reward sp.</param>
	/// <param name="_rewardName">Reward name.</param>
	/// <param name="_isCash">If set to <c>true</c> is cash otherwise gold.</param>
	/// <param name="_amount">If set as is an amount will show the amount too (vs just the description)</param>
	public void Setup (string _rewardSp, string _rewardName, bool _isCash, int _amount = -1){
		// An amount of zero or below, including the default -1, shows only the name and hides the
		// amount group.
		bool _onlyName = _amount <= 0;
		rewardAmountGrp.SetActive(!_onlyName);
		rewardName.gameObject.SetActive (_onlyName);

		// The icon is loaded by appending _rewardSp to a fixed resources path; if no asset
		// matches, the texture is null.
		rewardTex.mainTexture = Resources.Load("Daily Rewards Icons/icon_reward" + _rewardSp) as Texture;

		if (_onlyName) {
			rewardName.text = _rewardName;
		} else {
			//setup reward info
			rewardAmountName.text = _rewardName;
			// "n0" adds group separators with no decimals, so 12500 shows as 12,500 in an en-US
			// culture.
			rewardAmount.text = _amount.ToString ("n0");

			rewardAmount.gradientBottom = _isCash ? cashGradientColor : goldGradientColor;
		}
	}
}
