using System;
using System.Globalization;

/// <summary>
/// Badge with the free equipment boxes or free unit cards left.
/// </summary>
public class UIFreeCount : UICountLabel
{
    public enum RESOURCE_TYPE { equip, unit }

    public RESOURCE_TYPE type;

    public override int GetCount()
    {
        RESPONSE_RESOURCE resource = Global.userData.resource;
        return type == RESOURCE_TYPE.equip ? resource.freebox : resource.freecard;
    }

    /// <summary>
    /// Seconds until the count reaches FREEBOX_MAX, one more each FREEBOX_FILLTIME seconds from
    /// the stored time (UTC); 0 when full. Example: 1 of 3 with 14400 s fill time, stored 1000 s
    /// ago, gives 2 * 14400 - 1000 = 27800.
    /// </summary>
    public static int GetFreeboxFullRemainSeconds(RESOURCE_TYPE type)
    {
        RESPONSE_RESOURCE resource = Global.userData.resource;
        RESPONSE_CONST constants = Global.userData.constants;
        int count = type == RESOURCE_TYPE.equip ? resource.freebox : resource.freecard;
        string time = type == RESOURCE_TYPE.equip ? resource.freebox_time : resource.freecard_time;
        DateTime from;
        if (count >= constants.FREEBOX_MAX ||
            !DateTime.TryParse(time, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out from))
            return 0;

        double remain = (constants.FREEBOX_MAX - count) * constants.FREEBOX_FILLTIME - (DateTime.UtcNow - from).TotalSeconds;
        return Math.Max(0, (int)Math.Ceiling(remain));
    }
}
