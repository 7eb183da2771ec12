using System;
using Xunit;

public class LobbyRulesTests : GameTest
{
    public LobbyRulesTests()
    {
        Wait(3);
    }

    [Theory]
    [InlineData("Asia/Seoul", -60, true)]
    [InlineData("America/Los_Angeles", 60, false)]
    public void Rule_RankingCheck_OncePerUtcDayInAnyTimeZone(string zone, int fromMidnight, bool checks)
    {
        string tz = Environment.GetEnvironmentVariable("TZ");
        try
        {
            Environment.SetEnvironmentVariable("TZ", zone);
            TimeZoneInfo.ClearCachedData();
            int last = (int)(DateTime.UtcNow.Date - new DateTime(1970, 1, 1)).TotalSeconds + fromMidnight;
            Global.userData.lastRankingCheck = last;
            T1NetworkManager.instance.LoginFast();
            Wait(1);
            Assert.Equal(checks, Global.userData.lastRankingCheck != last);
        }
        finally
        {
            Environment.SetEnvironmentVariable("TZ", tz);
            TimeZoneInfo.ClearCachedData();
        }
    }
}
