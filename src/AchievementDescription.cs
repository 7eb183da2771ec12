/*
 * Serializable achievement entry: its id, required step count and gem reward.
 */
using UnityEngine;

[System.Serializable]
public class AchievementDescription
{
    public string id;
    public int steps;
    public int reward_gem;
}
