using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One card-shop offer: the unit card with its count and the price; its buy button calls OnBuy.
/// </summary>
public class ShopUnitCard : MonoBehaviour
{
    public Text price;

    long seq;

    public void Setup(RESPONSE_CARD_SHOP card)
    {
        seq = card.seq;
        UnitCard unitCard = GetComponentInChildren<UnitCard>(true);
        unitCard.Setup(card.unit_id, false);
        unitCard.SetupCustomCount(card.count);
        price.text = card.price.ToString();
    }

    public void OnBuy()
    {
        T1NetworkManager.PostCommand("/user/cardshop_buy.php", new { seq });
    }
}
