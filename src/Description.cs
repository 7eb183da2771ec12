/*
 * Serializable unit configuration row plus derived combat figures. Raw min/max fields are averaged
 * and then scaled by upgrade levels using GameConst bonuses, and lock state walks the parent_id
 * tree through Global.desc.
 */
using UnityEngine;

[System.Serializable]
public class Description
{
    // config
    public int id;
    public string name;
    public int tier;
    public string type;
    public EQUIP_SIZE size;
    public RARITY rarity;
    public int parent_id;
    public int gold_bonus; // unused

    // asset
    public string prefab_name;

    // unit status
    public float HP;
    public float sight; // unused
    public float range;
    public float weight; // unused

    public float max_speed;
    public float rotation_speed;
    public float turret_speed;
    public float reload_speed;
    public float turret_angle;
    public float accuracy;

    public float armor_front;
    public float armor;

    // bullet status
    public float penetration_min;
    public float penetration_max;
    public float damage_min;
    public float damage_max;
    public float splash;
    public int damage_count;
    public int clip_size;
    public float clip_reload;

    // muzzle effect
    public string muzzle_effect; // unused

    // bullet related
    public string bullet_prefab;
    public float bullet_speed;

    /// <summary>
    /// Ids of 1000 and above count as NPC units.
    /// </summary>
    public bool isNPC { get { return id >= 1000; } }

    // unit's property
    public float DPM 
    {
        get
        {
            // One cycle is reload_speed plus clip_reload for each further shell; e.g. damage
            // 10-20, count 1, clip 3, reload 6, clip_reload 1 gives 8 s, 7.5 cycles a minute,
            // 15*3*7.5 = 337.5.
            float averageDamage = 0.5f * (damage_min + damage_max);
            return averageDamage * damage_count * clip_size * (60f / ((reload_speed) + ((clip_size-1) * clip_reload)));
        }
    }

    public float RealDPM(int reloaderEquipLevel, int enchantLevel)
    {
        float averageDamage = 0.5f * (damage_min + damage_max);
        // Enchant bonus is in percent, 5 per level, so level 2 multiplies DPM by 1.1; reloader
        // levels shorten both reload times by 5% each.
        float dpmBonus = GameConst.ENCHANT_DAMAGE_BONUS * enchantLevel;
        float dpm = averageDamage * damage_count * clip_size * (60f / (RealReload(reloaderEquipLevel) + ((clip_size - 1) * RealClipReload(reloaderEquipLevel))));
        return dpm * (1f + dpmBonus * 0.01f);
    }

    public float SPEED { get{ return max_speed + rotation_speed; } }
    public float DEF { get { return 0.5f * (armor + armor_front); } }

    public float RealDef()
    {
        return DEF;
    }

    public float PEN { get { return 0.5f * (penetration_min + penetration_max); } }

    public float RealPEN(int researchLevel)
    {
        // Research adds 2% penetration per level; e.g. level 5 gives PEN * 1.1.
        return PEN * (1f + GameConst.RESEARCH_PENETRATION_BONUS * 0.01f * researchLevel);
    }
    /// <summary>
    /// HP grows 5% per armour level; RealSPEED below adds 1% per promote level.
    /// </summary>
    public float RealHP(int armourEquipLevel) { return HP * (1f + armourEquipLevel * GameConst.EQUIP_HP_BONUS); }
    public float RealClipReload(int reloaderEquipLevel) { return clip_reload * (1f - GameConst.EQUIP_RELOAD_BONUS * reloaderEquipLevel); }
    public float RealReload(int reloaderEquipLevel) { return reload_speed * (1f - GameConst.EQUIP_RELOAD_BONUS * reloaderEquipLevel); }

    public float RealSPEED(int promoteLevel) { return SPEED * (1f + GameConst.PROMOTE_BONUS_SPEED * promoteLevel); }

    public bool isLocked
    {
        get
        {
            // Locked only while the config flag is set and the player has neither a card of this
            // unit nor a stat entry for it.
            return locked && UnitCard.UnitCardInfo(id).count == 0 && !Global.userData.unitStat.ContainsKey(id);
        }
    }

    public bool isUnlockedInTree
    {
        get
        {
            // Recurses up parent_id until a root (parent_id <= 0); any locked ancestor makes this
            // false, so the chain must not loop.
            return !isLocked && 
                (parent_id <= 0 || Global.desc.get(parent_id).isUnlockedInTree);
        }
    }

    public Description LockedDescriptionInTree
    {
        get
        {
            // Returns the nearest locked unit from this one up to the root, or null if the whole
            // chain is open.
            if (isLocked)
            {
                return this;
            }

            if (parent_id <= 0)
            {
                return null;
            }

            return Global.desc.get(parent_id).LockedDescriptionInTree;
        }
    }

    public string GetLockDescription()
    {
        // The "ui.findcard" text is a format pattern whose {0} is filled with the unit name.
        return string.Format(Global.desc.getStrings("ui.findcard").text, name);
    }

    public string country;
    public bool locked;
    public string unlock_by;

    public string on_upgrade;
    public string on_kill;
    public string on_online_kill;
}
