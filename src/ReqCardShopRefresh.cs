/// <summary>
/// Body of /user/cardshop_request.php; PostCommand sends the public properties.
/// </summary>
public class ReqCardShopRefresh
{
    public int refresh { get; private set; }

    public ReqCardShopRefresh(int refresh)
    {
        this.refresh = refresh;
    }
}
