/// <summary>
/// Sizes S, M and L take values 0 to 2; ALL sits apart at 10.
/// </summary>
public enum EQUIP_SIZE
{
    S,M,L,
    ALL = 10,
}
