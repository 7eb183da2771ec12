using UnityEngine;
using Xunit;

public class LaunchTests : GameTest
{
    [Fact]
    public void Launch_LoadsTablesSignsInAndLogsIn()
    {
        Wait(3);
        Assert.NotEmpty(Global.desc.stat);
        Assert.False(string.IsNullOrEmpty(Global.userData.token));
        Assert.Equal(Global.userData.token, Gateway.Server.Account["TOKEN"].ToString());
        Assert.Contains("\"token\"", PlayerPrefs.GetString("data"));
        NoErrors();
    }
}
