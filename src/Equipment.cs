/*
 * Serializable equipment entry; level is stars plus one, so zero stars is level 1.
 */
using UnityEngine;

[System.Serializable]
public class Equipment
{
    public int id;
    public EQUIP_SIZE size;
    public EQUIP_TYPE type;
    public int stars;
    public string sprite;

    public int level { get { return stars + 1; } }
}
