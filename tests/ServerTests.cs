/*
 * Tests of the network side of a match and of the lobby: death and continue, reconnect tickets,
 * result rewards, failed connections, disconnects, and how the lobby reads the server list.
 * Tickets are made by encrypting the JSON of a ReconnectInfo with KEY, so tests can build fresh,
 * expired or altered ones. LobbyReading registers the web reply with WebHost before reloading
 * scene 0, so the menu reads it as it starts. DedicatedServerTests pass true to the harness and
 * start a server that listens for other players.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class ServerTests : GameTest
{
    const string KEY = "RECONNECT_KEY_PLACEHOLDER_32CHAR";
    // The start of the server-list host that UIMainMenu.QueryServer asks.
    const string SERVERS = "https://t1.";

    // The server's own damage path, from another tank, once the spawn protection is over.
    static void Kill(GameObject me)
    {
        Wait(5);
        // The killer is the first tank that is not me, and 100000 is more damage than any unit has
        // health.
        var killer = GameManager.m_Tanks.Select(t => t.m_Instance).First(t => t != me);
        me.GetComponent<TankHealth>().Damage(killer, 100000);
    }

    static string[] Messages()
    {
        // Only MessageBox popups that still exist and are active count; the b check relies on
        // Unity's object-to-bool conversion, which is false for destroyed objects.
        return UIPopup.popupList.OfType<MessageBox>().Where(b => b && b.gameObject.activeInHierarchy)
            .Select(b => b.transform.Find("Text").GetComponent<Text>().text).ToArray();
    }


    /// <summary>
    /// The ticket is the JSON of the info, encrypted with KEY, as tests assign it to
    /// TankSetup.continueTicket.
    /// </summary>
    static string Ticket(GameManager.ReconnectInfo info) { return Crypt.Encrypt(JsonConvert.SerializeObject(info), KEY); }

    // A lobby whose server-list page answers this text with this HTTP status.
    static UIMainMenu LobbyReading(string page, long status = 200)
    {
        WebHost.Register(SERVERS, c => new WebReply { Status = status, Text = page });
        SceneManager.LoadScene(0);
        Wait(0.1f);
        return Live<UIMainMenu>();
    }

    // A lobby that reads this server list.
    static UIMainMenu LobbyWith(params string[] servers) { return LobbyReading(JsonConvert.SerializeObject(servers)); }

    [Fact]
    public void Job31_DeathContinue_RejoinsWithTicketState()
    {
        var me = StartSolo();
        // The 300 exp gained before death must survive the continue.
        me.GetComponent<TankExp>().GainExp(300);
        Kill(me);
        Wait(0.1f);
        Assert.True(Find("UI/PopupResult").activeSelf);
        // Waiting 6.1 s after the result popup brings up the continue popup and its countdown.
        Wait(6.1f);
        Find("UI/PopupContinue/Countdown");
        Click("UI/PopupContinue/Continue");
        Wait(1.5f);
        var again = GameManager.GetMyObject();
        Assert.NotNull(again);
        Assert.Equal(300, again.GetComponent<TankExp>().Exp);
        // The rejoined tank has half of its unit's HP, and the continue ticket has been used up.
        Assert.Equal(again.GetComponent<TankSetup>().desc.HP * 0.5f, again.GetComponent<TankHealth>().m_CurrentHealth);
        Assert.Equal("", TankSetup.continueTicket);
        NoErrors();
    }

    [Fact]
    public void Job31_NoContinue_BacksToLobbyAfterCountdown()
    {
        var me = StartSolo();
        Kill(me);
        // 12.5 s without a click runs past the countdowns; the game then returns to the lobby,
        // stops the server and records the death for unit 100.
        Wait(12.5f);
        Assert.Equal("lobby", SceneManager.GetActiveScene().name);
        Assert.False(NetworkServer.active);
        Assert.Empty(GameManager.m_Tanks);
        Assert.Equal(1, Global.userData.unitStat[100].death);
        NoErrors();
    }

    [Fact]
    public void Job32_MigrateServerAll_TicketKeepsTankAndRejoinsOnline()
    {
        var me = StartSolo();
        var health = me.GetComponent<TankHealth>();
        // Gain(70) gives score 7, which the ticket must carry.
        health.Gain(70);
        GameManager.s_Instance.MigrateServerAll();
        var info = GameManager.s_Instance.GetReconnectInfo(TankSetup.reconnectTicket);
        Assert.Equal(100, info.id);
        Assert.Equal(7, info.score);
        Assert.Equal(health.m_CurrentHealth, info.health);
        Assert.Equal(me.transform.position.x, info.posx);
        Assert.False(info.isContinue);
        Wait(8.1f);
        Assert.Equal("lobby", SceneManager.GetActiveScene().name);
        Assert.Equal("127.0.0.1", NetworkManager.singleton.networkAddress);
        Assert.Contains(Str("ui.busy"), Messages());
    }

    [Fact]
    public void Job33_ResultPost_ShowsGainedGoldAndRewardCards()
    {
        var me = StartSolo();
        me.GetComponent<TankHealth>().Gain(1000);
        // Gold is read from the Gateway account before the death, so final is the amount the
        // result added.
        int gold = (int)Gateway.Server.Account["RESOURCE"]["gold_balance"];
        Kill(me);
        Wait(0.1f);
        int final = (int)Gateway.Server.Account["RESOURCE"]["gold_balance"] - gold;
        Assert.True(final >= 10);
        var result = Live<PopupResult>();
        // Gain(1000) shows as Score 100; the base gold is 10, and the final amount is at least
        // that.
        Assert.Equal("Score 100", result.Score.text);
        Assert.StartsWith("10 ", result.baseGold.text);
        Assert.StartsWith(final + " ", result.finalGold.text);
        Assert.Equal(gold + final, Global.userData.resource.gold_balance);
        Assert.Equal(10, result.rewardCards.GetComponentsInChildren<UnitCard>().Length);
        NoErrors();
    }

    [Fact]
    public void Job34_PlayOnline_UnreachableServerShowsBusy()
    {
        Wait(3);
        Click("UI/PopupRanking/Close");
        // With the default list the dropdown has Auto plus one server.
        Assert.Equal(new[] { "Auto", "Server1" }, Find("UI/MenuPanel/Server").GetComponent<Dropdown>().options.Select(o => o.text));
        Click("UI/MenuPanel/Online");
        Assert.True(Find("UI/PopupConnecting").activeSelf);
        Assert.Equal("127.0.0.1", NetworkManager.singleton.networkAddress);
        Assert.Equal(7778, NetworkManager.singleton.networkPort);
        // After 8.1 s of failed connection the connecting popup is gone and the busy message
        // shows.
        Wait(8.1f);
        Assert.Null(GameObject.Find("UI/PopupConnecting"));
        Assert.Contains(Str("ui.busy"), Messages());
        Assert.Equal("lobby", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void Job35_ServerDisconnect_UnspawnsOnlyTheDroppedPlayer()
    {
        var me = StartSolo();
        Assert.Equal(100, me.GetComponent<TankSetup>().m_PlayerNumber);
        int count = GameManager.m_Tanks.Count;
        // DisconnectZombies leaves the tank of a live connection in place.
        GameManager.DisconnectZombies();
        Assert.Equal(count, GameManager.m_Tanks.Count);
        // Disconnecting the player's connection removes exactly its tank from m_Tanks and
        // deactivates it.
        me.GetComponent<NetworkIdentity>().connectionToClient.Disconnect();
        Assert.Equal(count - 1, GameManager.m_Tanks.Count);
        Assert.DoesNotContain(GameManager.m_Tanks, t => t.m_Instance == me);
        Assert.False(me.activeSelf);
        NoErrors();
    }

    [Theory]
    [InlineData("fresh", true)]
    [InlineData("expired", false)]
    [InlineData("tampered", false)]
    [InlineData("rewritten", false)]
    [InlineData("empty", false)]
    public void ReconnectTicket_OnlyAFreshIntactTicketRestoresTheTank(string kind, bool restored)
    {
        Wait(3);
        Click("UI/PopupRanking/Close");
        var info = new GameManager.ReconnectInfo { id = 100, equips = new int[0], health = 50, exp = 30, score = 4 };
        // Fresh tickets are 110 s old and expired ones 121 s, so the age limit lies between these.
        info.timeStamp = Util.UnixTimeNow() - (kind == "expired" ? 121 : 110);
        var ticket = Convert.FromBase64String(Ticket(info));
        if (kind == "tampered")
            ticket[ticket.Length - 17] ^= 1;
        if (kind == "rewritten")
            ticket[0] ^= 0x20;
        TankSetup.continueTicket = kind == "empty" ? "" : Convert.ToBase64String(ticket);
        Click("UI/MenuPanel/Solo");
        Wait(1);
        var me = GameManager.GetMyObject();
        Assert.NotNull(me);
        // A restored tank keeps the ticket's 50 health and 30 exp; otherwise a new unit starts
        // with 300 health and 0 exp.
        Assert.Equal(restored ? 50 : 300, me.GetComponent<TankHealth>().m_CurrentHealth);
        Assert.Equal(restored ? 30 : 0, me.GetComponent<TankExp>().Exp);
        NoErrors();
    }

    [Theory]
    [InlineData("t1_44_127.0.0.1_7778_DEV", true, 0)]
    [InlineData("t1_43_127.0.0.1_7778_DEV,t1_45_127.0.0.1_7778_DEV,t1_46_127.0.0.1_7779_DEV", false, 2)]
    public void ServerList_OnlyThisMajorPlaysAndNewerAsksForUpdate(string list, bool online, int updates)
    {
        // Entries split on '_' into t1, a major version, address, port and zone. Only 44 makes
        // Online usable, each of 45 and 46 adds an update message, and 43 adds none.
        var menu = LobbyWith(list.Split(','));
        Assert.Equal(online, menu.onlineButton.interactable);
        Assert.Equal(updates, Messages().Count(m => m == Str("ui.update")));
    }

    [Fact]
    public void ServerList_AnErrorPageIsAskedAgain()
    {
        var menu = LobbyReading("<html>Bad Gateway</html>", 502);
        // A 502 page leaves Online disabled; once the reply is replaced, the menu asks again
        // within 5.1 s and enables it.
        Assert.False(menu.onlineButton.interactable);
        WebHost.Register(SERVERS, c => new WebReply { Text = "[\"t1_44_127.0.0.1_7778_DEV\"]" });
        Wait(5.1f);
        Assert.True(menu.onlineButton.interactable);
        NoErrors();
    }

    [Fact]
    public void ServerList_ChosenZoneConnectsToItsServer()
    {
        LobbyWith("t1_44_127.0.0.1_7001_EU", "t1_44_127.0.0.2_7002_US", "t1_44_127.0.0.3_7003_EU");
        var zones = Find("UI/MenuPanel/Server").GetComponent<Dropdown>();
        // Zones EU, US, EU give two entries, one per zone in the order they first appear.
        Assert.Equal(new[] { "Auto", "Server1", "Server2" }, zones.options.Select(o => o.text));
        zones.value = 2;
        // Index 2 is the US zone; Send calls the handler that the dropdown would call.
        Send("UI", "OnServerButtonChanged");
        Assert.Equal("US", Global.userData.lastZoneIdStr);
        Click("UI/MenuPanel/Online");
        Assert.Equal("127.0.0.2", NetworkManager.singleton.networkAddress);
        Assert.Equal(7002, NetworkManager.singleton.networkPort);
        Assert.Equal("Server2", UIMainMenu.currentServerString);
        // The saved zone keeps its index while the list still holds it, and falls back to Auto,
        // clearing the saved zone, once it doesn't.
        LobbyWith("t1_44_127.0.0.1_7001_EU", "t1_44_127.0.0.2_7002_US");
        Assert.Equal(2, Find("UI/MenuPanel/Server").GetComponent<Dropdown>().value);
        LobbyWith("t1_44_127.0.0.1_7001_EU");
        Assert.Equal(0, Find("UI/MenuPanel/Server").GetComponent<Dropdown>().value);
        Assert.Equal("", Global.userData.lastZoneIdStr);
    }

    [Fact]
    public void ServerList_AutoPicksTheZoneAnsweringPings()
    {
        // ZA has an empty address, so only ZB can answer pings.
        LobbyWith("t1_44__7001_ZA", "t1_44_127.0.0.1_7002_ZB");
        // Up to 40 rounds of 20 ms real time plus 0.5 s game time give the ping reply time to
        // arrive.
        for (int i = 0; i < 40 && UIMainMenu.bestZone != "ZB"; i++)
        {
            Thread.Sleep(20);
            Wait(0.5f);
        }
        Assert.Equal("ZB", UIMainMenu.bestZone);
        Assert.EndsWith("ms", Find("UI/MenuPanel/Server/Ping").GetComponent<Text>().text);
        Click("UI/MenuPanel/Online");
        Assert.Equal(7002, NetworkManager.singleton.networkPort);
        Assert.Equal("Server2", UIMainMenu.currentServerString);
    }
}

public class DedicatedServerTests : GameTest
{
    public DedicatedServerTests() : base(true) { }

    [Fact]
    public void Job35_DedicatedServer_ListensAndSpawnsAI()
    {
        T1NetworkManager.instance.StartServerSafely();
        Wait(1);
        Assert.True(NetworkServer.active);
        Assert.Equal(7778, NetworkServer.listenPort);
        Assert.Equal("match", SceneManager.GetActiveScene().name);
        // The server fills the match with 9 tanks, all moving AI and alive.
        Assert.Equal(9, GameManager.m_Tanks.Count);
        Assert.All(GameManager.m_Tanks, t => Assert.True(t.m_AI.AI_Move && t.m_Health.IsAlive));
        NoErrors();
    }

    [Fact]
    public void Job29_ItemSpawner_PickupExpiresAndComesBackOnADedicatedServer()
    {
        T1NetworkManager.instance.StartServerSafely();
        Wait(0.1f);
        var spawner = Live<ItemSpawner>();
        // The spawner is moved far away so no tank picks its item up.
        spawner.transform.position = new Vector3(5000, 0, 5000);
        spawner.itemId = 10000;
        spawner.interval = 1;
        Func<bool> shown = () => GameObject.Find(spawner.name + "_instance") != null;
        // Each pair holds the seconds to wait and whether the item exists. At interval 1 the item
        // appears within 1.5 s, is gone 20 s later, is back 3 s after that, then expires again.
        foreach (var (wait, expected) in new[] { (1.5f, true), (20f, false), (3f, true), (20f, false) })
        {
            Wait(wait);
            Assert.Equal(expected, shown());
        }
        NoErrors();
    }

    [Theory]
    [InlineData(1, 7779)]
    [InlineData(99, 7877)]
    [InlineData(100, 0)]
    public void StartServerSafely_SkipsPortsTakenOnThisMachine(int taken, int port)
    {
        // Opens UDP sockets on taken ports from 7778 up. One taken gives 7779 and 99 give 7877;
        // with 100 taken the server asks to quit.
        var sockets = Enumerable.Range(7778, taken).Select(p => new UdpClient(p)).ToList();
        T1NetworkManager.instance.StartServerSafely();
        // The wait is 0.1 s per taken port plus 0.5 s.
        Wait(taken * 0.1f + 0.5f);
        sockets.ForEach(s => s.Dispose());
        Assert.Equal(port == 0, Host.QuitRequested);
        if (port != 0)
            Assert.Equal(port, NetworkServer.listenPort);
    }
}
