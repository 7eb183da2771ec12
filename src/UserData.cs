/*
 * Holds the player's local profile, with account ids, settings, per-unit kill and death counts,
 * cards, inventory, mail and constants, and stores it as JSON in PlayerPrefs under the key "data".
 * The RESPONSE_* and RANKING_ITEM classes are plain field containers used by its lists and fields.
 * The statistics and card methods call Save at once, and each Save rewrites the whole serialized
 * object.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;

public class RESPONSE_EQUIPMENT
{
    public int seq;
    public int eid;
    public int? mounted_in;
}

public class RESPONSE_CARDS
{
    public int unit_id;
    public int count;
    public int enchant;
    public int exp;
    public int research;
}

public class RESPONSE_CLAIM
{
    public string cid;
}

public class RESPONSE_RESOURCE
{
    public int gold_balance;
    public int gem_balance;
    public int freebox;
    public string freebox_time;
    public int freecard;
    public string freecard_time;
}

public class RESPONSE_CONST
{
    public int FREEBOX_FILLTIME;
    public int FREEBOX_MAX;
    public int GACHA_GOLD;
    public int GACHA_GEM;
    public int PROMOTE_GOLD;
    public int UPGRADE_GOLD;
    public bool DISABLE_SHOP;
    public bool MAINTENANCE;
    public int CARDSHOP_TIME;
    public int RESEARCH_GOLD;
    public int RESEARCH_COEF;
}

public class  RESPONSE_RESULT
{
    public int GAINGOLD;
    public int BONUS;
    public int FINALGOLD;
}

public class RANKING_ITEM
{
    public int rank;
    public string nickname;
    public int score;
    public string unitname;
    public int? stars;
    public string country;
    public string region;
}

public class RESPONSE_CARD_SHOP
{
    public long seq;
    public int unit_id;
    public int price;
    public int count;
    public string rtime;
}

public class RESPONSE_MAIL
{
    public long seq;
    public string contents;
    public int claim_gem;
    public int claim_gold;
    public string rtime;

    public string ClaimId
    {
        // Puts a prefix before the sequence number, so mail 42 becomes "MAIL_42".
        get { return "MAIL_" + seq; }
    }
}

public class UserData
{
    public string lastUserId;
    public string lastUserName;
    public string lastCookie;
    public int lastAttendance = 0;
    public int lastRankingCheck = 0;
    public int lastRanking = 0;
    public int lastUnitId = 0;
    public bool touchGuide = false;
    public string uid;
    public string token;
    public Dictionary<int, UnitStatistics> unitStat = new Dictionary<int, UnitStatistics>();
    public Dictionary<string, int> achievements = new Dictionary<string, int>();
    public string lastZoneIdStr = string.Empty;
    public string lastConnectedZoneIdStr = string.Empty;
    public string lastDataModified = string.Empty;

    public List<RESPONSE_EQUIPMENT> inventory = new List<RESPONSE_EQUIPMENT>();
    public List<RESPONSE_CARDS> cards = new List<RESPONSE_CARDS>();
    public List<RESPONSE_CARD_SHOP> cardshop = new List<RESPONSE_CARD_SHOP>();
    public RESPONSE_RESOURCE resource = new RESPONSE_RESOURCE();
    public List<RESPONSE_CLAIM> claim = new List<RESPONSE_CLAIM>();
    public List<RESPONSE_MAIL> mail = new List<RESPONSE_MAIL>();
    public RESPONSE_CONST constants = new RESPONSE_CONST();

    public bool settingSound = true;
    public bool settingMusic = true;
    public bool settingAutoTarget = true;
    public string settingLanguage = string.Empty;

    int GetUnixTime(DateTime time)
    {
        // Whole seconds since 1970-01-01, counted from the time as given with no time zone
        // conversion, and truncated to int.
        return (int)time.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
    }

    public void SetupInitialData()
    {
        lastUnitId = 0;
        SetRandomName();
    }

    public void SetRandomName()
    {
        lastUserName = RandomName;
    }

    public static string RandomName
    {
        // Integer Random.Range excludes the maximum, so the suffix runs from 1000 to 9998.
        get { return "guest" + UnityEngine.Random.Range(1000, 9999); }
    }

    public void Save()
    {
        // Serializes every public field, including the nested lists, and replaces the previous
        // save.
        string result = Newtonsoft.Json.JsonConvert.SerializeObject(this);
        PlayerPrefs.SetString("data", result);
        
        PlayerPrefs.Save();
    }

    
    public void AddKill(int unitId)
    {
        UnitStatistics stat = new UnitStatistics();
        // UnitStatistics is a struct, so TryGetValue resets stat to default when the unit is
        // missing and the updated copy must be written back: a unit's first kill gives kill 1,
        // death 0.
        unitStat.TryGetValue(unitId, out stat);
        stat.kill++;
        unitStat[unitId] = stat;
        Save();
    }

    public void AddDeath(int unitId)
    {
        UnitStatistics stat = new UnitStatistics();
        unitStat.TryGetValue(unitId, out stat);
        stat.death++;
        unitStat[unitId] = stat;
        Save();
    }

    public void Reset(int unitId)
    {
        // A local struct must have every field assigned before use, so both counters are set
        // explicitly.
        UnitStatistics stat;
        stat.death = 0;
        stat.kill = 0;
        unitStat[unitId] = stat;
        Save();
    }

    public void ResetAchievements()
    {
        // This is not saved here; the cleared set is only stored at the next Save.
        achievements = new Dictionary<string, int>();
    }

    public bool isClaimed(string cid)
    {
        // A linear scan over every claim, true when at least one has a matching cid.
        return claim.Where(c => c.cid == cid).Count() > 0;
    }

    public void AddUnitCard(int unitId)
    {
        // Increments the first card with this unit id, or adds a new card with count 1 and enchant
        // 0.
        if (cards.Where(c => c.unit_id == unitId).Count() > 0)
            cards.Where(c => c.unit_id == unitId).First().count++;
        else
            cards.Add(new RESPONSE_CARDS()
            {
                unit_id = unitId,
                count = 1,
                enchant = 0
            });
        Save();
    }

    //Server에서 1단계로 달성할 일반적 경험치
    public int RESEARCH_EXP_NEED(int level)
    {
        // Grows threefold per level, with Math.Pow's double truncated to int: level 2 with
        // RESEARCH_COEF 10 needs 9 × 10 = 90.
        return ((int)Math.Pow(3d, level)* constants.RESEARCH_COEF);
    }
}
