/*
 * Fills an end-of-game reward popup for one currency: Setup shows either the cash group or the
 * gold group, never both, and sets the localized title and currency-name labels.
 */
using UnityEngine;

public class EndGameRewardWindow : MonoBehaviour
{
    [SerializeField] private UILabel titleLbl;
    [SerializeField] private UILabel specificNameLbl;
    public UILabel totalMoneyLbl;
    public UILabel earnedMoneyLbl;
    [SerializeField] private GameObject cashGrp;
    [SerializeField] private GameObject goldGrp;
    
    public void Setup(bool _isCash, string _title)
    {
        cashGrp.SetActive(_isCash);
        goldGrp.SetActive(!_isCash);
        titleLbl.text = Localization.Get(_title);
        specificNameLbl.text = _isCash ? Localization.Get("_cash") : Localization.Get("_gold");
    }
}
