/*
 * Popup that promotes a unit by one level. Setup stores the unit id, which OnPromote reads later,
 * so Setup must run first. The promote button is only interactable when all equipment for the
 * current level is equipped. On server success, the popup shows a PromotePopup and hides itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupPromote : UIPopup {
    public Text descriptionText;
    public Button promoteButton;
    public Text promotePrice;

    public GameObject requiredText;

    private int unitId;

    public void Setup(int unitId) {
        this.unitId = unitId;

        UnitCard card = GetComponentInChildren<UnitCard>(true);
        card.Setup(unitId, true);

        var level = PopupDetail.GetPromoteLevel(unitId);

        string formatString = Global.desc.getStrings("ui.promote_desc").text;
        // The text receives the next level as a float. A current level of 2 formats as 3.
        descriptionText.text = string.Format(formatString, 1f * (level + 1));

        bool hasAllEquip = PopupDetail.isAllEquipped(unitId, level);
        requiredText.SetActive(!hasAllEquip);
        // Missing equipment disables the button and shows the requirement text.
        UICommon.SetButtonInteractableWithCanvasGroup(promoteButton, hasAllEquip);

        UICommon.SetupBuyButtonLabel(promoteButton, promotePrice,
            PopupDetail.GetPromoteGold(level),
            Global.userData.resource.gold_balance);
    }

    public void OnPromote() {
        var level = PopupDetail.GetPromoteLevel(unitId);

        // The level is read again here rather than kept from Setup, and level + 1 is requested.
        T1NetworkManager.PostCommand("/user/promote.php", new { unit_id = unitId, level = level + 1 },
            () => {
                var prefab = PrefabHolder.instance.GetPrefab("PromotePopup");
                // The result popup is placed under the scene object named "UI".
                var popup = Instantiate(prefab, GameObject.Find("UI").transform, false);

                UnitCard card = popup.GetComponentInChildren<UnitCard>();
                card.Setup(unitId, true);

                Show(false);
            });
    }
}
