/*
 * Loads the game's JSON tables from Resources into inherited arrays, indexes each one by id, sets
 * achievement step counts from the stat table, and stores per-stat ranges across non-NPC entries
 * in minMax. All of this runs in the constructor, and the order matters: stats must be loaded
 * before achievements are postprocessed and before ranges are taken. Lookups go through the get
 * methods, most of which return null for unknown ids. LoadStatFromDownload swaps in a stat table
 * read from persistent storage and rebuilds the stat index.
 */
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;
using System.Linq;
using System.IO;
using System;

public class DescriptionManager : Data
{
    public MinMax minMax;

    private Dictionary<int, Description> dicData = new Dictionary<int, Description>();
    private Dictionary<int, ItemDescription> dicItem = new Dictionary<int, ItemDescription>();
    private Dictionary<string, AchievementDescription> dicAchievement = new Dictionary<string, AchievementDescription>();
    private Dictionary<int, Equipment> dicEquipment = new Dictionary<int, Equipment>();
    private Dictionary<string, Strings> dicStrings = new Dictionary<string, Strings>();

    public DescriptionManager()
    {
        // Each resource is parsed as a whole Data object, but only the matching array is kept; the
        // other arrays from that parse are discarded.
        TextAsset data = Resources.Load("data/stat") as TextAsset;
        stat = JsonConvert.DeserializeObject<Data>(data.text).stat;
        InitStatDictionary();

        data = Resources.Load("data/item") as TextAsset;
        item = JsonConvert.DeserializeObject<Data>(data.text).item;
        foreach (var v in item)
        {
            // Assigning through the indexer means a later entry with a duplicate id replaces an
            // earlier one instead of throwing.
            dicItem[v.id] = v;
        }

        data = Resources.Load("data/achievement") as TextAsset;
        achievement = JsonConvert.DeserializeObject<Data>(data.text).achievement;
        foreach (var v in achievement)
        {
            dicAchievement[v.id] = v;
        }

        // This must run after both stats and achievements are loaded, because it counts stat
        // entries to set achievement steps.
        PostprocessAchievement();

        data = Resources.Load("data/equip") as TextAsset;
        equip = JsonConvert.DeserializeObject<Data>(data.text).equip;
        foreach (var v in equip)
        {
            dicEquipment[v.id] = v;
        }

        data = Resources.Load("data/strings") as TextAsset;
        strings = JsonConvert.DeserializeObject<Data>(data.text).strings;
        foreach (var v in strings)
        {
            dicStrings[v.id] = v;
        }

        // Ranges consider only player tanks; if no entry is non-NPC, Min and Max throw on the
        // empty sequence.
        var members = stat.Where(x => !x.isNPC);

        // The struct is boxed once so that FieldInfo.SetValue writes into that single box; setting
        // fields on the struct value itself would only change a temporary copy. The box is unboxed
        // back into minMax afterwards.
        object minMaxObj = this.minMax;
        var fields = this.minMax.GetType().GetFields();
        foreach (var f in fields)
        {
            // MinMax fields with no Description property or field of the same name keep their
            // previous value.
            if (typeof(Description).GetProperty(f.Name) == null && typeof(Description).GetField(f.Name) == null)
                continue;

            var range = new Vector2();
            // Example: non-NPC HP values of 100, 250 and 180 give HP = (100, 250).
            range.x = members.Min(x => GetValue(x, f.Name));
            range.y = members.Max(x => GetValue(x, f.Name));
            f.SetValue(minMaxObj, range);
        }

        this.minMax = (MinMax)minMaxObj;
    }

    private void InitStatDictionary()
    {
        foreach (var v in stat)
        {
            dicData[v.id] = v;
        }
    }

    public void LoadStatFromDownload()
    {
        string json = File.ReadAllText(Application.persistentDataPath + "/stat.json");
        Description[] stat = JsonConvert.DeserializeObject<Data>(json).stat;

        Global.desc.stat = stat;
        // Entries are written over the existing index by id, so stats keep the dictionary in step
        // with the new array.
        Global.desc.InitStatDictionary();
    }

    private void PostprocessAchievement()
    {
        foreach (var country in GameConst.COUNTRY_NAMES)
        {
            var achvName = AchievementManager.COLLECT + GameConst.GetAchievementCountryName(country);
            // Example: if three stat entries have this country, the collect achievement for that
            // country needs three steps.
            var nCount = stat.Where(v => v.country == country).Count();
            getAchievement(achvName).steps = nCount;
        }
    }

    /// <summary>
    /// A property is preferred over a field of the same name; the member must hold a float, because
    /// the cast unboxes and fails for any other type.
    /// </summary>
    static float GetValue(Description desc, string name)
    {
        Type t = typeof(Description);
        if (t.GetProperty(name) != null)
            return (float)t.GetProperty(name).GetValue(desc, null);
        return (float)t.GetField(name).GetValue(desc);
    }

    public Description get(int id)
    {
        // Returns null for an unknown id rather than throwing.
        if (dicData.ContainsKey(id))
            return dicData[id];
        return null;
    }

    public ItemDescription getItem(int id)
    {
        return dicItem[id];
    }

    public AchievementDescription getAchievement(string id)
    {
        if (dicAchievement.ContainsKey(id))
            return dicAchievement[id]; 
        return null;
    }

    public Equipment getEquipment(int id)
    {
        if (dicEquipment.ContainsKey(id))
            return dicEquipment[id];
        return null;
    }

    public Strings getStrings(string id)
    {
        Strings str = null;
        // TryGetValue leaves str null when the id is absent, so an unknown id yields null.
        dicStrings.TryGetValue(id, out str);
        return str;
    }

    /// <summary>
    /// Each Vector2 holds the (min, max) of the Description member with the same name, with x the
    /// smallest value and y the largest.
    /// </summary>
    [Serializable]
    public struct MinMax
    {
        public Vector2 HP;
        public Vector2 DPM;
        public Vector2 SPEED;
        public Vector2 DEF;
        public Vector2 PEN;
    }
}
