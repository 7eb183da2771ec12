/*
 * Serializable item row: prefab and scale for display, type and amount for the pickup effect,
 * life_time before expiry.
 */
using UnityEngine;

[System.Serializable]
public class ItemDescription
{
    public int id;
    public string name;
    public string prefab_name;
    public float scale;
    public string effect;
    public string type;
    public float amount;
    public string buf_effect;
    public int tier_min;
    public int tier_max;
    public bool drop;
    public float life_time;
}
