/*
 * Shows the player's unmounted equipment as cards, one per equipment id with its count, and sets
 * up the gold and gem gacha buttons. Refresh rebuilds the grid and the button labels from
 * Global.userData. The handlers OnInventoryChanged, OnResourceChanged and OnInventoryAdded update
 * the whole grid, only the buttons, or a single card. Each purchase handler first checks free
 * inventory space against GameConst.MAX_INVENTORY, then posts a gacha command to the server.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class PopupInventory : UIPopup {
    public GameObject contents;

    public Text buy1priceLabel;
    public Button buy1;

    public Text buy10priceLabel;
    public Button buy10;

    public Text buyPremium1priceLabel;
    public Button buyPremium1;

    private GameObject prefabEquipCard;

    void Awake() {
        // The card prefab is fetched once here, and AddEquipCard relies on it, so Awake must run
        // before any card is added.
        prefabEquipCard = PrefabHolder.instance.GetPrefab("EquipCard");
    }

    void Start() {
        Refresh();
    }

    void OnEnable() {
        base.OnEnable();
        Refresh();
    }

    private void Clear() {
        foreach (Transform child in contents.transform)
            Destroy(child.gameObject);
    }

    void Refresh() {
        Clear();

        // With no user data the grid stays empty and the buy buttons are skipped, since
        // RefreshBuyButtons reads Global.userData without a check.
        if (Global.userData == null)
            return;

        // Keeps only items not mounted anywhere, sorts them by equipment size and then by eid, and
        // groups them by eid.
        var grouped =
            from e in Global.userData.inventory
            where e.mounted_in == null
            orderby Global.desc.getEquipment(e.eid).size, e.eid
            group e by e.eid into g
            select g;

        // Turns the groups into counts per eid. For example, unmounted eids 7, 7 and 3 plus a
        // mounted 7 give {7: 2, 3: 1}.
        var countByEid = grouped.ToDictionary(g => g.Key, g => g.Count());

        foreach (var pair in countByEid) {
            AddEquipCard(pair.Key, pair.Value);
        }

        RefreshBuyButtons();
    }

    private void AddEquipCard(int eid, int count) {
        var cardObject = Instantiate(prefabEquipCard);

        var card = cardObject.GetComponent<EquipCard>();
        card.Setup(eid, 0, count);
        // Passing false makes the card keep its prefab-local layout instead of its world position
        // when it joins the contents container.
        cardObject.transform.SetParent(contents.transform, false);
    }

    void OnInventoryChanged() {
        Refresh();
    }

    void OnResourceChanged() {
        RefreshBuyButtons();
    }

    void OnInventoryAdded(int eid) {
        // Bumps the count on an existing card for this eid, or adds a new card with count 1,
        // without rebuilding the grid. A new card goes at the end, outside the size order, until
        // the next Refresh.
        var cards = contents.GetComponentsInChildren<EquipCard>().Where(e => e.eid == eid);

        if (cards.Count() > 0) {
            cards.First().Increase();
        }
        else {
            AddEquipCard(eid, 1);
        }
    }

    private void RefreshBuyButtons() {
        UICommon.SetupBuyButtonLabel(buy1, buy1priceLabel,
            Global.userData.constants.GACHA_GOLD,
            Global.userData.resource.gold_balance);
        // The ten-draw price is ten times the single gold price. A GACHA_GOLD of 100 shows 1000
        // against the gold balance.
        UICommon.SetupBuyButtonLabel(buy10, buy10priceLabel,
            Global.userData.constants.GACHA_GOLD * 10,
            Global.userData.resource.gold_balance);

        UICommon.SetupBuyButtonLabel(buyPremium1, buyPremium1priceLabel,
            Global.userData.constants.GACHA_GEM,
            Global.userData.resource.gem_balance);
    }

    private bool CheckSpaceAndWarn(int need) {
        // close popup
        var popup = popupList.Last();
        if (popup.GetComponent<PopupResponseEquip>() != null ||
            popup.GetComponent<MessageBox>() != null) {
            popup.OnClose();
        }

        // Mounted items do not count toward the limit. With MAX_INVENTORY 100 and 95 unmounted
        // items, a ten-draw gives 105 and is blocked, while a single draw gives 96 and goes ahead.
        if (GetUnmountedCount() + need > GameConst.MAX_INVENTORY) {
            // warn
            var message = Global.desc.getStrings("ui.not_enough_space").text;

            UICommon.ShowMessage(message, null, false);

            // Returning true tells the caller to abort the purchase.
            return true;
        }

        return false;
    }

    public void OnFree() {
        if (CheckSpaceAndWarn(1))
            return;
        T1NetworkManager.PostCommand("/user/gacha.php", new { type = "FREE", count = 1 },
            // on success
            () => {
                // Only the free draw has a success callback, which resets the notification state.
                Notification.ResetNotification();
            });
    }

    public void OnBuy1() {
        if (CheckSpaceAndWarn(1))
            return;
        T1NetworkManager.PostCommand("/user/gacha.php", new { type = "GOLD", count = 1 }, null);
    }

    public void OnBuyPremium1() {
        if (CheckSpaceAndWarn(1))
            return;
        T1NetworkManager.PostCommand("/user/gacha.php", new { type = "GEM", count = 1 }, null);
    }

    public void OnBuy10() {
        if (CheckSpaceAndWarn(10))
            return;
        T1NetworkManager.PostCommand("/user/gacha.php", new { type = "GOLD", count = 10 }, null);
    }

    public void OnBuyPremium10() {
        if (CheckSpaceAndWarn(10))
            return;
        T1NetworkManager.PostCommand("/user/gacha.php", new { type = "GEM", count = 10 }, null);
    }

    public int GetUnmountedCount() {
        // Uses the same unmounted filter as Refresh, so the space check and the grid count the
        // same items.
        return Global.userData.inventory.Where(e => e.mounted_in == null).Count();
    }
}
