/*
 * Shared balance constants and a country code lookup used across the game.
 */
using UnityEngine;

class GameConst
{
    public const float BUF_BONUS_SPEED = 10f;
    public const float BUF_BONUS_ROTATION_SPEED = 30f;
    public const float BUF_BONUS_DAMAGE = 100f;
    public const float BUF_BONUS_RELOAD = 0.5f;
    public const float BUF_BONUS_ARMOURED = 0.2f;

    public const float EQUIP_RELOAD_BONUS = 0.05f;
    public const float EQUIP_ROTATION_BONUS = 5f;
    public const float EQUIP_HP_BONUS = 0.05f;
    public const float EQUIP_TURRET_ROTATION_BONUS = 5f;

    /// <summary>
    /// These two are percentages, multiplied by 0.01 in Description; the EQUIP_ and PROMOTE_
    /// bonuses are plain fractions.
    /// </summary>
    public const float ENCHANT_DAMAGE_BONUS = 5f;
    public const float RESEARCH_PENETRATION_BONUS = 2f;

    public const float PROMOTE_BONUS_SPEED = 0.01f;

    public const int EQUIPMENT_UPGRADE_COUNT = 5;
    public const int MAX_PROMOTE_LEVEL = 3;
    public const int MAX_INVENTORY = 240;

    /// <summary>
    /// Enchant costs indexed by level, rising by 2 every second level.
    /// </summary>
    public static readonly int[] ENCHANT_REQUIRED_COUNT = new int[] { 0, 2, 2, 4, 4, 6, 6, 8, 8, 10, 10, 12 };
    public static readonly int[] ENCHANT_REQUIRED_GEM = new int[] { 0, 2, 2, 4, 4, 6, 6, 8, 8, 10, 10, 12 };
    public const int MAX_ENCHANT_LEVEL = 12;
    public const int MAX_RESEARCH_LEVEL = 15;
    public static readonly string[] COUNTRY_NAMES = new string[] { "UK", "USA", "USSR", "GER", "FRA" };

    /// <summary>
    /// Card exp per rarity, returned by RARITY.ToExp.
    /// </summary>
    public const int CARD_EXP_N = 10;
    public const int CARD_EXP_R = 400;
    public const int CARD_EXP_SR = 4000;

    /// <summary>
    /// Maps each COUNTRY_NAMES code to a lowercase token; any other input returns an empty string.
    /// </summary>
    public static string GetAchievementCountryName(string countryName)
    {
        switch (countryName)
        {
            case "UK": return "uk";
            case "USA": return "usa";
            case "USSR": return "ussr";
            case "GER": return "germany";
            case "FRA": return "fr";
        }
        return string.Empty;
    }
}
