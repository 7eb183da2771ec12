/*
 * Serializable root holding every description table: stats, items, achievements, equipment,
 * strings.
 */
using UnityEngine;

[System.Serializable]
public class Data
{
    public Description[] stat;
    public ItemDescription[] item;
    public AchievementDescription[] achievement;
    public Equipment[] equip;
    public Strings[] strings;
}
