/*
 * Shows the player's owned unit cards, taken from a pool, together with the gacha buy buttons.
 * Each enable or cards change returns all cards to the pool, re-adds one card per owned unit and
 * refreshes the price labels, while a resource change refreshes only the labels. The buy handlers
 * post gacha requests, and OnCardAdded updates an existing card or adds a new one.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Linq;
using UnityEngine.Networking;
using System.Collections.Generic;

public class PopupCards : UIPopup {

    public GameObject contents;
    public Text buy1priceLabel;
    public Button buy1;
    public Text buy10priceLabel;
    public Button buy10;
    public Text buyPremium1priceLabel;
    public Button buyPremium1;

	void OnEnable()
	{
		base.OnEnable();
		Refresh();
	}
	void Clear()
	{
		foreach(UnitCard card in contents.GetComponentsInChildren<UnitCard>())
		{
            Pool.Release(card.gameObject);
        }
    }
	void Refresh()
	{
        // Cards go back to the pool before the user data check, so the list is emptied even when
        // there is no user data.
        Clear();

        Vector2 cardSize = PrefabHolder.instance.GetPrefab("UnitCard").GetComponent<RectTransform>().sizeDelta;

        if (Global.userData == null)
        {
            return;
        }

        // Only non-NPC units with a positive owned count pass the filter, and they are then sorted
        // by rarity and then by tier.
        IEnumerable<Description> list = Global.desc.stat.Where(d => !d.isNPC && UnitCard.UnitCardInfo(d.id).count > 0).OrderBy(d => UnitCard.UnitCardInfo(d.id).count == 0).ThenBy(d => d.rarity).ThenBy(d => d.tier);
        foreach (Description desc in list)
		{
			AddUnitCard(desc.id);
		}
        RefreshBuyButtons();
    }
	void AddUnitCard(int unitId)
	{
        GameObject go = SpawnManager.instance.GetPool("UnitCard").GetFromPool(Vector3.zero);
        go.transform.SetParent(contents.transform, false);
        UnitCard card = go.GetComponent<UnitCard>();
        card.Setup(unitId, true);
    }
    void OnCardsChanged()
    {
        Refresh();
    }
    void OnResourceChanged()
    {       
        RefreshBuyButtons();
    }
    void RefreshBuyButtons()
    {
        UICommon.SetupBuyButtonLabel(buy1, buy1priceLabel,
            Global.userData.constants.GACHA_GOLD, Global.userData.resource.gold_balance);
        UICommon.SetupBuyButtonLabel(buy10, buy10priceLabel,
            Global.userData.constants.GACHA_GOLD * 10, Global.userData.resource.gold_balance);
        UICommon.SetupBuyButtonLabel(buyPremium1, buyPremium1priceLabel,
            Global.userData.constants.GACHA_GEM, Global.userData.resource.gem_balance);
    }

    public void OnFree()
    {
        // Only the free pull resets notifications when its request completes.
        T1NetworkManager.PostCommand("/user/gacha.php", new ReqGacha("FREE", "unit", 1), () => { 
            Notification.ResetNotification();
            
        });
    }
    public void OnBuy1()
    {
        T1NetworkManager.PostCommand("/user/gacha.php", new ReqGacha("GOLD", "unit", 1));
    }
    public void OnBuyPremium1()
    {
        T1NetworkManager.PostCommand("/user/gacha.php", new ReqGacha("GEM", "unit", 1));
    }
    public void OnBuy10()
    {
        T1NetworkManager.PostCommand("/user/gacha.php", new ReqGacha("GOLD", "unit", 10));
    }
    public void OnBuyPremium10()
    {
        T1NetworkManager.PostCommand("/user/gacha.php", new ReqGacha("GEM", "unit", 10));
    }
        
    void OnCardAdded(int unitId)
    {
        // Matching on unitId among the current children makes a repeated draw set up the existing
        // card again instead of adding a duplicate.
        IEnumerable<UnitCard> query = from e in contents.GetComponentsInChildren<UnitCard>() where e.unitId == unitId select e;
        if (query.Count() > 0)
            query.First().Setup(unitId, true);           // setup from existing card
        else
            AddUnitCard(unitId);                // new card
    }
}
