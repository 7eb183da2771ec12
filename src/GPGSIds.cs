/// <summary>
/// Holds 28 achievement identifiers as compile-time string constants, each pairing a member name
/// with the ID string it stands for. Twenty-four form a grid of six ranks (beginner, intermediate,
/// expert, master, hunter, rocket_master) across four nations, and the rest are two armouredcar
/// entries and two attendance entries. The members are not sorted or grouped in declaration order,
/// so look a name up rather than relying on position. Because they are const, every caller compiles
/// the string into its own code, so changing a value takes effect only after those callers are
/// rebuilt.
/// </summary>
public static class GPGSIds
{
    public const string achievement_intermediate__germany = "ACHIEVEMENT_ID_INTERMEDIATE_GERMANY";
    public const string achievement_expert__ussr = "ACHIEVEMENT_ID_EXPERT_USSR";
    public const string achievement_master__uk = "ACHIEVEMENT_ID_MASTER_UK";
    public const string achievement_expert__germany = "ACHIEVEMENT_ID_EXPERT_GERMANY";
    public const string achievement_master__ussr = "ACHIEVEMENT_ID_MASTER_USSR";
    public const string achievement_armouredcar__uk = "ACHIEVEMENT_ID_ARMOUREDCAR_UK";
    public const string achievement_attendance_ii = "ACHIEVEMENT_ID_ATTENDANCE_II";
    public const string achievement_hunter__germany = "ACHIEVEMENT_ID_HUNTER_GERMANY";
    public const string achievement_master__usa = "ACHIEVEMENT_ID_MASTER_USA";
    public const string achievement_hunter__ussr = "ACHIEVEMENT_ID_HUNTER_USSR";
    public const string achievement_rocket_master__germany = "ACHIEVEMENT_ID_ROCKET_MASTER_GERMANY";
    public const string achievement_attendance_i = "ACHIEVEMENT_ID_ATTENDANCE_I";
    public const string achievement_expert__usa = "ACHIEVEMENT_ID_EXPERT_USA";
    public const string achievement_beginner__uk = "ACHIEVEMENT_ID_BEGINNER_UK";
    public const string achievement_hunter__uk = "ACHIEVEMENT_ID_HUNTER_UK";
    public const string achievement_rocket_master__uk = "ACHIEVEMENT_ID_ROCKET_MASTER_UK";
    public const string achievement_intermediate__usa = "ACHIEVEMENT_ID_INTERMEDIATE_USA";
    public const string achievement_beginner__germany = "ACHIEVEMENT_ID_BEGINNER_GERMANY";
    public const string achievement_intermediate__ussr = "ACHIEVEMENT_ID_INTERMEDIATE_USSR";
    public const string achievement_armouredcar__germany = "ACHIEVEMENT_ID_ARMOUREDCAR_GERMANY";
    public const string achievement_expert__uk = "ACHIEVEMENT_ID_EXPERT_UK";
    public const string achievement_rocket_master__usa = "ACHIEVEMENT_ID_ROCKET_MASTER_USA";
    public const string achievement_rocket_master__ussr = "ACHIEVEMENT_ID_ROCKET_MASTER_USSR";
    public const string achievement_beginner__ussr = "ACHIEVEMENT_ID_BEGINNER_USSR";
    public const string achievement_beginner__usa = "ACHIEVEMENT_ID_BEGINNER_USA";
    public const string achievement_hunter__usa = "ACHIEVEMENT_ID_HUNTER_USA";
    public const string achievement_intermediate__uk = "ACHIEVEMENT_ID_INTERMEDIATE_UK";
    public const string achievement_master__germany = "ACHIEVEMENT_ID_MASTER_GERMANY";
}
