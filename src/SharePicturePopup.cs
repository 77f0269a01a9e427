/*
 * Declares an empty DRWindow subclass with no members of its own.
 */
using UnityEngine;

public class SharePicturePopup : DRWindow
{
}
