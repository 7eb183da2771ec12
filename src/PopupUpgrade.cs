using System.Linq;
using UnityEngine;

/// <summary>
/// In-match popup shown when the local tank's tier experience is full: one card per next unit;
/// choosing a card upgrades the tank to it.
/// </summary>
public class PopupUpgrade : UIPopup
{
    public GameObject contents;

    /// <summary>
    /// The local tank's unit while shown; 0 while hidden.
    /// </summary>
    [HideInInspector]
    public int currentId;

    public static Description[] GetNextIds(int unitId)
    {
        return Global.desc.stat.Where(d => d.parent_id == unitId).ToArray();
    }

    protected override void OnShow(bool show)
    {
        GameObject me = GameManager.GetMyObject();
        currentId = show && me ? me.GetComponent<TankSetup>().desc.id : 0;
        if (currentId == 0)
            return;

        UICommon.ClearChildren(contents);
        foreach (Description next in GetNextIds(currentId))
        {
            GameObject card = Instantiate(PrefabHolder.instance.GetPrefab("UnitCard"), contents.transform, false);
            card.GetComponent<UnitCard>().Setup(next.id);
        }
    }

    // Broadcast by a card's UnitCard.OnSelect.
    void OnSelectUnit(int unitId)
    {
        GameObject me = GameManager.GetMyObject();
        if (currentId == 0 || !me || !GetNextIds(currentId).Any(d => d.id == unitId))
            return;

        // Hidden first: on the host the upgrade offers the next tier at once, if its bar is already full.
        Show(false);
        RESPONSE_CARDS info = UnitCard.UnitCardInfo(unitId);
        me.GetComponent<TankHealth>().CmdRequestUpgrade(unitId, TankSetup.GetEquips(unitId), info.enchant, info.research);
    }
}
