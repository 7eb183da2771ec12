/*
 * Extensions giving each RARITY a display colour and card exp; R and SR have their own values,
 * every other rarity takes the default.
 */
using UnityEngine;

static class RARITYExtension
{
    public static Color ToColor(this RARITY rarity)
    {
        var color = new Color();
        switch (rarity)
        {
            case RARITY.R:
                ColorUtility.TryParseHtmlString("#FFBF4BFF", out color);
                break;
            case RARITY.SR:
                ColorUtility.TryParseHtmlString("#FF5CFBFF", out color);
                break;
            default:
                ColorUtility.TryParseHtmlString("#94C1FFFF", out color);
                break;
        }
        return color;
    }

    public static int ToExp(this RARITY rarity)
    {
        switch (rarity)
        {
            case RARITY.R: return GameConst.CARD_EXP_R;
            case RARITY.SR: return GameConst.CARD_EXP_SR;
            default: return GameConst.CARD_EXP_N;
        }
    }
}
