/// <summary>
/// Six consumable products, named by gem amount from gem10 to gem1000.
/// </summary>
public enum CONSUMABLE_PRODUCTS
{
    gem10,
    gem50,
    gem100,
    gem200,
    gem500,
    gem1000,
}
