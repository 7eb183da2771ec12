/*
 * Fills one equipment card from the description found by id: localized name and description, a
 * star row, an icon scaled and backed by size, and an upgrade progress bar driven by the owned
 * count. Setup stores the id, sequence and count first, because SetupCount, Increase and the click
 * handler read those fields later. Clicking opens the detail popup in upgrade style for the stored
 * id and sequence.
 */
using UnityEngine;
using UnityEngine.UI;

public class EquipCard : MonoBehaviour {

    public Text equipName;
    public Text equipDesc;
    public Image image;
    public GameObject stars;
    public GameObject upgradableObject;
    public GameObject[] backgrounds;    
    public Slider upgradeProgress;
    public Text upgradeProgressText;

    private int equipmentId;
    private int seq;
    private int count;

    public int eid { get { return equipmentId; } }

    public void Setup(int equipmentId, int seq, int count = 1)
    {
        this.equipmentId = equipmentId;
        this.seq = seq;
        this.count = count;

        SetupCount();

        Equipment desc = Global.desc.getEquipment(equipmentId);
        if(desc == null)
        {
            // An unknown id gives a blank Equipment, so the later reads of stars, size and sprite
            // need no null checks.
            desc = new Equipment();
        }

        if(equipName != null)
        {
            equipName.text = GetFullName(desc);
        }

        if(equipDesc)
        {
            equipDesc.text = GetDescriptionString(equipmentId);
        }

        UICommon.AddStars(stars, desc.stars, true);

        // L keeps scale 1.0, M shrinks to 0.9 and S to 0.8; any other size gets 1.0.
        float factor = GetSizeFactor(desc.size);
        image.transform.localScale = new Vector3(factor, factor, factor);

        for(int i = 0; i < backgrounds.Length; i++)
        {
            // Only the background whose index equals the size's integer value stays active.
            backgrounds[i].SetActive(i == (int)desc.size);
        }

        if(!string.IsNullOrEmpty(desc.sprite))
        {
            Sprite sprite = PrefabHolder.instance.GetSprite(desc.sprite);
            if (sprite != null)
            {
                image.sprite = sprite;
            }
        }
    }
    void SetupCount()
    {
        if(upgradeProgress)
        {
            int stars = (Global.desc.getEquipment(equipmentId) ?? new Equipment()).stars;
            // From three stars on, the bar is emptied and only the count is shown, and the
            // upgradable marker stays hidden.
            if (stars >= 3)
            {
                upgradeProgress.value = 0;
                upgradeProgressText.text = string.Format("{0}", count);
            }
            else
            {
                upgradeProgress.minValue = 0;
                upgradeProgress.maxValue = GameConst.EQUIPMENT_UPGRADE_COUNT;       // need 5 to upgrade
                upgradeProgress.value = count;
                // Below three stars the bar runs from 0 to the upgrade count, so a count of 2 with
                // an upgrade count of 5 shows 2/5.
                upgradeProgressText.text = string.Format("{0}/{1}", count, GameConst.EQUIPMENT_UPGRADE_COUNT);
            }

            upgradableObject.SetActive(count >= GameConst.EQUIPMENT_UPGRADE_COUNT && stars < 3);
        }
    }

    public void Increase()
    {
        // Only the progress part is redrawn; name, icon and stars stay as Setup left them.
        count++;
        SetupCount();
    }

    static float GetSizeFactor(EQUIP_SIZE size)
    {
        switch(size)
        {
            case EQUIP_SIZE.L:
                return 1.0f;
            case EQUIP_SIZE.M:
                return 0.9f;
            case EQUIP_SIZE.S:
                return 0.8f;
        }
        return 1.0f;
    }
    static string GetFullName(Equipment equip)
    {
        Strings sizeString = Global.desc.getStrings("equipsize." + equip.size);
        Strings typeString = Global.desc.getStrings("equiptype." + equip.type);
        return sizeString.text + " " + typeString.text;
    }

    string GetDescriptionString(int equipId)
    {
        Equipment equip = Global.desc.getEquipment(equipId);
        if (equip == null)
            return string.Empty;
        // Each listed type fills the format's first placeholder with 5 times the level, so level 3
        // gives 15; any other type yields an empty string.
        string format = Global.desc.getStrings("equipdesc." + equip.type).text;
        switch(equip.type)
        {
            case EQUIP_TYPE.ARMOR:
                return string.Format(format, 5.0f * equip.level);
            case EQUIP_TYPE.RELOADER:
                return string.Format(format, 5.0f * equip.level);
            case EQUIP_TYPE.SUSPENSION:
                return string.Format(format, 5.0f * equip.level);
            case EQUIP_TYPE.TURRET:
                return string.Format(format, 5.0f * equip.level);

        }
        return string.Empty;
    }

    public void OnClick()
    {
        GameObject prefab = PrefabHolder.instance.GetPrefab("EquipDetail");
        GameObject GUI = GameObject.Find("UI");

        GameObject go = Instantiate(prefab, GUI.transform, false);
        PopupEquipDetail detail = go.GetComponent<PopupEquipDetail>();
        detail.SetupUpgradeStyle(equipmentId, seq);
    }
}
