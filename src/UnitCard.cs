/*
 * Shows one unit as a selectable card built from live user data. Setup runs Init, SetupView,
 * SetupBasicInfo, SetLocked and SetupUpgradeInfo in that order, because Init loads the Description
 * every later step reads and SetupView creates the view object that SetupBasicInfo messages. Card
 * counts, inventory, unit stats and gold are read from Global.userData on each refresh rather than
 * cached, and each On... handler re-runs only the part its change affects. Update eases the card's
 * scale toward the highlight size.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UnitCard : MonoBehaviour
{
    public GameObject target;
    public GameObject lockObject;
    public Text lockText;
    public GameObject newObject;
    public GameObject starRoot;
    public GameObject EquippableObject;
    public Image background;
    public Slider upgradeProgress;
    public Text upgradeProgressText;
    public bool showChildNew;
    public GameObject prefabView;
    /// <summary>
    /// Owned by this card: created in SetupView and destroyed before each rebuild and when the card
    /// is destroyed.
    /// </summary>
    private GameObject viewObject;
    private Description desc;
    private bool highlighted;
    private const float HIGHLIGHT_SCALE = 2.4f;
    [HideInInspector]
    public int unitId;
    /// <summary>
    /// Vertical shift added both to the card position and to the view object's position, in
    /// SetupView and in MovePosition.
    /// </summary>
    public float RTCameraOffset;

    //single select,  multi-selectMode.Add,  multi-selectMode.Remove
    public enum MultiSelectMode { None, Add, Remove }
    public MultiSelectMode multiselectMode = MultiSelectMode.None; 

    public void ActivateTarget(bool active)
    {
        if (viewObject && viewObject.activeSelf != active)
            viewObject.SetActive(active);
    }

    void OnDestroy()
    {
        DestroyView();
    }

    void DestroyView()
    {
        if (viewObject) Destroy(viewObject);
    }

    public void SetHighlighted(bool highlighted)
    {
        this.highlighted = highlighted;
    }

    public void Update()
    {
        var targetScale = 1f;
        // A locked card settles back to 1 even while highlighted.
        if (highlighted && !lockObject.activeSelf)
            targetScale = HIGHLIGHT_SCALE;
        // Velocity restarts at 0.1 every frame instead of carrying over, so each frame's step
        // depends only on the current scale and the 0.05 s smooth time.
        float currentVelocity = 0.1f;
        var smoothTime = 0.05f;
        var scaleX = GetComponent<RectTransform>().localScale.x;
        var newScale = Mathf.SmoothDamp(scaleX, targetScale, ref currentVelocity, smoothTime);

        // Within 0.01 of the target nothing is written, so a card resting at 2.395 stays there
        // rather than snapping to 2.4.
        if (System.Math.Abs(scaleX - targetScale) < 0.01f)
            return;

        GetComponent<RectTransform>().localScale = new Vector3(newScale, newScale, 1);
        // UnitView3D.SetScale multiplies this by its modelScale, so the 3D model grows with the
        // card.
        if (viewObject)
            viewObject.BroadcastMessage("SetScale", newScale, SendMessageOptions.DontRequireReceiver);
    }

    public bool isHighlightComplete()
    {
        return Mathf.Abs(target.GetComponent<RectTransform>().localScale.x - HIGHLIGHT_SCALE) < 0.01f;
    }

    public void Setup(int unitId, bool showCount = true)
    {
        Init(unitId);
        SetupView();
        SetupBasicInfo();
        SetLocked();
        SetupUpgradeInfo(showCount);
    }

    public void Init(int unitId)
    {
        this.unitId = unitId;
        desc = Global.desc.get(unitId);
    }

    public void SetupUpgradeInfo(bool showCount)
    {
        if (upgradeProgress)
        {
            upgradeProgress.gameObject.SetActive(showCount);
            var cardInfo = UnitCardInfo(unitId);
            // The requirement is looked up for the next enchant level: with enchant 0 and count 3,
            // index 1 is read and the text shows 3 over that value; isEnchantable uses the same
            // lookup.
            int countRequiredEnchant = GameConst.ENCHANT_REQUIRED_COUNT[cardInfo.enchant + 1];
            upgradeProgress.minValue = 0;
            upgradeProgress.maxValue = countRequiredEnchant;
            upgradeProgress.value = cardInfo.count;
            upgradeProgressText.text = string.Format("{0}/{1}", cardInfo.count, countRequiredEnchant);
        }
    }

    public void SetupCustomCount(int count)
    {
        if (upgradeProgress)
            upgradeProgress.gameObject.SetActive(false);
        if (upgradeProgressText)
            upgradeProgressText.text = string.Format("{0}", count);
    }

    public static RESPONSE_CARDS UnitCardInfo(int unitId)
    {
        // An unowned unit gets a record with zero count and zero enchant, so callers never get
        // null; when several records match, the first wins.
        var units = from u in Global.userData.cards where u.unit_id == unitId select u;
        if (units.Count() == 0) return new RESPONSE_CARDS { unit_id = unitId, count = 0, enchant = 0 };
        return units.First();
    }

    public static bool isEnchantable(int unitId)
    {
        var cardInfo = UnitCardInfo(unitId);
        return cardInfo.count >= GameConst.ENCHANT_REQUIRED_COUNT[cardInfo.enchant + 1];
    }

    void SetupView()
    {
        DestroyView();
        if (prefabView)
        {
            // The shifted anchored UI position becomes the instance position; if the view carries
            // UnitView3D, CreateView reparents it with worldPositionStays false, so these values
            // end up as its local position under TankDesk.
            var position2D = GetComponent<RectTransform>().anchoredPosition;
            position2D.y += RTCameraOffset;
            viewObject = Instantiate(prefabView, position2D, Quaternion.identity);
            viewObject.BroadcastMessage("CreateView", target, SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Assumes SetupView created a view object; the view gets the same shifted position as its
    /// local position.
    /// </summary>
    public void MovePosition(Vector2 newPosition)
    {
        newPosition.y += RTCameraOffset;
        GetComponent<RectTransform>().anchoredPosition = newPosition;
        viewObject.transform.localPosition = newPosition;
    }

    public void RefreshUpgradable()
    {
        if (EquippableObject == null) return;

        if (lockObject.activeSelf)
        {
            EquippableObject.SetActive(false);
            return;
        }

        EquippableObject.SetActive(isEquippableItemExists(desc.id) || isPromotable(desc.id) || isEnchantable(desc.id));
    }

    public static bool isEquippableItemExists(int unitId)
    {
        // For each of the four slot types at the unit's current promote level, a slot whose proper
        // item is already mounted on this unit is skipped; otherwise an unmounted copy in
        // inventory, or an upgrade reported by EquipSlot.GetUpgradable, makes the result true.
        var promoteLevel = PopupDetail.GetPromoteLevel(unitId);
        for (int i = 0; i < (int)EQUIP_TYPE._EQUIP_MAX; i++)
        {
            var equipId = EquipSlot.GetProperId(unitId, promoteLevel, (EQUIP_TYPE)i);
            var equipments = from e in Global.userData.inventory where e.eid == equipId && e.mounted_in == unitId select e;
            if (equipments.Count() != 0) continue;
            var inventoryEmpty = from e in Global.userData.inventory where e.eid == equipId && e.mounted_in == null select e;
            if (inventoryEmpty.Count() > 0) return true;
            int lastEid;
            if (EquipSlot.GetUpgradable(equipId, out lastEid)) return true;
        }
        return false;
    }

    public static bool isPromotable(int unitId)
    {
        int promoteLevel = PopupDetail.GetPromoteLevel(unitId);
        bool belowMaxPromoteLevel = promoteLevel < GameConst.MAX_PROMOTE_LEVEL;
        // All three must hold: below MAX_PROMOTE_LEVEL, every slot equipped for this level, and a
        // gold balance at least the promotion price.
        if (belowMaxPromoteLevel && PopupDetail.isAllEquipped(unitId, promoteLevel) && PopupDetail.GetPromoteGold(promoteLevel) <= Global.userData.resource.gold_balance)
        {
            return true;
        }
        return false;
    }

    public void SetupBasicInfo()
    {
        UICommon.SetLabel(transform, "Name", desc.name);
        UICommon.SetLabel(transform, "Tier", string.Format("Tier {0}", desc.tier));
        if (background)
        {
            background.color = desc.rarity.ToColor();
        }
        SetupLevels();
        // With a 3D view, the prefab name is messaged to it; otherwise target's Image gets the
        // matching sprite, so target needs an Image in that case.
        if (viewObject)
            viewObject.BroadcastMessage("SetupView", desc.prefab_name, SendMessageOptions.DontRequireReceiver);
        else
            target.GetComponent<Image>().sprite = PrefabHolder.instance.GetSprite(desc.prefab_name);
        SetupStars();
        RefreshNewTag();
    }

    void SetupLevels()
    {
        var info = UnitCardInfo(unitId);
        // Badges are hidden at zero, but their labels are still written.
        UICommon.SetActive(transform, "Enchant", info.enchant > 0);
        UICommon.SetLabel(transform, "Enchant", string.Format("+{0}", info.enchant));
        UICommon.SetActive(transform, "Research", info.research > 0);
        UICommon.SetLabel(transform, "Research", string.Format("▲{0}", info.research));
    }

    void SetupStars()
    {
        if (starRoot)
        {
            // Only promoter-type items mounted on this unit count; the first one's stars are
            // shown, or 0 stars when none is mounted.
            var promoters = from e in Global.userData.inventory where e.mounted_in == desc.id && e.mounted_in != null && Global.desc.getEquipment(e.eid).type == EQUIP_TYPE.PROMOTER select e;
            var stars = promoters.Count() > 0 ? Global.desc.getEquipment(promoters.First().eid).stars : 0;
            UICommon.AddStars(starRoot, stars, true);
        }
    }

    void SetBonusLabel(string labelName, float scoreHP, float realScoreHP)
    {
        // With scoreHP 10.5 and realScoreHP 12.25 the label shows +1.75; a zero or negative bonus
        // clears it.
        float bonus = realScoreHP - scoreHP;
        if (bonus > 0)
        {
            UICommon.SetLabel(transform, labelName, string.Format("+{0:0.00}", bonus));
        }
        else
        {
            UICommon.SetLabel(transform, labelName, string.Empty);
        }
    }

    public void RefreshNewTag()
    {
        var showNew = false;
        if (!Global.userData.unitStat.ContainsKey(desc.id) && desc.locked && !desc.isLocked && desc.id != 100) // except basic tier 1
            showNew = true;
        // With showChildNew, the tag also lights when any unit reachable through upgrades is new,
        // unless desc.isLocked.
        if (showChildNew && !desc.isLocked && hasNewChild(desc.id))
            showNew = true;

        if (newObject != null)
            newObject.gameObject.SetActive(showNew);
    }

    public void OnClosePopupDetail()
    {
        if (unitId == PopupDetail.unit)
            RefreshNewTag();
    }

    /// <summary>
    /// Searches depth-first through PopupUpgrade.GetNextIds and stops at the first descendant that
    /// meets the new condition; unlike RefreshNewTag, it makes no exception for id 100.
    /// </summary>
    bool hasNewChild(int unitId)
    {
        var nextIds = PopupUpgrade.GetNextIds(unitId);
        foreach (Description next in nextIds)
        {
            if (next.locked && !next.isLocked && !Global.userData.unitStat.ContainsKey(next.id))
                return true;
            else if (hasNewChild(next.id))
                return true;
        }
        return false;
    }

    public void SetLocked()
    {
        bool locked = !desc.isUnlockedInTree;
        if (lockObject != null)
        {
            lockObject.SetActive(locked);
            if (locked)
            {
                var precondDesc = desc.LockedDescriptionInTree;
                if (lockText) lockText.text = precondDesc.GetLockDescription();

                // setup precond unit
                var card = lockObject.GetComponentInChildren<UnitCard>();
                // The lock overlay can hold a nested UnitCard that is set up for the prerequisite
                // unit; its own Setup runs SetLocked again, so a locked prerequisite shows its own
                // lock in turn.
                if (card)
                {
                    card.Setup(precondDesc.id);
                }
            }
        }
    }

    public void OnLoginSuccess()
    {
        SetLocked();
    }

    public void OnInventoryChanged()
    {
        SetupStars();
    }

    public void OnCardsChanged()
    {
        SetupLevels();
    }

    public void OnCardAdded(int unitId)
    {
        if (unitId == this.unitId)
            SetLocked();
    }

    void OnEnable()
    {
        // desc stays null until Init has run, so a card enabled before any Setup skips the
        // refresh.
        if (desc != null)
            SetLocked();
    }

    /// <summary>
    /// Checks go itself, then each ancestor upward; gives null when go is null or none of them has
    /// a T.
    /// </summary>
    public static T FindInParents<T>(GameObject go) where T : Component
    {
        if (go == null) return null;
        var comp = go.GetComponent<T>();

        if (comp != null)
            return comp;

        Transform t = go.transform.parent;
        while (t != null && comp == null)
        {
            comp = t.gameObject.GetComponent<T>();
            t = t.parent;
        }
        return comp;
    }

    void RemoveNewTag()
    {
        // Acts only while the tag is visible and the unit has no unitStat entry; after Reset,
        // RefreshNewTag recomputes the tag.
        if (newObject != null && newObject.gameObject.activeSelf && !Global.userData.unitStat.ContainsKey(unitId))
        {
            Global.userData.Reset(unitId);
            RefreshNewTag();
        }
    }

    public void OnSelect()
    {
        RemoveNewTag();
        // None broadcasts OnSelectUnit through UICommon; Add and Remove reach only this object and
        // its ancestors via SendMessageUpwards.
        if (multiselectMode == MultiSelectMode.None)
            UICommon.BroadcastMessage("OnSelectUnit", unitId);
        else if (multiselectMode == MultiSelectMode.Add)
            SendMessageUpwards("OnSelectUnitAdd", unitId);
        else if (multiselectMode == MultiSelectMode.Remove)
            SendMessageUpwards("OnSelectUnitRemove", unitId);
    }

    public void OnToggle(bool on)
    {
        RemoveNewTag();
        if (on)
            UICommon.BroadcastMessage("OnSelectUnit", unitId);

        ActivateTarget(on);
    }
}
