/*
 * Drives the client through its inventory, equipment, shop, purchase, mailbox, roulette and
 * ranking screens, and checks both client state and the gateway server's account JSON after each
 * step. The helpers at the top read balances and items straight from Gateway.Server.Account. Give
 * writes items into that same JSON, so a later Sync carries them to the client. Each test clicks
 * UI paths, waits for the screen to settle and then asserts. The expected figures assume an
 * account starting at 50000 gold, 500 gems and 3 free boxes, as the draw and shop tests show.
 */
using System;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Stores;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

public class ShopTests : GameTest
{
    public ShopTests()
    {
        // xUnit builds a new instance for every test, so this three-second wait runs before each
        // test starts.
        Wait(3);
    }

    /// <summary>
    /// Returns the account JObject itself rather than a copy, so writes through Acc, as in Give,
    /// change the server's account directly.
    /// </summary>
    static JObject Acc { get { return Gateway.Server.Account; } }
    static int Gold { get { return (int)Acc["RESOURCE"]["gold_balance"]; } }
    static int Gem { get { return (int)Acc["RESOURCE"]["gem_balance"]; } }
    /// <summary>
    /// Returns an array of the server's items with that eid, so tests can use Length, indexing and
    /// Single; the array is empty when the account holds none.
    /// </summary>
    static JToken[] Items(int eid) { return Acc["INVENTORY"].Where(e => (int)e["eid"] == eid).ToArray(); }
    static bool Interactable(string path) { return Find(path).GetComponent<Button>().interactable; }
    /// <summary>
    /// Lists every live popup of type T, so Single and Empty check how many of that popup are open
    /// at once.
    /// </summary>
    static T[] Open<T>() where T : UIPopup { return UnityEngine.Object.FindObjectsOfType<T>(); }
    /// <summary>
    /// GameObject.Find returns only active objects, so this is false both for a hidden object and
    /// for one that does not exist.
    /// </summary>
    static bool Shown(string path) { return GameObject.Find(path) != null; }

    // Puts n items of eid in the account, then a fast login brings them to the client.
    static void Give(int eid, int n, int? mountedIn = null)
    {
        // With n of zero the loop adds nothing, which lets the rule tests pass optional counts
        // such as 0 mounted copies.
        for (int i = 0; i < n; i++)
        {
            // The account's SEQ counter is read, bumped and written back for each item, so seqs
            // stay unique across calls: SEQ 7 with n = 2 gives items 8 and 9.
            int seq = (int)Acc["SEQ"] + 1;
            Acc["SEQ"] = seq;
            ((JArray)Acc["INVENTORY"]).Add(new JObject { ["seq"] = seq, ["eid"] = eid, ["mounted_in"] = mountedIn });
        }
    }

    static void OpenDetail(int unitId)
    {
        // Sends OnSelectUnit with the unit id to the UI object, opening that unit's detail without
        // going through the carousel.
        Send("UI", "OnSelectUnit", unitId);
        Wait(1);
    }

    [Fact]
    public void Rule_BackKey_ClosesTheTopmostPopup()
    {
        // The shop is opened over the inventory, so Escape must close only the shop and leave the
        // inventory open.
        Click("UI/MenuPanel/Inventory");
        Click("UI/MenuPanel/Shop");
        Wait(1);
        Input.SetKeyDown(KeyCode.Escape);
        Wait(1);
        Assert.False(Live<PopupShop>());
        Assert.True(Live<PopupInventory>());
    }

    [Fact]
    public void Job09_Inventory_TenDrawShowsRewardsOneByOne()
    {
        Click("UI/MenuPanel/Inventory");
        Wait(1);
        Click("UI/PopupInventory/Buy10");
        Wait(1);
        // Ten draws from 50000 leave 40000, which is the same 1000 per draw that the Buy1 row
        // charges.
        Assert.Equal(40000, Gold);
        Assert.Equal(10, Global.userData.inventory.Count);
        // Each pass expects exactly one reward popup and closes it, so the ten rewards must appear
        // one after another, not together.
        for (int i = 0; i < 10; i++)
        {
            Assert.Single(Open<PopupResponseEquip>());
            Click("UI/ResponseEquipPopup(Clone)/Close");
            Wait(1);
        }
        Assert.Empty(Open<PopupResponseEquip>());
        var eids = Global.userData.inventory.Select(e => e.eid).Distinct().ToList();
        var cards = Find("UI/PopupInventory/Contents").GetComponentsInChildren<EquipCard>();
        // Both sides are sorted, so on the first view only the set of distinct eids matters, not
        // the order.
        Assert.Equal(eids.OrderBy(e => e), cards.Select(c => c.eid).OrderBy(e => e));

        Click("UI/PopupInventory/Close");
        Wait(1);
        Click("UI/MenuPanel/Inventory");
        Wait(1);
        cards = Find("UI/PopupInventory/Contents").GetComponentsInChildren<EquipCard>();
        // After the inventory is reopened, the order itself is checked: by equipment size first,
        // then by eid.
        Assert.Equal(eids.OrderBy(e => Global.desc.getEquipment(e).size).ThenBy(e => e), cards.Select(c => c.eid));
        NoErrors();
    }

    /// <summary>
    /// Rows give the button, gold spent, gems spent, free boxes used and items gained; for example,
    /// BuyPremium10 costs 100 gems for ten items.
    /// </summary>
    [Theory]
    [InlineData("Free", 0, 0, 1, 1)]
    [InlineData("Buy1", 1000, 0, 0, 1)]
    [InlineData("BuyPremium1", 0, 10, 0, 1)]
    [InlineData("BuyPremium10", 0, 100, 0, 10)]
    public void Job09_Inventory_DrawButtonsPayAndAdd(string button, int gold, int gem, int freebox, int items)
    {
        Click("UI/MenuPanel/Inventory");
        Wait(1);
        Click("UI/PopupInventory/" + button);
        Wait(1);
        Assert.Equal(50000 - gold, Gold);
        Assert.Equal(500 - gem, Gem);
        Assert.Equal(3 - freebox, (int)Acc["RESOURCE"]["freebox"]);
        Assert.Equal(items, Acc["INVENTORY"].Count());
        Assert.Equal(items, Global.userData.inventory.Count);
        Assert.Single(Open<PopupResponseEquip>());
        NoErrors();
    }

    /// <summary>
    /// Rows show that only spare items count: 230 + 10 = 240 is allowed, 231 + 10 = 241 is refused,
    /// and 239 spare + 20 mounted + 1 passes because the mounted ones are ignored.
    /// </summary>
    [Theory]
    [InlineData(230, 0, "Buy10", false)]
    [InlineData(231, 0, "Buy10", true)]
    [InlineData(231, 0, "BuyPremium10", true)]
    [InlineData(239, 20, "Buy1", false)]
    [InlineData(240, 0, "Free", true)]
    [InlineData(240, 0, "BuyPremium1", true)]
    public void Rule_InventorySpace_CapsUnmountedItemsAt240(int unmounted, int mounted, string button, bool refused)
    {
        // Builds the client inventory directly without the server; the first `unmounted` seqs are
        // spare and the rest are mounted in unit 100.
        Global.userData.inventory = Enumerable.Range(1, unmounted + mounted)
            .Select(i => new RESPONSE_EQUIPMENT { seq = i, eid = 100, mounted_in = i > unmounted ? 100 : (int?)null }).ToList();
        Click("UI/MenuPanel/Inventory");
        Wait(1);
        Click("UI/PopupInventory/" + button);
        Wait(1);
        // A refused draw must leave the server inventory empty and show exactly one message box
        // with the not-enough-space text.
        Assert.Equal(refused, Acc["INVENTORY"].Count() == 0);
        var box = Open<MessageBox>();
        Assert.Equal(refused, box.Length == 1);
        if (refused)
            Assert.Equal(Str("ui.not_enough_space"), box[0].transform.Find("Text").GetComponent<Text>().text);
        NoErrors();
    }

    [Fact]
    public void Job10_EquipSlot_EquipsSpareItem()
    {
        Give(100, 1);
        Sync();
        OpenDetail(100);
        // A single spare item for the unit's slot shows the Equippable marker on the armor slot.
        Assert.True(Shown("UI/PopupDetail/SlotARMOR/Equippable"));
        Click("UI/PopupDetail/SlotARMOR");
        Wait(1);
        // The item detail opened from a slot offers no Sell button.
        Assert.False(Shown("UI/EquipDetail(Clone)/Sell"));
        Click("UI/EquipDetail(Clone)/Equip");
        Wait(1);
        Assert.Equal(100, (int)Items(100)[0]["mounted_in"]);
        Assert.Equal(100, Global.userData.inventory.Single().mounted_in);
        Assert.Empty(Open<PopupEquipDetail>());
        // After equipping, the slot is fully opaque; the rule test below expects 0.3 while the
        // slot still has a pending choice.
        Assert.Equal(1f, Find("UI/PopupDetail/SlotARMOR").GetComponent<CanvasGroup>().alpha);
        Assert.Null(GameObject.Find("UI/PopupDetail/SlotARMOR/Equippable"));
        NoErrors();
    }

    [Fact]
    public void Job10_InventoryCard_UpgradesFiveCopies()
    {
        // Five spare copies of eid 100 upgrade into one spare 101 for 500 gold, which leaves
        // 49500.
        Give(100, 5);
        Sync();
        Click("UI/MenuPanel/Inventory");
        Wait(1);
        Click("UI/PopupInventory/Contents/EquipCard(Clone)");
        Wait(1);
        Assert.Equal("500", Label("UI/EquipDetail(Clone)/Upgrade/Price"));
        Click("UI/EquipDetail(Clone)/Upgrade");
        Wait(1);
        Assert.Empty(Items(100));
        Assert.Null(Items(101).Single()["mounted_in"].ToObject<int?>());
        Assert.Equal(49500, Gold);
        Assert.Equal(101, Find("UI/ResponseEquipPopup(Clone)").GetComponentInChildren<EquipCard>().eid);
        Assert.Equal(101, Find("UI/PopupInventory/Contents").GetComponentsInChildren<EquipCard>().Single().eid);
        NoErrors();
    }

    [Fact]
    public void Job10_EquipSlot_UpgradesIntoSlot()
    {
        // The slot already holds item 1001 mounted in unit 100, and five spare 100s sit in the
        // bag; upgrading from the slot must leave the new 101 mounted in unit 100.
        Give(1001, 1, 100);
        Give(100, 5);
        Sync();
        OpenDetail(100);
        Assert.True(Shown("UI/PopupDetail/SlotARMOR/Upgradable"));
        Click("UI/PopupDetail/SlotARMOR");
        Wait(1);
        Assert.Equal("500", Label("UI/EquipDetail(Clone)/UpgradeEquip/Price"));
        Click("UI/EquipDetail(Clone)/UpgradeEquip");
        Wait(1);
        Assert.Empty(Items(100));
        Assert.Equal(100, (int)Items(101).Single()["mounted_in"]);
        Assert.Equal(49500, Gold);
        Assert.Equal(101, Find("UI/ResponseEquipPopup(Clone)").GetComponentInChildren<EquipCard>().eid);
        Assert.Equal(1f, Find("UI/PopupDetail/SlotARMOR").GetComponent<CanvasGroup>().alpha);
        NoErrors();
    }

    [Fact]
    public void Job10_EquipDetail_SellsItem()
    {
        Give(101, 1);
        Sync();
        Click("UI/MenuPanel/Inventory");
        Wait(1);
        Click("UI/PopupInventory/Contents/EquipCard(Clone)");
        Wait(1);
        // The Sell button is hidden on the first open; after the card is set up again with the
        // item's seq, the reopened detail offers Sell.
        Assert.False(Shown("UI/EquipDetail(Clone)/Sell"));
        Click("UI/EquipDetail(Clone)/Close");
        Wait(1);
        Live<EquipCard>().Setup(101, Global.userData.inventory[0].seq);
        Click("UI/PopupInventory/Contents/EquipCard(Clone)");
        Wait(1);
        Click("UI/EquipDetail(Clone)/Sell");
        Wait(1);
        Assert.Empty(Items(101));
        Assert.Empty(Global.userData.inventory);
        // Selling the single 101 adds 200 gold to the 50000 start.
        Assert.Equal(50200, Gold);
        Assert.Empty(Open<PopupEquipDetail>());
        NoErrors();
    }

    /// <summary>
    /// Rows show that five spare 100s make the slot Upgradable; four do not, even with a fifth copy
    /// mounted on unit 200; and with a spare 101 present the slot shows Equippable and not
    /// Upgradable.
    /// </summary>
    [Theory]
    [InlineData(5, 0, false, true, false)]
    [InlineData(4, 0, false, false, false)]
    [InlineData(4, 1, false, false, false)]
    [InlineData(5, 0, true, false, true)]
    public void Rule_EquipSlot_UpgradableWithFiveSpareLowerStars(int spare, int mountedElsewhere, bool spareNext, bool upgradable, bool equippable)
    {
        Give(1001, 1, 100);
        Give(100, spare);
        Give(100, mountedElsewhere, 200);
        Give(101, spareNext ? 1 : 0);
        Sync();
        OpenDetail(100);
        Assert.Equal(upgradable, Shown("UI/PopupDetail/SlotARMOR/Upgradable"));
        Assert.Equal(equippable, Shown("UI/PopupDetail/SlotARMOR/Equippable"));
        Assert.Equal(0.3f, Find("UI/PopupDetail/SlotARMOR").GetComponent<CanvasGroup>().alpha);
    }

    /// <summary>
    /// Rows show that five 100s offer a working upgrade, four 100s show the button but it refuses,
    /// and five 103s offer no upgrade at all.
    /// </summary>
    [Theory]
    [InlineData(100, 5, true, true)]
    [InlineData(100, 4, true, false)]
    [InlineData(103, 5, false, false)]
    public void Rule_EquipDetail_UpgradeNeedsFiveCopiesBelowThreeStars(int eid, int copies, bool offered, bool interactable)
    {
        Give(eid, copies);
        Sync();
        Click("UI/MenuPanel/Inventory");
        Wait(1);
        Click("UI/PopupInventory/Contents/EquipCard(Clone)");
        Wait(1);
        Assert.Equal(offered, Shown("UI/EquipDetail(Clone)/Upgrade"));
        if (offered)
        {
            // The bool returned by Click is compared with the expected interactable state, and
            // success is then confirmed by exactly one 101 on the server.
            Assert.Equal(interactable, Find("UI/EquipDetail(Clone)/Upgrade").GetComponent<Button>().Click());
            Wait(1);
            Assert.Equal(interactable, Items(101).Length == 1);
        }
        NoErrors();
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Job15_Shop_BuysGoldOnlyWhenConfirmed(bool confirm)
    {
        Click("UI/MenuPanel/Shop");
        Wait(1);
        Click("UI/PopupShop/Gold1000");
        Wait(1);
        // The buy asks for confirmation first; on OK it trades 10 gems for 1000 gold, and on
        // Cancel both balances stay untouched.
        Assert.Equal(Str("ui.use_gem"), Label("UI/MessageBox(Clone)/Text"));
        Click("UI/MessageBox(Clone)/" + (confirm ? "OK" : "Cancel"));
        Wait(1);
        Assert.Equal(confirm ? 490 : 500, Gem);
        Assert.Equal(confirm ? 51000 : 50000, Gold);
        // The shop's resource bar labels must match the server balances after either choice.
        Assert.Equal(Gem.ToString(), Label("UI/PopupShop/ResourceBar/LabelGem"));
        Assert.Equal(Gold.ToString(), Label("UI/PopupShop/ResourceBar/LabelGold"));
        Assert.Empty(Open<MessageBox>());
        NoErrors();
    }

    [Fact]
    public void Job16_IAP_StoreSetUpPurchaseDeclinedAndRestore()
    {
        Assert.False(IAP.purchasedRemoveAd);
        // Console output is redirected to a writer during the click so the purchase-failure log
        // line can be checked; the finally block restores the console even if Click throws.
        var log = new System.IO.StringWriter();
        var console = Console.Out;
        Console.SetOut(log);
        try { Click("UI/MenuPanel/RemoveAdsButton"); }
        finally { Console.SetOut(console); }
        Assert.Contains("IAP purchase failed : PaymentDeclined", log.ToString());
        Assert.False(IAP.purchasedRemoveAd);
        Assert.True(Shown("UI/MenuPanel/RemoveAdsButton"));
        Click("UI/MenuPanel/Settings");
        Wait(1);
        Click("UI/PopupSettings/RestorePurchase");
        Wait(1);
        Assert.False(IAP.purchasedRemoveAd);

        // TestOwn marks remove_ad as owned, and the failed-initialize callback must still report
        // the ad removal as purchased and remove the button.
        StandardPurchasingModule.TestOwn("remove_ad");
        Live<IAP>().OnInitializeFailed(InitializationFailureReason.PurchasingUnavailable);
        Assert.True(IAP.purchasedRemoveAd);
        Assert.Null(GameObject.Find("UI/MenuPanel/RemoveAdsButton"));
        NoErrors();
    }

    [Fact]
    public void Job18_Mailbox_ListsAndClaimsMail()
    {
        Click("UI/MenuPanel/Mailbox");
        Wait(1);
        Assert.Equal("Welcome, commander!", Label("UI/PopupMailbox/Contents/Mail(Clone)/Contents"));
        Assert.Equal("10", Label("UI/PopupMailbox/Contents/Mail(Clone)/Gem"));
        Assert.Equal("1000", Label("UI/PopupMailbox/Contents/Mail(Clone)/Gold"));
        Click("UI/PopupMailbox/Contents/Mail(Clone)/Claim");
        Wait(1);
        Assert.Equal(51000, Gold);
        Assert.Equal(510, Gem);
        Assert.True(Global.userData.isClaimed("MAIL_1"));
        Assert.False(Interactable("UI/PopupMailbox/Contents/Mail(Clone)/Claim"));
        Assert.Single(Find("UI/PopupMailbox/Contents").GetComponentsInChildren<UIMail>());
        NoErrors();
    }

    [Fact]
    public void Job19_Roulette_AdThenSpinShowsResult()
    {
        Click("UI/MenuPanel/Roulette");
        Wait(1);
        // Balances are captured before spinning so the result can be compared afterwards.
        int gold = Gold, gem = Gem;
        Click("UI/PopupRoulette/Go");
        Wait(1);
        Assert.False(Interactable("UI/MenuPanel/Roulette"));
        // One second after Go, the client's gold still shows the old value; after two more seconds
        // the client must match the server.
        Assert.Equal(gold, Global.userData.resource.gold_balance);
        Wait(2);
        Assert.Equal(Gold, Global.userData.resource.gold_balance);
        Assert.Equal(Gem, Global.userData.resource.gem_balance);
        // Whichever balance rose must be shown with its amount followed by a space; if neither
        // rose, the roulette popup is expected to be closed.
        if (Gold > gold)
            Assert.StartsWith(Gold - gold + " ", Find("UI/PopupRoulette/ResourceResult/Gold").GetComponent<TextWithIcon>().text);
        else if (Gem > gem)
            Assert.StartsWith(Gem - gem + " ", Find("UI/PopupRoulette/ResourceResult/Gem").GetComponent<TextWithIcon>().text);
        else
            Assert.Empty(Open<PopupRoulette>());
        NoErrors();
    }

    [Theory]
    [InlineData(0, 0, 5, "Gem")]
    [InlineData(1, 500, 0, "Gold")]
    [InlineData(2, 0, 0, null)]
    [InlineData(3, 0, 20, "Gem")]
    [InlineData(4, 2000, 0, "Gold")]
    public void Rule_Roulette_SlotDecidesResult(int slot, int gold, int gem, string shown)
    {
        Click("UI/MenuPanel/Roulette");
        Wait(1);
        var wheel = Live<Roulette>().transform;
        // A JSON round trip copies the resource, so adding to res does not change
        // Global.userData.resource before the response is handled.
        var res = JsonConvert.DeserializeObject<RESPONSE_RESOURCE>(JsonConvert.SerializeObject(Global.userData.resource));
        res.gold_balance += gold;
        res.gem_balance += gem;
        Send("UI", "OnRouletteReceived", new T1NetworkManager.WebResponseType { ROULETTE = slot, RESOURCE = res });
        Wait(3);
        // Normalises the angle into [0, 360) even when the sum is negative, and expects the wheel
        // to rest at minus slot × 60 degrees: slot 2 needs z = 240, since 240 + 120 = 360, which
        // becomes 0.
        Assert.Equal(0, ((wheel.localEulerAngles.z + slot * 60) % 360 + 360) % 360, 1);
        Assert.Equal(50000 + gold, Global.userData.resource.gold_balance);
        Assert.Equal(500 + gem, Global.userData.resource.gem_balance);
        if (shown == null)
            Assert.Empty(Open<PopupRoulette>());
        else
        {
            Assert.StartsWith((gold + gem) + " ", Find("UI/PopupRoulette/ResourceResult/" + shown).GetComponent<TextWithIcon>().text);
            Assert.Null(GameObject.Find("UI/PopupRoulette/ResourceResult/" + (shown == "Gem" ? "Gold" : "Gem")));
        }
    }

    [Fact]
    public void Job20_Ranking_LoginBadgeThenClaimYesterday()
    {
        // A last check two days ago makes the login show a badge of 1 and open the ranking popup
        // with a claimable reward of 10 to 50 gems.
        Global.userData.lastRankingCheck = Util.UnixTimeNow() - 2 * 86400;
        Sync();
        Assert.Equal("1", Label("UI/MenuPanel/Ranking/Count"));
        Assert.Single(Open<PopupRanking>());
        Assert.True(Interactable("UI/PopupRanking/Claim"));
        int reward = int.Parse(Label("UI/PopupRanking/Reward"));
        Assert.InRange(reward, 10, 50);
        Click("UI/PopupRanking/Claim");
        Wait(1);
        Assert.Equal(500 + reward, Gem);
        // The claim id uses yesterday's UTC date in invariant yyyy-MM-dd form, so it does not
        // depend on the machine's culture.
        Assert.Contains(Acc["CLAIM"], c => (string)c["cid"] == "RANKING_" + DateTime.UtcNow.AddDays(-1).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
        Assert.Null(GameObject.Find("UI/MenuPanel/Ranking/Count"));
        Assert.False(Interactable("UI/PopupRanking/Claim"));
        NoErrors();
    }

    [Fact]
    public void Rule_Ranking_TodayAndFivePastDays()
    {
        // The popup is closed and reopened from the menu, so it starts on today, where Claim and
        // Next are disabled.
        Click("UI/PopupRanking/Close");
        Wait(1);
        Click("UI/MenuPanel/Ranking");
        Wait(1);
        Assert.Equal(Str("ui.today"), Label("UI/PopupRanking/Day"));
        Assert.True(Shown("UI/PopupRanking/Today"));
        Assert.False(Interactable("UI/PopupRanking/Claim"));
        Assert.False(Interactable("UI/PopupRanking/Next"));
        var mine = Find("UI/PopupRanking/Contents").GetComponentsInChildren<UIRankingItem>().Where(r => r.youObject.activeSelf).ToArray();
        Assert.Equal((string)Acc["NAME"], mine.Single().nickName.text);
        Assert.Equal(PopupRanking.rank.rank.ToString(), mine[0].rank.text);

        // Five steps back reach the oldest day, where Previous turns off; every past day shows its
        // date in the current culture's short pattern.
        for (int day = 1; day <= 5; day++)
        {
            Click("UI/PopupRanking/Previous");
            Wait(1);
            Assert.Equal(DateTime.UtcNow.AddDays(-day).ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern), Label("UI/PopupRanking/Day"));
            Assert.Null(GameObject.Find("UI/PopupRanking/Today"));
            Assert.Equal(day < 5, Interactable("UI/PopupRanking/Previous"));
            Assert.True(Interactable("UI/PopupRanking/Next"));
        }
        // Three Next clicks from day 5 land on day 2, whose claim id is then expected on the
        // server.
        Click("UI/PopupRanking/Next");
        Click("UI/PopupRanking/Next");
        Click("UI/PopupRanking/Next");
        Wait(1);
        Click("UI/PopupRanking/Claim");
        Wait(1);
        Assert.Contains(Acc["CLAIM"], c => (string)c["cid"] == "RANKING_" + DateTime.UtcNow.AddDays(-2).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
        Assert.False(Interactable("UI/PopupRanking/Claim"));
        NoErrors();
    }

    [Theory]
    [InlineData("Asia/Seoul", -60, true)]
    [InlineData("America/Los_Angeles", 60, false)]
    public void Rule_RankingCheck_OncePerUtcDayInAnyTimeZone(string zone, int fromMidnight, bool checks)
    {
        string tz = Environment.GetEnvironmentVariable("TZ");
        try
        {
            // ClearCachedData drops the cached local zone so the new TZ value is used; the finally
            // block restores TZ and clears the cache again so later tests are unaffected.
            Environment.SetEnvironmentVariable("TZ", zone);
            TimeZoneInfo.ClearCachedData();
            // Sets the last check to today's UTC midnight plus the offset: -60 falls on the
            // previous UTC day, so a check is due, while +60 is the same day, so none is.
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
