/*
 * Lists the card shop offers from user data as ShopUnitCard children of contents and updates a
 * countdown to the shop's refresh once per second. Enabling the popup rebuilds the list from
 * current data and posts a refresh request, and OnCardShopChanged rebuilds it again.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupCardShop : UIPopup
{
    public GameObject contents;
    public Text timeLeft;

    void Start()
    {
        InvokeRepeating("UpdateTime", 1.0f, 1.0f);
    }
    void OnEnable()
    {
        base.OnEnable();
        Refresh();
        T1NetworkManager.PostCommand("/user/cardshop_request.php", new ReqCardShopRefresh(0));
    }
    void UpdateTime()
    {
        if (Global.userData.cardshop.Count > 0)
        {
            try
            {
                // The end time is the first offer's rtime plus CARDSHOP_TIME seconds; the
                // remaining time against UTC now is shown by its hours, minutes and seconds
                // components.
                System.DateTime dt = System.DateTime.Parse(Global.userData.cardshop[0].rtime);
                System.DateTime endTime = dt.Add(System.TimeSpan.FromSeconds(Global.userData.constants.CARDSHOP_TIME));
                System.TimeSpan ts = (endTime - System.DateTime.UtcNow);

                timeLeft.text = string.Format("{0:D2}:{1:D2}:{2:D2}", ts.Hours, ts.Minutes, ts.Seconds);
            }
            catch(System.Exception )
            {
                // An unparsable time shows N/A, and with no offers the text is left unchanged.
                timeLeft.text = string.Format("N/A");
            }
        }
    }
    void OnCardShopChanged()
    {
        Refresh();
    }
    void Clear()
    {
		// Every child is destroyed, so each refresh starts from an empty list.
		foreach(Transform child in contents.transform)
		{
			Destroy(child.gameObject);
		}
    }
    void Refresh()
    {
        Clear();

        GameObject go = PrefabHolder.instance.GetPrefab("ShopUnitCard");        
        Vector2 cardSize = PrefabHolder.instance.GetPrefab("UnitCard").GetComponent<RectTransform>().sizeDelta;
        if (Global.userData == null)
        {
            return;
        }

        foreach (RESPONSE_CARD_SHOP card in Global.userData.cardshop)
        {
            GameObject c = Instantiate(go);
            ShopUnitCard uc = c.GetComponentInChildren<ShopUnitCard>();
            uc.Setup(card);

            c.transform.SetParent(contents.transform, false);            
        }
    }
}
