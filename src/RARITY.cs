/// <summary>
/// Four rarity grades, numbered 0 to 3 in order, NA first.
/// </summary>
public enum RARITY
{
    NA,
    N,
    R,
    SR,
}
