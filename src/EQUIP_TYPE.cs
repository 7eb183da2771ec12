/// <summary>
/// Slot types 0 to 3 are counted by _EQUIP_MAX (4), so loops to it skip PROMOTER at 10.
/// </summary>
public enum EQUIP_TYPE : int
{
    ARMOR,
    SUSPENSION,
    TURRET,
    RELOADER,
    _EQUIP_MAX = RELOADER + 1,

    PROMOTER = 10,
}
