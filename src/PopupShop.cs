/*
 * Asks for confirmation with the gem-use message, then posts the gold amount to the buy-gold
 * endpoint.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;


public class PopupShop : UIPopup {
	public void OnGold(int gold)
	{
		string msg = Global.desc.getStrings("ui.use_gem").text;
		UICommon.ShowMessage(msg, () =>
		{
			T1NetworkManager.PostCommand("/user/buy_gold.php", new { GOLD = gold }, null);
		}, true);	
	}
}
