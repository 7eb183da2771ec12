/*
 * Popup with no behavior of its own; Start is empty.
 */
using UnityEngine;

public class PopupResponseEquip : UIPopup {		
	void Start()
	{
		
	}
}
