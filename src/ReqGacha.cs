/// <summary>
/// Body of /user/gacha.php for unit cards; PostCommand sends the public properties.
/// </summary>
public class ReqGacha
{
    public string type { get; private set; }
    public string kind { get; private set; }
    public int count { get; private set; }

    public ReqGacha(string type, string kind, int count)
    {
        this.type = type;
        this.kind = kind;
        this.count = count;
    }
}
