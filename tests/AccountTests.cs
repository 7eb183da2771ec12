/*
 * Drives the simulated game through launch, sign-in, guest, fast and offline login, settings,
 * achievements, reminders and stat download, then checks saved player data, mixer levels, UI
 * labels and gateway traffic. Most tests first advance simulated time with Wait so that startup
 * work has finished before they act. Spy wraps one gateway route so a test can record its requests
 * and optionally rewrite the replies. Edit rewrites a JSON reply in place, and Reply builds a
 * response that is fed straight into ProcessResponse. A few tests call pure helpers directly: the
 * int-array wire format and predictive aiming.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GooglePlayGames;
using Newtonsoft.Json.Linq;
using Assets.SimpleAndroidNotifications;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class AccountTests : GameTest
{
    /// <summary>
    /// Route key of the gateway's base handler in WebHost; Spy looks this key up and registers each
    /// spied path under it.
    /// </summary>
    const string GW = "https://gateway.example";



    /// <summary>
    /// Fails the test when GetFloat reports that the parameter is not exposed, so a renamed
    /// parameter fails loudly instead of reading as 0.
    /// </summary>
    static float Mixer(string name)
    {
        float v;
        Assert.True(App.instance.mixer.GetFloat(name, out v));
        return v;
    }

    /// <summary>
    /// Returns the live MessageBox whose Text child shows the localized string for id, or null if
    /// there is none. A box without a Text child makes the lookup throw.
    /// </summary>
    static MessageBox Message(string id)
    {
        return UnityEngine.Object.FindObjectsOfType<MessageBox>().FirstOrDefault(b => b.transform.Find("Text").GetComponent<Text>().text == Str(id));
    }

    /// <summary>Records the gateway calls to path; edit may change the gateway's reply (or make its own).</summary>
    static List<WebCall> Spy(string path, Func<WebCall, WebReply, WebReply> edit = null)
    {
        // Reads the private static handler table by reflection to get the gateway handler that is
        // current now; that handler must already be registered, or the indexer throws. The wrapper
        // keeps this handler, so a spied path is still answered by the gateway, with only the
        // recording and the optional edit added.
        var handlers = (Dictionary<string, Func<WebCall, WebReply>>)typeof(WebHost).GetField("handlers", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        var gateway = handlers[GW];
        var calls = new List<WebCall>();
        WebHost.Register(GW + path, c =>
        {
            calls.Add(c);
            var reply = gateway(c);
            return edit == null ? reply : edit(c, reply);
        });
        return calls;
    }

    /// <summary>
    /// Parses the reply body as JSON, applies the change and writes the body back into the same
    /// reply object, so it can serve directly as Spy's edit. A body that is not JSON makes Parse
    /// throw.
    /// </summary>
    static WebReply Edit(WebReply reply, Action<JObject> change)
    {
        var json = JObject.Parse(reply.Text);
        change(json);
        reply.Text = json.ToString();
        return reply;
    }

    /// <summary>
    /// Builds a response with the given errno and gold balance, so ProcessResponse can be exercised
    /// without a gateway round trip.
    /// </summary>
    static T1NetworkManager.WebResponseType Reply(int errno, int gold)
    {
        return new T1NetworkManager.WebResponseType { errno = errno, errmsg = "e", RESOURCE = new RESPONSE_RESOURCE { gold_balance = gold } };
    }

    [Fact]
    public void Job01_Launch_NewGuestProfileMixerMusicAndSignIn()
    {
        Assert.NotEmpty(Global.desc.stat);
        Assert.StartsWith("guest", Global.userData.lastUserName);
        Assert.Contains(Global.userData.lastUserName, PlayerPrefs.GetString("data"));
        // Default mixer levels right after launch: SFX 0, driving -10, music -12.
        Assert.Equal(0f, Mixer("VolumeSFX"));
        Assert.Equal(-10f, Mixer("VolumeDriving"));
        Assert.Equal(-12f, Mixer("VolumeMusic"));
        Assert.True(Social.localUser.authenticated);
        var music = App.instance.GetComponent<AudioSource>();
        // Music is silent at launch and must be playing after three seconds of simulated time.
        Assert.False(music.isPlaying);
        Wait(3);
        Assert.True(music.isPlaying);
        Assert.Equal(Gateway.Server.Account["TOKEN"].ToString(), Global.userData.token);
        NoErrors();
    }

    [Fact]
    public void Job02_SignInLogin_AppliesAccountSyncsAndDownloadsStats()
    {
        // One second is enough for the sign-in reply and the stat file to be applied. Two seconds
        // later the login popup must have closed.
        Wait(1);
        Assert.Equal("Player", Gateway.Server.Account["NAME"].ToString());
        Assert.Equal("10001", Global.userData.uid);
        Assert.Equal(50000, Global.userData.resource.gold_balance);
        Assert.Equal("local-player", Global.userData.lastUserId);
        Assert.Equal(Str("ui.login_complete"), Label("UI/PopupLogin/Status"));
        Assert.True(Find("UI/MenuPanel/Inventory").GetComponent<Button>().interactable);
        Assert.NotEmpty(Global.userData.lastDataModified);
        Assert.True(File.Exists(Path.Combine(dataPath, "stat.json")));
        Wait(2);
        Assert.Null(GameObject.Find("UI/PopupLogin"));
        NoErrors();
    }

    [Fact]
    public void Job03_GuestLogin_PostsDeviceAndName()
    {
        // The relaunch happens with no platform account, so login has to go through the Guest
        // button.
        Launch(() => PlayGamesLocalUser.NoAccount = true);
        string name = Global.userData.lastUserName;
        var guest = Spy("/user/login_guest.php");
        Click("UI/PopupLogin/Guest");
        Wait(1);
        Assert.Equal("10002", Global.userData.uid);
        // Exactly one guest request must be sent, and its form carries the device model, the
        // device id and the stored guest name.
        var form = guest.Single().Form;
        Assert.Equal(SystemInfo.deviceModel, form["deviceModel"]);
        Assert.Equal(SystemInfo.deviceUniqueIdentifier, form["deviceUniqueIdentifier"]);
        Assert.Equal(name, form["lastUserName"]);
        Assert.Equal(Gateway.Server.Account["TOKEN"].ToString(), Global.userData.token);
        NoErrors();
    }

    [Fact]
    public void Job04_FastLogin_SavedTokenAtNextStart()
    {
        Wait(3);
        // The first run's uid and token are kept here. The relaunch must send both in a single
        // fast-login form, hide the Guest button and never show the login-required box.
        string uid = Global.userData.uid, token = Global.userData.token;
        List<WebCall> fast = null;
        Launch(() => fast = Spy("/user/login_fast.php"));
        Assert.False(Find("UI/PopupLogin").transform.Find("Guest").gameObject.activeSelf);
        Wait(3);
        Assert.Equal(uid, fast.Single().Form["uid"]);
        Assert.Equal(token, fast.Single().Form["token"]);
        Assert.Equal(uid, Global.userData.uid);
        Assert.Null(Message("ui.login_required"));
        NoErrors();
    }

    [Fact]
    public void Job05_Offline_LoginButtonsOffAndOfflinePlay()
    {
        Wait(3);
        // With no network, both login buttons are disabled. Choosing Offline shows the offline
        // status, hides the popup after three seconds and leaves the network login flag false.
        Launch(() => Application.internetReachability = NetworkReachability.NotReachable);
        var login = Find("UI/PopupLogin").GetComponent<PopupLogin>();
        Assert.False(login.loginButton.interactable);
        Assert.False(login.guestButton.interactable);
        Click("UI/PopupLogin/Offline");
        Assert.Equal(Str("ui.offline"), login.statusText.text);
        Wait(3);
        Assert.False(login.gameObject.activeSelf);
        Assert.False(T1NetworkManager.t1logined);
        NoErrors();
    }

    [Fact]
    public void Job06_ErrorReply_DataAppliedCompletionWithheldLoginRequired()
    {
        Wait(3);
        // The fast-login reply is rewritten to errno 1000 with 777 gold. The gold is still applied
        // and saved, but the stat download is never requested and the login-required box appears.
        Spy("/user/login_fast.php", (c, r) => Edit(r, j => { j["errno"] = 1000; j["RESOURCE"]["gold_balance"] = 777; }));
        var stats = Spy("/data/stat.json.bz2");
        Live<UIMainMenu>().popupLogin.OnLogin();
        Wait(1);
        Assert.Equal(777, Global.userData.resource.gold_balance);
        Assert.Contains("\"gold_balance\":777", PlayerPrefs.GetString("data"));
        Assert.Empty(stats);
        Assert.NotNull(Message("ui.login_required"));
    }

    [Fact]
    public void Job21_Achievements_AttendanceNotifiesAndListShowsProgress()
    {
        Wait(1.5f);
        // Both attendance achievements count their first step within 1.5 seconds, and a notice
        // shows the first one's name.
        Assert.Equal(1, Global.userData.achievements["achievement_attendance_i"]);
        Assert.Equal(1, Global.userData.achievements["achievement_attendance_ii"]);
        var notify = Live<UIAchievement>();
        Assert.StartsWith(Str("acname.achievement_attendance_i"), notify.description.text);
        Wait(3);
        Click("UI/MenuPanel/Achievement");
        Wait(1);
        var rows = Find("UI/PopupAchievement/Content").GetComponentsInChildren<UIAchievement>();
        Assert.Equal(Global.desc.achievement.Length, rows.Length);
        var row = rows.Single(r => r.description.text.StartsWith(Str("acname.achievement_attendance_i")));
        Assert.Equal(1f / 7, row.progress.value, 4);
        Assert.False(row.unlockedMark.activeSelf);
        NoErrors();
    }

    [Fact]
    public void Job22_Settings_SavedAppliedLanguageAndLoginState()
    {
        Wait(3);
        Click("UI/MenuPanel/Settings");
        Wait(1);
        Assert.Equal("Settings", Label("UI/PopupSettings/Title"));
        var set = Live<PopupSettings>();
        Assert.True(set.toggleSound.isOn);
        Assert.Equal("Connected", Label("UI/PopupSettings/Login/Label"));
        Assert.True(set.Login.transform.Find("On").gameObject.activeSelf);

        // Click returns true when the toggle took the click. Turning sound and music off drops all
        // three mixer levels to -80, and the three settings are saved as false, adjacent and in
        // this order.
        Assert.True(set.toggleSound.Click());
        Assert.True(set.toggleMusic.Click());
        Assert.True(set.toggleAutoTarget.Click());
        Assert.Equal(-80f, Mixer("VolumeSFX"));
        Assert.Equal(-80f, Mixer("VolumeDriving"));
        Assert.Equal(-80f, Mixer("VolumeMusic"));
        Assert.Contains("\"settingSound\":false,\"settingMusic\":false,\"settingAutoTarget\":false", PlayerPrefs.GetString("data"));

        // Picking the Korean entry stores and saves the language code KR, and it relabels both the
        // open popup and the main menu.
        Assert.True(set.dropdownLanguage.Pick("한국어"));
        Assert.Equal("KR", Global.userData.settingLanguage);
        Assert.Contains("\"settingLanguage\":\"KR\"", PlayerPrefs.GetString("data"));
        Assert.Equal("설정", Label("UI/PopupSettings/Title"));
        Assert.Equal("솔로", Label("UI/MenuPanel/Solo/Text"));
        NoErrors();
    }

    [Fact]
    public void Job23_FreeBoxReminder_ScheduledWhenAwayCancelledOnReturn()
    {
        Wait(3);
        // Leaving the app before the free box is claimed schedules nothing. After a claim leaves
        // freebox at 2, returning and then leaving again schedules exactly one full-box reminder.
        Host.Focus(false);
        Assert.Empty(NotificationManager.scheduled);
        Click("UI/MenuPanel/Inventory");
        Wait(1);
        Click("UI/PopupInventory/Free");
        Wait(1);
        Assert.Equal(2, Global.userData.resource.freebox);
        Host.Focus(true);
        Assert.Empty(NotificationManager.scheduled);
        Host.Focus(false);
        var note = NotificationManager.scheduled.Single();
        Assert.Equal(Str("ui.notification_full"), note.Message);
        // The delay must fall between 14390 and 14400 seconds, which allows for the few seconds of
        // simulated time already spent.
        Assert.InRange(note.Delay.TotalSeconds, 14390, 14400);
        Host.Focus(true);
        Host.Quit();
        // Quitting after the return still leaves exactly one reminder scheduled.
        Assert.Single(NotificationManager.scheduled);
    }

    [Fact]
    public void Job24_StatDownload_FullThenNotModifiedFromStoredCopy()
    {
        Wait(3);
        string modified = Global.userData.lastDataModified;
        Assert.NotEmpty(modified);
        string stored = Path.Combine(dataPath, "stat.json");
        var json = JObject.Parse(File.ReadAllText(stored));
        // The stored copy is altered to use the name Stored. Seeing that name after a new login
        // shows that the stats came from the stored file, and the request must have carried the
        // saved date in If-Modified-Since.
        json["stat"][0]["name"] = "Stored";
        File.WriteAllText(stored, json.ToString());
        var stats = Spy("/data/stat.json.bz2");
        Live<UIMainMenu>().popupLogin.OnLogin();
        Wait(1);
        Assert.Equal(modified, stats.Single().Headers["If-Modified-Since"]);
        Assert.Equal("Stored", Global.desc.stat[0].name);
        NoErrors();
    }

    [Fact]
    public void Job24_StatDownload_BadBodyClearsDate()
    {
        Wait(3);
        // This reply bypasses the gateway and returns a body that is not bzip2, along with a
        // Last-Modified header. The saved date must be cleared and persisted as empty, while the
        // stats loaded earlier stay in place.
        Spy("/data/stat.json.bz2", (c, r) => new WebReply { Text = "not bzip2", Headers = { ["Last-Modified"] = "x" } });
        Live<UIMainMenu>().popupLogin.OnLogin();
        Wait(1);
        Assert.Equal(string.Empty, Global.userData.lastDataModified);
        Assert.Contains("\"lastDataModified\":\"\"", PlayerPrefs.GetString("data"));
        Assert.NotEmpty(Global.desc.stat);
    }

    [Fact]
    public void Job25_VersionLabel_FromBuildNumber()
    {
        Assert.Equal("ver. 1.0.1 2025-01-01", Label("UI/MenuPanel/Version"));
    }

    [Fact]
    public void Job26_ScreenshotShare_CaptureButtonSavesScreenshot()
    {
        Click("UI/MenuPanel/Capture");
        // A single capture click must save exactly one screenshot through the NativeShare
        // component on the App object.
        Assert.Equal(1, App.instance.GetComponent<NativeShare>().screenshotCount);
    }

    [Fact]
    public void Job36_IntArrayWireFormat_RoundTrip()
    {
        // The values cover zero, small and large positives, both ends of the int range and
        // negative numbers. The null array written after them reads back as an empty array, not
        // null.
        int[] values = { 0, 1, 127, 128, 300, 70000, int.MaxValue, -1, int.MinValue };
        var writer = new NetworkWriter();
        Unity.GeneratedNetworkCode._WriteArrayInt32_None(writer, values);
        Unity.GeneratedNetworkCode._WriteArrayInt32_None(writer, null);
        var reader = new NetworkReader(writer.ToArray());
        Assert.Equal(values, Unity.GeneratedNetworkCode._ReadArrayInt32_None(reader));
        Assert.Empty(Unity.GeneratedNetworkCode._ReadArrayInt32_None(reader));
    }

    [Fact]
    public void Job37_PredictiveAim_VelocityMeetsMovingTarget()
    {
        // The target sits at (20,0,10) from the muzzle and moves at (3,0,-4). The shot must have
        // speed 20, and in the target's frame (v - tv) it must point straight at the target: the
        // cross product with the line to the target is zero and the dot product is positive.
        Vector3 muzzle = new Vector3(1, 0, 2), target = new Vector3(21, 0, 12), tv = new Vector3(3, 0, -4);
        Vector3 v;
        Assert.True(GameUtilities.PredictiveAim(muzzle, 20f, target, tv, 0f, out v));
        Assert.Equal(20f, v.magnitude, 3);
        Vector3 toTarget = target - muzzle, rel = v - tv;
        Assert.Equal(0f, Vector3.Cross(rel, toTarget).magnitude, 2);
        Assert.True(Vector3.Dot(rel, toTarget) > 0);
    }

    [Fact]
    public void Rule_PredictiveAim_EqualSpeedNoSolutionAndGravity()
    {
        Vector3 v;
        // Here the projectile and the target both move at speed 20. The answer v = (12,0,16) gives
        // a relative velocity of (24,0,0), straight at the target, so the target is met after
        // 10/24 s.
        Assert.True(GameUtilities.PredictiveAim(Vector3.zero, 20f, new Vector3(10, 0, 0), new Vector3(-12, 0, 16), 0f, out v));
        Assert.Equal(12f, v.x, 3);
        Assert.Equal(16f, v.z, 3);
        // A speed-5 shot cannot catch a target fleeing at 20, so the call returns false, yet it
        // still fills v with a vector of speed 5.
        Assert.False(GameUtilities.PredictiveAim(Vector3.zero, 5f, new Vector3(10, 0, 0), new Vector3(20, 0, 0), 0f, out v));
        Assert.Equal(5f, v.magnitude, 3);
        // With gravity 9.8 and a still target 20 away, the flight takes 1 s at 20 horizontally.
        // The upward component is then 0.5 × 9.8 × 1² / 1 = 4.9, added on top of the horizontal
        // speed.
        Assert.True(GameUtilities.PredictiveAim(Vector3.zero, 20f, new Vector3(20, 0, 0), Vector3.zero, 9.8f, out v));
        Assert.Equal(20f, v.x, 3);
        Assert.Equal(4.9f, v.y, 3);
    }

    [Fact]
    public void Rule_ProcessResponse_InventoryReplacesEquipsAndCompletesLast()
    {
        Wait(3);
        bool done = false;
        var response = Reply(0, 5);
        // EQUIPS and INVENTORY carry the same item as seq 1 and seq 2, and only seq 2 ends up in
        // the inventory. The completion callback runs before ProcessResponse returns and must
        // already see 5 gold and seq 2 in the saved data, so the data is applied and saved before
        // completion.
        response.EQUIPS = new List<RESPONSE_EQUIPMENT> { new RESPONSE_EQUIPMENT { seq = 1, eid = Global.desc.equip[0].id } };
        response.INVENTORY = new List<RESPONSE_EQUIPMENT> { new RESPONSE_EQUIPMENT { seq = 2, eid = Global.desc.equip[0].id } };
        T1NetworkManager.instance.ProcessResponse(() => done = Global.userData.resource.gold_balance == 5 && PlayerPrefs.GetString("data").Contains("\"seq\":2"), response);
        Assert.Equal(2, Global.userData.inventory.Single().seq);
        Assert.True(done);
    }

    [Theory]
    [InlineData(0, true)]
    [InlineData(1100, false)]
    public void Rule_Errno_DataAlwaysAppliedCompletionOnlyOnZero(int errno, bool completes)
    {
        Wait(3);
        bool done = false;
        // The 321 gold is applied for both errno values, but completion runs only for 0. Errno
        // 1100, unlike 1000 in the login test, raises no login-required box.
        T1NetworkManager.instance.ProcessResponse(() => done = true, Reply(errno, 321));
        Assert.Equal(321, Global.userData.resource.gold_balance);
        Assert.Equal(completes, done);
        Assert.Null(Message("ui.login_required"));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Rule_UidSwitch_AskedFirstThenAppliedAndFastLogin(bool ok)
    {
        Wait(3);
        // The server account now answers with uid 20002 and 42 gold. After Connect the player is
        // asked whether to load that game, and until then the local uid stays 10001.
        Gateway.Server.Account["UID"] = "20002";
        Gateway.Server.Account["RESOURCE"]["gold_balance"] = 42;
        var fast = Spy("/user/login_fast.php");
        PopupLogin.Connect();
        Wait(1);
        var box = Message("ui.load_game");
        Assert.NotNull(box);
        Assert.Equal("10001", Global.userData.uid);
        // OK switches to the server account and sends one fast login. Cancel keeps uid 10001 with
        // 50000 gold and sends no fast login.
        Assert.True(box.transform.Find(ok ? "OK" : "Cancel").GetComponent<Button>().Click());
        Wait(1);
        Assert.Equal(ok ? "20002" : "10001", Global.userData.uid);
        Assert.Equal(ok ? 42 : 50000, Global.userData.resource.gold_balance);
        Assert.Equal(ok ? 1 : 0, fast.Count);
        Assert.Null(Message("ui.login_required"));
    }

    [Fact]
    public void Rule_Achievement_StepsCountToUnlockNotifyOnceAndReport()
    {
        Wait(6);
        const string name = "achievement_beginner__uk";
        var service = PlayGamesPlatform.Instance.GetAchievement(GPGSIds.achievement_beginner__uk);
        // Four steps leave the achievement locked with no notice. The fifth step unlocks it, and
        // one notice is showing 0.1 s later.
        for (int i = 1; i <= 4; i++)
            AchievementManager.DoAchievement(name);
        Assert.Equal(4, Global.userData.achievements[name]);
        Assert.False(AchievementManager.IsUnlocked(name));
        Assert.Null(Live<UIAchievement>());
        AchievementManager.DoAchievement(name);
        Assert.True(AchievementManager.IsUnlocked(name));
        Wait(0.1f);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<UIAchievement>());
        Wait(4);
        // A sixth step after the notice has gone keeps the count at 5, matching the service's
        // steps. No new notice appears, and the count of 5 is saved.
        AchievementManager.DoAchievement(name);
        Wait(0.1f);
        Assert.Equal(5, Global.userData.achievements[name]);
        Assert.Equal(5, service.CurrentSteps);
        Assert.Null(Live<UIAchievement>());
        Assert.Contains("\"achievement_beginner__uk\":5", PlayerPrefs.GetString("data"));
    }

    [Fact]
    public void Rule_Achievement_UnknownNameIgnored()
    {
        Wait(3);
        // An unknown name is neither counted nor stored. Even so, it reports as unlocked, with an
        // empty lock description and zero progress.
        AchievementManager.DoAchievement("achievement_nope");
        AchievementManager.Unlock("achievement_nope");
        Assert.False(Global.userData.achievements.ContainsKey("achievement_nope"));
        Assert.True(AchievementManager.IsUnlocked("achievement_nope"));
        Assert.Equal(string.Empty, AchievementManager.GetLockDescription("achievement_nope"));
        Assert.Equal(0f, AchievementManager.GetUnlockProgress("achievement_nope"));
    }

    [Fact]
    public void Rule_Achievement_SyncPushesPullsAndResetsForNewUser()
    {
        Wait(3);
        var platform = PlayGamesPlatform.Instance;
        // Sync pulls the platform's unlock and step count into local data and pushes the local
        // master unlock up to the platform.
        platform.GetAchievement(GPGSIds.achievement_expert__uk).IsUnlocked = true;
        platform.GetAchievement(GPGSIds.achievement_hunter__uk).CurrentSteps = 4;
        AchievementManager.Unlock("achievement_master__uk");
        AchievementManager.Sync();
        Assert.True(AchievementManager.IsUnlocked("achievement_expert__uk"));
        Assert.Equal(4, Global.userData.achievements["achievement_hunter__uk"]);
        Assert.True(platform.GetAchievement(GPGSIds.achievement_master__uk).IsUnlocked);

        // A different saved user id makes the next Sync drop local-only entries, pull the
        // platform's unlocks back in and reset the id to the signed-in player.
        Global.userData.lastUserId = "someone-else";
        Global.userData.achievements["achievement_nope"] = 1;
        AchievementManager.Sync();
        Assert.False(Global.userData.achievements.ContainsKey("achievement_nope"));
        Assert.True(AchievementManager.IsUnlocked("achievement_expert__uk"));
        Assert.Equal("local-player", Global.userData.lastUserId);
    }
}
