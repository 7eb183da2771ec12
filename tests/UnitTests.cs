/*
 * Exercises the unit screens (selection carousel, detail, card draws, enchant, promote, research
 * and card shop) and the rules of the description and user data classes. Seed and Mount write
 * cards and mounted items into the gateway account JSON and call Sync so the client sees them.
 * Units, CardOf and Tap read and click the UnitCard components under a given UI path. OpenDetail
 * taps a carousel card to open PopupDetail, and OpenFromDetail then presses one of its buttons, so
 * most tests start from the carousel. Expected balances assume a start of 50000 gold and 500 gems.
 */
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class UnitTests : GameTest
{
    /// <summary>
    /// Parent of the selection carousel's unit cards.
    /// </summary>
    const string Carousel = "UI/PopupSelect/Scroll View/Content";

    public UnitTests()
    {
        Wait(3);
        // Closes the ranking popup when it is open and not already closing, then waits for it to
        // leave.
        if (Open("PopupRanking"))
            Click("UI/PopupRanking/Close");
        Wait(1);
    }

    /// <summary>
    /// Returns the account's own RESOURCE object, so assigning to it changes the server's balances.
    /// </summary>
    static JObject Res { get { return (JObject)Gateway.Server.Account["RESOURCE"]; } }

    static JObject ServerCard(int unit)
    {
        // Null when the account has no card for that unit, which is why Seed removes the card with
        // a null-conditional call.
        return Gateway.Server.Account["CARDS"].Children<JObject>().FirstOrDefault(c => (int)c["unit_id"] == unit);
    }

    /// <summary>Sets a card on the gateway account; sync: log in again so the client gets it.</summary>
    static void Seed(int unit, int count, int research = 0, int exp = 0, bool sync = true)
    {
        // Removing any existing entry keeps one card per unit; the new card always starts with
        // enchant 0.
        ServerCard(unit)?.Remove();
        ((JArray)Gateway.Server.Account["CARDS"]).Add(new JObject { ["unit_id"] = unit, ["count"] = count, ["enchant"] = 0, ["exp"] = exp, ["research"] = research });
        // Passing sync false lets several cards be written and then carried over by a single Sync
        // on the last call.
        if (sync)
            Sync();
    }

    static void Mount(int unit, params int[] eids)
    {
        var inv = (JArray)Gateway.Server.Account["INVENTORY"];
        foreach (var eid in eids)
            inv.Add(new JObject { ["seq"] = 900 + inv.Count, ["eid"] = eid, ["mounted_in"] = unit });
        Sync();
    }

    static int[] Units(string parent)
    {
        // Sorted so that comparisons do not depend on the cards' order in the hierarchy.
        return Find(parent).GetComponentsInChildren<UnitCard>().Select(c => c.unitId).OrderBy(i => i).ToArray();
    }

    static UnitCard CardOf(string parent, int unit)
    {
        // First throws when no card shows that unit, which fails the test there.
        return Find(parent).GetComponentsInChildren<UnitCard>().First(c => c.unitId == unit);
    }

    static void Tap(UnitCard card)
    {
        // The click must be accepted, not refused by a disabled button.
        Assert.True(card.GetComponent<Button>().Click());
        Wait(1);
    }

    /// <summary>
    /// A popup that is still closing counts as closed.
    /// </summary>
    static bool Open(string name) { return UIPopup.popupList.Any(p => p.name == name && !p.isClosing); }

    /// <summary>
    /// Transform.Find also reaches inactive children, so this reports a hidden child as false
    /// instead of failing to find it.
    /// </summary>
    static bool Shown(string parent, string child) { return Find(parent).transform.Find(child).gameObject.activeSelf; }


    static void OpenDetail(int unit)
    {
        Tap(CardOf(Carousel, unit));
        Assert.True(Open("PopupDetail"));
    }

    static void OpenFromDetail(int unit, string button, string popup)
    {
        OpenDetail(unit);
        Click("UI/PopupDetail/" + button);
        Wait(1);
        Assert.True(Open(popup));
    }

    [Fact]
    public void Job07_UnitCarousel_CentredCardSelected_LockedUnitRefusesPlay()
    {
        Assert.Equal(new[] { 100, 200, 300, 400, 500 }, Units(Carousel));
        Assert.Equal(100, PopupSelect.selectedUnitId);
        // The centred card is scaled to about 2.4.
        Assert.InRange(CardOf(Carousel, 100).transform.localScale.x, 2.39f, 2.41f);

        var renault = CardOf(Carousel, 500);
        // The user swipes the carousel about four cards left; it snaps the Renault card to the middle.
        Find("UI/PopupSelect/Scroll View").GetComponent<ScrollRect>().Swipe(-800);
        Wait(1);
        Assert.Equal(500, PopupSelect.selectedUnitId);
        // The card's x plus the content's offset must land at 960, give or take 1, after the snap.
        Assert.InRange(Find(Carousel).transform.localPosition.x + renault.transform.localPosition.x, 959, 961);
        Assert.True(renault.lockObject.activeSelf);

        Click("UI/MenuPanel/Solo");
        Wait(1);
        Assert.Equal("This unit is locked.", Live<MessageBox>().transform.Find("Text").GetComponent<Text>().text);
        // Playing a locked unit must not start the network server or record a last unit.
        Assert.False(UnityEngine.Networking.NetworkServer.active);
        Assert.Equal(0, Global.userData.lastUnitId);
        NoErrors();
    }

    [Fact]
    public void Job08_UnitDetail_ShowsStatsKillDeathTreeAndAvailability()
    {
        Global.userData.AddKill(100);
        Global.userData.AddKill(100);
        Global.userData.AddKill(100);
        Global.userData.AddDeath(100);
        Global.userData.AddDeath(100);
        OpenDetail(100);

        Assert.Equal("3", Label("UI/PopupDetail/Kill/Value"));
        Assert.Equal("2", Label("UI/PopupDetail/Death/Value"));
        // The K/D shown is kills over deaths: 3 / 2 = 1.5.
        Assert.Equal("1.5", Label("UI/PopupDetail/KD/Value"));
        Assert.Equal("Medium", Label("UI/PopupDetail/Class"));
        var hp = Find("UI/PopupDetail/HP").GetComponent<Slider>();
        Assert.Equal(300, hp.value);
        Assert.Equal(600, hp.maxValue);

        var tree = "UI/PopupDetail/Scroll View/Viewport/Content";
        Assert.Equal(new[] { 100, 101, 102 }, Units(tree));
        // Three tree cards joined by two PathLine objects.
        Assert.Equal(2, Find(tree).transform.Cast<Transform>().Count(t => t.name == "PathLine"));
        Assert.True(CardOf(tree, 100).GetComponent<Toggle>().isOn);
        Assert.False(Shown("UI/PopupDetail", "Promotable"));
        Assert.False(Shown("UI/PopupDetail", "Enchantable"));
        Assert.False(Shown("UI/PopupDetail", "EnchantButton"));

        // Raising the server count to 2 and mounting all four slot items makes the promote and
        // enchant markers appear and lifts the HP bonus to 315.
        ServerCard(100)["count"] = 2;
        Mount(100, 100, 110, 120, 130);
        Assert.True(Shown("UI/PopupDetail", "Promotable"));
        Assert.True(Shown("UI/PopupDetail", "Enchantable"));
        Assert.True(Shown("UI/PopupDetail", "EnchantButton"));
        Assert.Equal(315, Find("UI/PopupDetail/HP/Bonus").GetComponent<Slider>().value, 3);
        NoErrors();
    }

    [Fact]
    public void Job11_UnitCards_DrawShowsRewardAndAddsCardOnClose()
    {
        Click("UI/MenuPanel/Cards");
        Wait(1);
        Assert.True(Open("PopupCards"));
        Assert.Equal(new[] { 100 }, Units("UI/PopupCards/Contents"));
        Assert.Equal("1000", Label("UI/PopupCards/Buy1/Price"));

        Click("UI/PopupCards/Buy1");
        Wait(1);
        Assert.Equal(49000, (int)Res["gold_balance"]);
        var reward = Live<PopupResponseCard>();
        int unit = reward.GetComponentInChildren<UnitCard>().unitId;
        Assert.NotNull(ServerCard(unit));
        // The card exists on the server before the reward popup is closed; the client count
        // catches up only after Close.
        Assert.True(reward.transform.Find("Background" + Global.desc.get(unit).rarity).gameObject.activeSelf);

        Click("UI/" + reward.name + "/Close");
        Wait(1);
        Assert.Null(Live<PopupResponseCard>());
        Assert.Equal((int)ServerCard(unit)["count"], UnitCard.UnitCardInfo(unit).count);
        Assert.Contains(unit, Units("UI/PopupCards/Contents"));
        NoErrors();
    }

    [Fact]
    public void Job12_Enchant_SpendsCardsAndGemsAndShowsResult()
    {
        Seed(100, 3);
        OpenFromDetail(100, "EnchantButton", "PopupEnchant");
        // Enchanting with 3 cards leaves 1 and takes 2 gems, 500 down to 498, and the result is
        // shown in a PromotePopup.
        Assert.Equal("2", Label("UI/PopupEnchant/Enchant/Price"));
        Assert.Equal("Enchanting gives +5% damage.", Label("UI/PopupEnchant/Description"));

        Click("UI/PopupEnchant/Enchant");
        Wait(1);
        Assert.Equal(1, (int)ServerCard(100)["enchant"]);
        Assert.Equal(1, (int)ServerCard(100)["count"]);
        Assert.Equal(498, (int)Res["gem_balance"]);
        Assert.Equal(1, UnitCard.UnitCardInfo(100).enchant);
        Assert.False(Open("PopupEnchant"));
        Assert.Equal(100, Find("UI/PromotePopup(Clone)").GetComponentInChildren<UnitCard>().unitId);
        NoErrors();
    }

    [Theory]
    [InlineData(0, 500, true)]
    [InlineData(50000, 1, false)]
    public void Job12_Enchant_PriceIsPaidInGems(int gold, int gem, bool affordable)
    {
        Res["gold_balance"] = gold;
        Res["gem_balance"] = gem;
        Seed(100, 3);
        OpenFromDetail(100, "EnchantButton", "PopupEnchant");
        Assert.Equal(affordable, Find("UI/PopupEnchant/Enchant").GetComponent<Button>().Click());
    }

    [Theory]
    [InlineData(3)]
    [InlineData(4)]
    public void Job13_Promote_NeedsAllFourSlotsAtTheLevel(int slots)
    {
        // Takes the first three or all four items; only a full set of four lets Promote succeed,
        // costing 1000 gold and mounting item 1001 on unit 100.
        Mount(100, new[] { 100, 110, 120, 130 }.Take(slots).ToArray());
        OpenFromDetail(100, "PromoteButton", "PopupPromote");
        bool all = slots == 4;
        Assert.Equal(!all, Shown("UI/PopupPromote", "Required"));
        Assert.Equal("1000", Label("UI/PopupPromote/Promote/Price"));

        Assert.Equal(all, Find("UI/PopupPromote/Promote").GetComponent<Button>().Click());
        Wait(1);
        Assert.Equal(all ? 1 : 0, PopupDetail.GetPromoteLevel(100));
        Assert.Equal(all, Gateway.Server.Account["INVENTORY"].Any(e => (int)e["eid"] == 1001 && (int?)e["mounted_in"] == 100));
        Assert.Equal(all ? 49000 : 50000, (int)Res["gold_balance"]);
        Assert.Equal(all, GameObject.Find("UI/PromotePopup(Clone)") != null);
        Assert.Equal(!all, Open("PopupPromote"));
        NoErrors();
    }

    [Fact]
    public void Job14_Research_PreviewsAndSpendsPickedCards()
    {
        Seed(101, 2);
        OpenFromDetail(100, "ResearchButton", "PopupResearch");
        Assert.Equal(new[] { 100, 101 }, Units("UI/PopupResearch/Contents"));

        Tap(CardOf("UI/PopupResearch/Contents", 101));
        Assert.Equal(new[] { 101 }, Units("UI/PopupResearch/Selected"));
        // Picking one spare 101 previews ▲4 with 0/810 exp and a price of 100 gold; after research
        // the card count drops from 2 to 1.
        Assert.Equal("▲4", Label("UI/PopupResearch/Level"));
        Assert.Equal("0/810", Label("UI/PopupResearch/Exp"));
        Assert.Equal("100", Label("UI/PopupResearch/Research/Price"));

        Click("UI/PopupResearch/Research");
        Wait(1);
        Assert.Equal(4, (int)ServerCard(100)["research"]);
        Assert.Equal(1, (int)ServerCard(101)["count"]);
        Assert.Equal(49900, (int)Res["gold_balance"]);
        Assert.Equal(4, UnitCard.UnitCardInfo(100).research);
        Assert.NotNull(GameObject.Find("UI/PromotePopup(Clone)"));
        NoErrors();
    }

    [Fact]
    public void Job17_CardShop_ListsOffersWithTimeLeftAndBuysOne()
    {
        Click("UI/MenuPanel/CardShop");
        Wait(1.5f);
        Assert.True(Open("PopupCardShop"));
        var offers = Find("UI/PopupCardShop/Contents").GetComponentsInChildren<ShopUnitCard>();
        var server = (JArray)Gateway.Server.Account["CARDSHOP"];
        Assert.Equal(3, offers.Length);
        Assert.Equal((string)server[0]["price"], offers[0].price.text);
        // The offers' time left must start with 23:59, and buying the first offer removes it,
        // leaving two.
        Assert.StartsWith("23:59:", Label("UI/PopupCardShop/TimeLeft"));

        int unit = (int)server[0]["unit_id"], price = (int)server[0]["price"];
        int before = UnitCard.UnitCardInfo(unit).count;
        Assert.True(offers[0].transform.Find("Buy").GetComponent<Button>().Click());
        Wait(1);
        Assert.Equal(50000 - price, (int)Res["gold_balance"]);
        Assert.Equal(before + 1, UnitCard.UnitCardInfo(unit).count);
        Assert.Equal(2, Find("UI/PopupCardShop/Contents").GetComponentsInChildren<ShopUnitCard>().Length);
        NoErrors();
    }

    [Fact]
    public void Rule_Description_RealStatsApplyLevelBonuses()
    {
        var d = Global.desc.get(201);
        Assert.Equal(6075f, d.DPM, 2);
        // With zero levels, RealDPM equals the base DPM; the other values pin each Real method at
        // fixed levels.
        Assert.Equal(d.DPM, d.RealDPM(0, 0), 2);
        Assert.Equal(8100f, d.RealDPM(2, 4), 1);
        Assert.Equal(2.7f, d.RealReload(2), 4);
        Assert.Equal(0.45f, d.RealClipReload(2), 4);
        Assert.Equal(517.5f, d.RealHP(3), 3);
        Assert.Equal(180f, d.RealPEN(10), 3);
        // RealSPEED at level 3 is the base speed times 1.03.
        Assert.Equal(d.SPEED * 1.03f, d.RealSPEED(3), 3);
    }

    [Theory]
    [InlineData("none")]
    [InlineData("card")]
    [InlineData("stat")]
    public void Rule_Description_LockTreeOpensByCardOrStat(string by)
    {
        if (by == "card")
        {
            // Cards for units 500 and 900 are seeded with one Sync; the stat row instead calls
            // Reset on unit 500.
            Seed(500, 1, sync: false);
            Seed(900, 1);
        }
        if (by == "stat")
            Global.userData.Reset(500);
        bool open = by != "none";
        var somua = Global.desc.get(501);
        Assert.Equal(!open, Global.desc.get(500).isLocked);
        Assert.Equal(open, somua.isUnlockedInTree);
        // While unit 501 is locked in the tree, it gives a lock description; once it is unlocked,
        // the description is null.
        Assert.Equal(open ? null : "Find a Renault FT card to unlock this unit.", somua.LockedDescriptionInTree?.GetLockDescription());
        Assert.Equal(by == "card", Units(Carousel).Contains(900));
    }

    [Fact]
    public void Rule_UserData_KillsDeathsCardsAndResearchExp()
    {
        var u = Global.userData;
        u.AddKill(300);
        u.AddKill(300);
        u.AddDeath(300);
        // AddKill and AddDeath must already be saved as JSON in the PlayerPrefs key "data".
        var saved = JsonConvert.DeserializeObject<UserData>(PlayerPrefs.GetString("data"));
        Assert.Equal(2, saved.unitStat[300].kill);
        Assert.Equal(1, saved.unitStat[300].death);
        u.Reset(300);
        Assert.Equal(0, u.unitStat[300].kill + u.unitStat[300].death);

        u.AddUnitCard(100);
        u.AddUnitCard(300);
        // Adding one card to unit 100 makes its count 2, while unit 300 starts at 1 with no
        // enchant.
        Assert.Equal(2, UnitCard.UnitCardInfo(100).count);
        Assert.Equal(1, UnitCard.UnitCardInfo(300).count);
        Assert.Equal(0, UnitCard.UnitCardInfo(300).enchant);
        Assert.Equal(10, u.RESEARCH_EXP_NEED(0));
        Assert.Equal(90, u.RESEARCH_EXP_NEED(2));
    }

    [Theory]
    [InlineData(0, 0, 102, 1, "▲6", "360/7290", "100", false)]
    [InlineData(14, 47829680, 200, 2, "▲15", "0/143489070", "100", true)]
    public void Rule_PopupResearch_CarriesExpOverLevelsUpToTheCap(int research, int exp, int unit, int taps, string level, string expText, string price, bool max)
    {
        Seed(100, 1, research, exp, sync: false);
        Seed(unit, 3);
        OpenFromDetail(100, "ResearchButton", "PopupResearch");
        for (int i = 0; i < taps; i++)
            Tap(CardOf("UI/PopupResearch/Contents", unit));
        Assert.Equal(level, Label("UI/PopupResearch/Level"));
        Assert.Equal(expText, Label("UI/PopupResearch/Exp"));
        Assert.Equal(price, Label("UI/PopupResearch/Research/Price"));
        Assert.Equal(max, Shown("UI/PopupResearch", "Max"));
    }

    [Fact]
    public void Rule_PopupResearch_SpareCardsStayPickableAfterCardsChange()
    {
        Seed(101, 3);
        OpenFromDetail(100, "ResearchButton", "PopupResearch");
        Tap(CardOf("UI/PopupResearch/Contents", 101));
        // Seeding a new card while the popup is open clears the selection and lists 200 as well;
        // the spare cards of all three units then stay pickable, for a price of 300.
        Seed(200, 1);
        Assert.Equal(new[] { 100, 101, 200 }, Units("UI/PopupResearch/Contents"));
        Assert.Empty(Units("UI/PopupResearch/Selected"));

        foreach (var unit in new[] { 100, 101, 200 })
            Tap(CardOf("UI/PopupResearch/Contents", unit));
        Assert.Equal(new[] { 100, 101, 200 }, Units("UI/PopupResearch/Selected"));
        Assert.Equal("300", Label("UI/PopupResearch/Research/Price"));
    }
}
