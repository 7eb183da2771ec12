/*
 * Shows one equipment item with buttons chosen by a DETAIL_TYPE mode: equip, upgrade, or upgrade
 * while mounted on a unit. Setup counts the player's unmounted copies of the item, which gate the
 * upgrade buttons, and prices upgrades by star count. The button handlers post equip, upgrade or
 * sell requests, and an inventory change closes the popup.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class PopupEquipDetail : UIPopup
{
	public enum DETAIL_TYPE
	{
		NONE,
		EQUIP,
		UPGRADE,
		UPGRADE_EQUIP,
	}

	public EquipCard equipCard;
	public Button EquipButton;
	public Button upgradeButton;
	public Text upgradePrice;
	public Button upgradeEquipButton;
	public Text upgradeEquipPrice;
	public Button sellButton;

	int eid;
	int seq;
	int unitId;

	public System.Action onEquip;
	public System.Action onUpgradeComplete;

	public void Setup(int eid, int seq, int unitId, DETAIL_TYPE type)
	{
		this.eid = eid;
		this.seq = seq;
		this.unitId = unitId;
		// Only unmounted copies of this eid count toward an upgrade.
		int count = Global.userData.inventory.Where(e => (e.eid == eid && !e.mounted_in.HasValue)).Count();
		equipCard.Setup(eid, seq, count);

		EquipButton.gameObject.SetActive(type == DETAIL_TYPE.EQUIP);
		upgradeButton.gameObject.SetActive(type == DETAIL_TYPE.UPGRADE);
		upgradeEquipButton.gameObject.SetActive(type == DETAIL_TYPE.UPGRADE_EQUIP);
		// Sell is hidden without a seq or in equip mode; otherwise its active state is left as it
		// was.
		if (seq == 0 || type == DETAIL_TYPE.EQUIP)
		{
			sellButton.gameObject.SetActive(false);
		}

		switch(type)
		{
		case DETAIL_TYPE.NONE:
			break;
		case DETAIL_TYPE.EQUIP:
			break;
		case DETAIL_TYPE.UPGRADE:
		case DETAIL_TYPE.UPGRADE_EQUIP:
			int star = Global.desc.getEquipment(eid).stars;
			// At 3 stars or more both upgrade buttons are hidden and no price is set.
			if (star >= 3)
			{
				upgradeButton.gameObject.SetActive(false);
				upgradeEquipButton.gameObject.SetActive(false);
				break;
			}

			if (count >= GameConst.EQUIPMENT_UPGRADE_COUNT)
			{
				equipCard.upgradableObject.SetActive(true);
			}

			// Upgrading needs at least EQUIPMENT_UPGRADE_COUNT unmounted copies, and the price
			// doubles per star via GetUpgradeGold.
			UICommon.SetButtonInteractableWithCanvasGroup(upgradeButton, count >= GameConst.EQUIPMENT_UPGRADE_COUNT);
			UICommon.SetButtonInteractableWithCanvasGroup(upgradeEquipButton, count >= GameConst.EQUIPMENT_UPGRADE_COUNT);

			int gold = PopupDetail.GetUpgradeGold(star);
			UICommon.SetupBuyButtonLabel(upgradeButton, upgradePrice, gold, Global.userData.resource.gold_balance);
			UICommon.SetupBuyButtonLabel(upgradeEquipButton, upgradeEquipPrice, gold, Global.userData.resource.gold_balance);

			break;

		}
	}

	/// <summary>
	/// Display-only mode: no action buttons, and seq 0 keeps sell hidden.
	/// </summary>
	public void Setup(int eid)
	{
		Setup(eid, 0, 0, DETAIL_TYPE.NONE);
	}

	public void SetupEquipStyle(int eid, int seq, int unitId)
	{
		Setup(eid, seq, unitId, DETAIL_TYPE.EQUIP);
	}

	public void SetupUpgradeStyle(int eid, int seq)
	{
		Setup(eid, seq, 0, DETAIL_TYPE.UPGRADE);
	}

	public void SetupUpgradeEquipStyle(int eid, int unitId)
	{
		Setup(eid, 0, unitId, DETAIL_TYPE.UPGRADE_EQUIP);
	}

	public void OnEquip()
	{
		T1NetworkManager.PostCommand("/user/equip.php", new
		{
			card = unitId,
			seq = seq
		}
			, null);
	}

	public void OnUpgrade()
	{
		T1NetworkManager.PostCommand("/user/upgrade.php", new
		{
			seq = eid
		}
			, () =>
			{
				ShowUpgradedEquip();
			});
	}

	void ShowUpgradedEquip()
	{
		Equipment eDesc = Global.desc.getEquipment(eid);
		// Looks up the item one star higher with the same size and type; if none exists, nothing
		// is shown.
		var itEquip = Global.desc.equip.Where(e => e.size == eDesc.size && e.type == eDesc.type && e.stars == eDesc.stars + 1);
		if (itEquip.Count() > 0)
		{
			int equipId = itEquip.First().id;
			T1NetworkManager.ShowEquipPopup(equipId);
		}
	}

	public void OnUpgradeEquip()
	{
		T1NetworkManager.PostCommand("/user/upgrade.php", new
		{
			eid = eid,
			card = unitId
		}
			, () =>
			{
				ShowUpgradedEquip();
			});
	}

	public void OnSell()
	{
		T1NetworkManager.PostCommand("/user/sell.php", new
		{
			seq, 
		}
			, null);
	}

	public void OnInventoryChanged()
	{
		Show(false);
	}
}
