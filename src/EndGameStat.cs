/*
 * Exposes one public label, rightLbl, for other code to fill; the component itself defines no
 * behaviour.
 */
using UnityEngine;

public class EndGameStat : MonoBehaviour
{

   #region GET SET
   #endregion

   #region PUBLIC MEMBERS
   public UILabel rightLbl;
   #endregion

   #region PROTECTED MEMBERS
   #endregion

   #region PRIVATE MEMBERS
   #endregion

   #region UNITY METHODS
   #endregion

    #region PUBLIC METHODS
    #endregion

   #region PROTECTED METHODS
   #endregion

   #region PRIVATE METHODS
   #endregion

   #region EVENT HANDLERS
   #endregion

}
