/// <summary>
/// Kill and death counts held in a mutable struct, so each copy keeps its own counts.
/// </summary>
public struct UnitStatistics
{
    public int kill;
    public int death;
}
