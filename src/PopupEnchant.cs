/*
 * Shows the next enchant level's damage bonus and gem price for one unit and posts the enchant
 * request. On success a PromotePopup showing the unit card opens, and a cards change closes this
 * popup.
 */
using UnityEngine;
using UnityEngine.UI;
using Stores;

public class PopupEnchant : UIPopup
{
	public Text descriptionText;
	public Button enchantButton;
	public Text enchantPrice;
	int unitId;

	public void Setup(int unitId)
	{
		this.unitId = unitId;
		UnitCard unitCard = GetComponentInChildren<UnitCard>(true);
		unitCard.Setup(unitId, true);
		RESPONSE_CARDS cardInfo = UnitCard.UnitCardInfo(unitId);
		string formatString = Global.desc.getStrings("ui.enchant_desc").text;
		// Bonus and price are for enchant + 1, e.g. enchant 2 shows 3 * ENCHANT_DAMAGE_BONUS and
		// reads ENCHANT_REQUIRED_GEM[3].
		descriptionText.text = string.Format(formatString, (GameConst.ENCHANT_DAMAGE_BONUS * (cardInfo.enchant+1)));
		int gem = GameConst.ENCHANT_REQUIRED_GEM[cardInfo.enchant + 1];
		UICommon.SetupBuyButtonLabel(enchantButton, enchantPrice, gem, Global.userData.resource.gem_balance);
	}

	public void OnEnchant()
	{
		// Read again at click time so the posted level matches the current card.
		RESPONSE_CARDS cardInfo = UnitCard.UnitCardInfo(unitId);

		T1NetworkManager.PostCommand("/user/enchant.php", new
		{
			card = unitId,
			level = (cardInfo.enchant+1)
		},
			() =>
			{
				GameObject prefab = PrefabHolder.instance.GetPrefab("PromotePopup");
				GameObject go = Instantiate(prefab, GameObject.Find("UI").transform, false);
				UnitCard card = go.GetComponentInChildren<UnitCard>();
				card.Setup(unitId, true);
			}
			);
	}

	public void OnCardsChanged()
	{
		Show(false);
	}

}
