/*
 * Adds nothing to UIPopup and exists as a separate component type.
 */
using UnityEngine;
using UnityEngine.UI;

public class MessageBox : UIPopup
{
}
