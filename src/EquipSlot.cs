/*
 * Shows, for the unit on the enclosing UnitCard, the piece of this slot's type that fits the
 * unit's promote level and size. It also shows whether that piece is mounted, whether a spare
 * could be mounted, or whether it could be built from lower-star pieces. Refresh recomputes the
 * flags and drives the card, button, opacity and markers on Start, on unit selection and on
 * inventory change. The equip button opens the detail popup in the mode that the last Refresh
 * chose.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class EquipSlot : MonoBehaviour
{
    static readonly int MAX_STARS = 3;

    public EQUIP_TYPE equipType;
    public GameObject equippableObject;
    public GameObject upgradableObject;

    int properEquipId = 0;
    bool equipped = false;
    bool equippable = false;
    bool upgradable = false;
    int equippableSeq = 0;
    int upgradableEid = 0;

    void Start()
    {
        Refresh();
    }
    /// <summary>
    /// Clears everything except properEquipId, which Refresh recomputes right after.
    /// </summary>
    private void Reset()
    {
        equipped = false;
        equippable = false;
        upgradable = false;
        equippableSeq = 0;
        upgradableEid = 0;
    }
    void Refresh()
    {
        Reset();

        int unitId = GetUnitId();
        int promoteLevel = PopupDetail.GetPromoteLevel(unitId);
        bool unlockedInTree = Global.desc.get(unitId).isUnlockedInTree;

        properEquipId = GetProperId(unitId, promoteLevel, equipType);

        Button button = GetComponent<Button>();
        // The slot is clickable only when the unit is unlocked in the tree and a matching piece
        // exists; an id of 0 means none.
        button.interactable = unlockedInTree && properEquipId != 0;

        EquipCard equipCard = GetComponent<EquipCard>();
        equipCard.Setup(properEquipId, 0, 1);
        // The piece counts as mounted when any inventory entry with the proper id lists this unit
        // in mounted_in.
        equipped = Global.userData.inventory.Where(e => e.eid == properEquipId && e.mounted_in == unitId).Count() != 0;

        if (equipped)
        {
            equippableObject.SetActive(false);
            upgradableObject.SetActive(false);
            GetComponent<CanvasGroup>().alpha = 1.0f;
        }
        else
        {
            // Unmounted slots are drawn at 30% opacity, and the markers then tell what the player
            // can do.
            GetComponent<CanvasGroup>().alpha = 0.3f;

            var unmounted = Global.userData.inventory.Where(e => e.eid == properEquipId && e.mounted_in == null);
            equippable = unmounted.Count() > 0;            
            equippableObject.SetActive(equippable);            

            if (equippable)
            {
                // The first free copy's seq is kept so that equip mode mounts that exact item.
                equippableSeq = unmounted.First().seq;
            }
            else if(!equipped && !equippable)
            {
                upgradable = GetUpgradable(properEquipId, out upgradableEid);
            }
            upgradableObject.SetActive(upgradable);
        }
    }
    /// <summary>
    /// Finds the description with the same size and type and one star fewer; the slot is upgradable
    /// when at least EQUIPMENT_UPGRADE_COUNT unmounted copies of it are held. For a 2-star target,
    /// that many free 1-star pieces are needed. On success upgradableEid is the lower piece's id;
    /// otherwise it is 0.
    /// </summary>
    public static bool GetUpgradable(int properEquipId, out int upgradableEid)
    {
        Equipment eDesc = Global.desc.getEquipment(properEquipId);
        if (eDesc != null)
        {
            var source = Global.desc.equip.Where(e => e.size == eDesc.size && e.type == eDesc.type && e.stars == eDesc.stars - 1);
            if (source.Count() > 0)
            {
                int sourceEid = source.First().id;
                var validEquip = Global.userData.inventory.Where(e => e.eid == sourceEid && e.mounted_in == null);
                if (validEquip.Count() >= GameConst.EQUIPMENT_UPGRADE_COUNT)
                {
                    upgradableEid = sourceEid;
                    return true;
                }
            }
        }

        upgradableEid = 0;
        return false;
    }

    // called when carousel scrolled
    public void OnSelectUnit(int unitId)
    {
        Refresh();
    }
    // called when add to inventory
    public void OnInventoryChanged()
    {
        bool oldEquip = equipped;
        Refresh();
        // The trigger and the sound fire only when the mounted state flips, not on every inventory
        // change.
        if(oldEquip != equipped)
        {
            Animator animator = GetComponent<Animator>();
            if(animator)
            {
                animator.SetTrigger("equipped");
            }
            AudioSource audio = GetComponentInChildren<AudioSource>();
            if(audio)
            {
                audio.Play();
            }
        }
    }

    int GetUnitId()
    {     
        return transform.parent.GetComponentInParent<UnitCard>().unitId;
    }
    /// <summary>
    /// Returns the first description matching the type, the unit's size and a star count equal to
    /// the promote level. A promote level above MAX_STARS, or no match, gives 0.
    /// </summary>
    public static int GetProperId(int unitId, int promoteLevel, EQUIP_TYPE equipType)
    {
        if (promoteLevel > MAX_STARS) return 0;

        EQUIP_SIZE mySize = Global.desc.get(unitId).size;
        var matches = Global.desc.equip.Where(e => e.type == equipType && e.stars == promoteLevel && e.size == mySize);
        if (matches.Count() == 0)
            return 0;

        return matches.First().id;
    }

    public void OnEquipButton()
    {       
        int unitId = GetUnitId();

        GameObject prefab = PrefabHolder.instance.GetPrefab("EquipDetail");
        GameObject GUI = GameObject.Find("UI");

        GameObject go = Instantiate(prefab, GUI.transform, false);
        PopupEquipDetail detail = go.GetComponent<PopupEquipDetail>();

        if(upgradable)
        {
            detail.SetupUpgradeEquipStyle(upgradableEid, unitId);
        }
        else if(equippable)
        {
            detail.SetupEquipStyle(properEquipId, equippableSeq, unitId);
        }
        else
        {
            detail.Setup(properEquipId);
        }
    }
}
