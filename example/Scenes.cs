// The start's scenes: in code, only the objects, children, components and field links that the game's
// code reaches (what Unity's scene files would hold). Scene 0 "lobby", scene 1 "match"; no art.
using System;
using System.Linq;
using Stores;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

namespace Example
{
    public static partial class Scenes
    {
        /// <summary>
        /// Set by Register and read by Lobby, which skips LobbyUI when it is true.
        /// </summary>
        static bool server;

        // Registers the two scenes and makes the prefabs. server: the lobby without its UI.
        public static void Register(bool server = false)
        {
            // Stored before any scene can load, so Lobby always sees the flag.
            Scenes.server = server;
            // Prefabs must exist before either scene runs, since Lobby's pools and lookups find
            // them by name.
            MakePrefabs();
            // The sign-in service's configuration: each achievement of more than one step is incremental.
            var desc = new DescriptionManager();
            // For each field of GPGSIds, its name is looked up as an achievement. If that
            // achievement has more than one step, the field's own static value is used as the id.
            // For example, an achievement with steps 5 is defined incremental with 5 steps; one
            // with steps 1 is skipped.
            foreach (var id in typeof(GPGSIds).GetFields())
                if (desc.getAchievement(id.Name) is AchievementDescription a && a.steps > 1)
                    GooglePlayGames.PlayGamesPlatform.DefineIncremental((string)id.GetValue(null), a.steps);
            // The names "lobby" and "match" must match NetworkManager's offlineScene and
            // onlineScene, set in Lobby.
            Host.RegisterScene(0, "lobby", Lobby);
            Host.RegisterScene(1, "match", Match);
        }

        // A GameObject (with a RectTransform) under parent, with these components.
        static GameObject Obj(string name, GameObject parent, params Type[] components)
        {
            // Every object gets a RectTransform, including the cameras, managers and tanks. This
            // lets callers cast transform to RectTransform.
            var go = new GameObject(name, typeof(RectTransform));
            // A null parent leaves the object at the scene root.
            if (parent != null)
                go.transform.SetParent(parent.transform, false);
            // Components are added in the order given.
            foreach (var t in components)
                go.AddComponent(t);
            return go;
        }

        static T Add<T>(GameObject parent, string name) where T : Component
        {
            // Makes a child named name with component T and returns that component.
            return Obj(name, parent, typeof(T)).GetComponent<T>();
        }

        static GameObject Off(GameObject go)
        {
            // Returns the same object, so it can be chained inside an assignment.
            go.SetActive(false);
            return go;
        }

        // A button wired, as in the editor, to target's method.
        static Button Btn(GameObject parent, string name, Component target, string method, object argument = null)
        {
            var b = Add<Button>(parent, name);
            // A non-null argument is passed to method on click, as with Gold amounts or product
            // ids.
            b.onClick.AddPersistentListener(target, method, argument);
            return b;
        }

        // A popup with its Animator, whose hide animation ends in OnCloseAnimationEnd, and a close button.
        static T Popup<T>(GameObject parent, string name, bool active = false) where T : UIPopup
        {
            // T is a UIPopup subtype, added after its Animator on the same object.
            var popup = Obj(name, parent, typeof(Animator), typeof(T)).GetComponent<T>();
            // 0.3 into the "hide" animation, the popup's OnCloseAnimationEnd runs.
            popup.GetComponent<Animator>().AddEvent("hide", "OnCloseAnimationEnd", 0.3f);
            // Each popup gets its own Close child, wired to OnClose.
            Btn(popup.gameObject, "Close", popup, "OnClose");
            // Popups are inactive unless active is true, so they stay hidden until shown.
            popup.gameObject.SetActive(active);
            return popup;
        }

        // A toggle wired, as in the editor, to target's method.
        static Toggle Tgl(GameObject parent, string name, Component target, string method)
        {
            var t = Add<Toggle>(parent, name);
            t.onValueChanged.AddPersistentListener(target, method);
            return t;
        }

        // A dropdown's caption label, and its onValueChanged wired, as in the editor, to target's method.
        static Dropdown Wire(Dropdown d, Component target, string method)
        {
            // The caption is a child named "Label".
            d.captionText = Add<Text>(d.gameObject, "Label");
            d.onValueChanged.AddPersistentListener(target, method);
            return d;
        }

        static Text Price(Button b)
        {
            // The price label is a child of the button. Callers pass an assignment such as
            // Price(x.buy1 = Btn(...)), which both stores the button and returns the label.
            return Add<Text>(b.gameObject, "Price");
        }

        static void ResourceBar(GameObject parent)
        {
            // The bar holds LabelGold and LabelGem as named children only. UIResourceBar is added
            // last, on the bar itself.
            var bar = Obj("ResourceBar", parent);
            Add<Text>(bar, "LabelGold");
            Add<Text>(bar, "LabelGem");
            bar.AddComponent<UIResourceBar>();
        }

        /// <summary>
        /// Runs on every load of scene 0. The guards below keep the persistent objects from being
        /// made twice.
        /// </summary>
        static void Lobby()
        {
            // App and the managers survive scene loads; made on the first load only. App comes first,
            // so its Start (Global.Initialize) runs before the others'.
            if (!App.instance)
            {
                // Notification is looked up by name in App's assembly rather than with typeof.
                var app = Obj("App", null, typeof(App), typeof(AudioSource), typeof(IAP), typeof(NativeShare),
                    typeof(App).Assembly.GetType("Notification"));
                app.GetComponent<App>().mixer = new AudioMixer();
            }
            // The singleton is set only after the first load, so the manager, SpawnManager and
            // PrefabHolder are made once.
            if (!NetworkManager.singleton)
            {
                var nm = Obj("NetworkManager", null, typeof(T1NetworkManager)).GetComponent<T1NetworkManager>();
                nm.offlineScene = "lobby";
                nm.onlineScene = "match";
                var sm = Obj("SpawnManager", null, typeof(SpawnManager)).GetComponent<SpawnManager>();
                // One pool per name, in the pools order, each with starting size 0.
                foreach (var name in pools)
                    sm.Pools.Add(new SpawnManager.POOL_SET(Prefab(name), 0));
                var ph = Obj("PrefabHolder", null, typeof(PrefabHolder)).GetComponent<PrefabHolder>();
                // Every child of assets, in child order, including prefabs that have no pool.
                ph.prefabs = assets.transform.Cast<Transform>().Select(t => t.gameObject).ToList();
                ph.sprites = sprites;
                // An empty array, not null.
                ph.prefabsManual = new GameObject[0];
                // Marked by hand so that both persist across scene loads.
                UnityEngine.Object.DontDestroyOnLoad(sm.gameObject);
                UnityEngine.Object.DontDestroyOnLoad(ph.gameObject);
            }
            // With server set, only the persistent objects above are made.
            if (!server)
                LobbyUI();
        }

        static void LobbyUI()
        {
            Obj("TankDesk", null);
            // The lobby's camera: TouchManager casts each touch through Camera.main.
            Obj("Main Camera", null, typeof(Camera)).tag = "MainCamera";
            var ui = Obj("UI", null, typeof(AudioSource), typeof(UIMainMenu));
            var menu = ui.GetComponent<UIMainMenu>();
            // Both textures are empty Texture2D objects.
            menu.lineTex = new Texture2D();
            menu.frontTex = new Texture2D();
            // The locked sound plays through the UI object's own AudioSource.
            menu.lockedSound = ui.GetComponent<AudioSource>();
            Add<Image>(ui, "Fader");

            var sel = Obj("PopupSelect", ui, typeof(AudioSource), typeof(PopupSelect)).GetComponent<PopupSelect>();
            var carousel = Add<ScrollRect>(sel.gameObject, "Scroll View");
            sel.content = Obj("Content", carousel.gameObject);
            // The cast cannot fail, because Obj gave Content a RectTransform.
            carousel.content = (RectTransform)sel.content.transform;

            var panel = Obj("MenuPanel", ui);
            Obj("DebugPanel", panel);
            Btn(panel, "CafeButton", menu, "OnClickCafe");
            // Finds the App made in Lobby, which always runs before LobbyUI.
            var iap = GameObject.Find("App").GetComponent<IAP>();
            // On click, "remove_ad" is passed to IAP.Purchase.
            Btn(panel, "RemoveAdsButton", iap, "Purchase", "remove_ad");
            Btn(panel, "Facebook", menu, "OnClickFacebook");
            var capture = Obj("Capture", panel, typeof(Button), typeof(CaptureButton));
            // The Capture button calls CaptureScreenShot on its own CaptureButton.
            capture.GetComponent<Button>().onClick.AddPersistentListener(capture.GetComponent<CaptureButton>(), "CaptureScreenShot");
            Obj("Version", panel, typeof(Text), typeof(VersionLabel));
            menu.soloButton = Btn(panel, "Solo", menu, "OnClickPlaySolo");
            menu.onlineButton = Btn(panel, "Online", menu, "OnClickPlayOnline");
            menu.inventoryButton = Btn(panel, "Inventory", menu, "OnClickInventory");
            menu.cardsButton = Btn(panel, "Cards", menu, "OnClickCards");
            menu.shopButton = Btn(panel, "Shop", menu, "OnClickShop");
            menu.cardShopButton = Btn(panel, "CardShop", menu, "OnCardShop");
            // Mailbox gets no persistent listener; it is wired further down, once PopupMailbox
            // exists.
            menu.mailboxButton = Add<Button>(panel, "Mailbox");
            menu.rouletteButton = Btn(panel, "Roulette", menu, "OnClickRoulette");
            menu.rouletteCooltime = Add<Slider>(panel, "RouletteCooltime");
            Btn(panel, "Achievement", menu, "OnClickAchievement");
            Btn(panel, "Settings", menu, "OnClickSettings");
            var ranking = Btn(panel, "Ranking", menu, "OnClickRanking");
            var count = ranking.gameObject.AddComponent<UIRankingCount>();
            count.label = Add<Text>(ranking.gameObject, "Count");
            // These six start disabled. Solo, Roulette, Achievement, Settings and Ranking stay
            // usable.
            foreach (var b in new[] { menu.onlineButton, menu.inventoryButton, menu.cardsButton, menu.shopButton, menu.cardShopButton, menu.mailboxButton })
                b.interactable = false;
            // One object carries both the Dropdown and ServerListItem. Wire adds the caption label
            // and sends changes to the menu.
            var servers = Obj("Server", panel, typeof(Dropdown), typeof(ServerListItem)).GetComponent<ServerListItem>();
            servers.pingLabel = Add<Text>(servers.gameObject, "Ping");
            Wire(servers.GetComponent<Dropdown>(), menu, "OnServerButtonChanged");
            menu.serverButton = servers;

            var login = Obj("PopupLogin", ui, typeof(CanvasGroup), typeof(PopupLogin)).GetComponent<PopupLogin>();
            login.loginButton = Btn(login.gameObject, "Login", login, "OnLogin");
            login.guestButton = Btn(login.gameObject, "Guest", login, "OnGuest");
            login.offlineButton = Btn(login.gameObject, "Offline", login, "OnOffline");
            // The offline button is created but starts hidden.
            login.offlineButton.gameObject.SetActive(false);
            login.statusText = Add<Text>(login.gameObject, "Status");
            menu.popupLogin = login;

            // A plain inactive object, not a UIPopup.
            menu.popupConnecting = Off(Obj("PopupConnecting", ui));

            // The chained assignment stores the popup in the menu and keeps it in inv.
            var inv = menu.popupInventory = Popup<PopupInventory>(ui, "PopupInventory");
            inv.contents = Obj("Contents", inv.gameObject);
            inv.buy1priceLabel = Price(inv.buy1 = Btn(inv.gameObject, "Buy1", inv, "OnBuy1"));
            inv.buy10priceLabel = Price(inv.buy10 = Btn(inv.gameObject, "Buy10", inv, "OnBuy10"));
            inv.buyPremium1priceLabel = Price(inv.buyPremium1 = Btn(inv.gameObject, "BuyPremium1", inv, "OnBuyPremium1"));
            // BuyPremium10 and Free are wired but not kept in fields.
            Btn(inv.gameObject, "BuyPremium10", inv, "OnBuyPremium10");
            Btn(inv.gameObject, "Free", inv, "OnFree");
            ResourceBar(inv.gameObject);

            var cards = menu.popupCards = Popup<PopupCards>(ui, "PopupCards");
            cards.contents = Obj("Contents", cards.gameObject);
            cards.buy1priceLabel = Price(cards.buy1 = Btn(cards.gameObject, "Buy1", cards, "OnBuy1"));
            cards.buy10priceLabel = Price(cards.buy10 = Btn(cards.gameObject, "Buy10", cards, "OnBuy10"));
            cards.buyPremium1priceLabel = Price(cards.buyPremium1 = Btn(cards.gameObject, "BuyPremium1", cards, "OnBuyPremium1"));
            Btn(cards.gameObject, "BuyPremium10", cards, "OnBuyPremium10");
            Btn(cards.gameObject, "Free", cards, "OnFree");
            ResourceBar(cards.gameObject);

            var shop = menu.popupShop = Popup<PopupShop>(ui, "PopupShop");
            ResourceBar(shop.gameObject);
            // Each button passes its amount: Gold1000 calls OnGold(1000), Gold5000 calls
            // OnGold(5000).
            foreach (var gold in new[] { 1000, 5000, 10000 })
                Btn(shop.gameObject, "Gold" + gold, shop, "OnGold", gold);
            // One button per CONSUMABLE_PRODUCTS value, named after that value. Each passes the
            // same name to IAP.Purchase.
            foreach (CONSUMABLE_PRODUCTS product in Enum.GetValues(typeof(CONSUMABLE_PRODUCTS)))
                Btn(shop.gameObject, product.ToString(), iap, "Purchase", product.ToString());

            var set = menu.popupSettings = Popup<PopupSettings>(ui, "PopupSettings");
            set.toggleSound = Tgl(set.gameObject, "Sound", set, "OnToggleSound");
            set.toggleMusic = Tgl(set.gameObject, "Music", set, "OnToggleMusic");
            set.toggleAutoTarget = Tgl(set.gameObject, "AutoTarget", set, "OnToggleAutoTarget");
            set.Login = Btn(set.gameObject, "Login", set, "OnLogin");
            // The Login button's Label and On children have no field links.
            Add<Text>(set.Login.gameObject, "Label");
            Obj("On", set.Login.gameObject);
            set.dropdownLanguage = Wire(Add<Dropdown>(set.gameObject, "Language"), set, "OnLanguageButtonChanged");
            Add<Text>(set.gameObject, "NickName");
            Add<Text>(set.gameObject, "UserId");
            Btn(set.gameObject, "RateThis", set, "OnRateThis");
            Btn(set.gameObject, "RestorePurchase", set, "OnRestorePurchase");

            var rank = menu.popupRanking = Popup<PopupRanking>(ui, "PopupRanking");
            rank.contents = Obj("Contents", rank.gameObject);
            rank.dayText = Add<Text>(rank.gameObject, "Day");
            rank.prevButton = Btn(rank.gameObject, "Previous", rank, "OnClickPrevious");
            rank.nextButton = Btn(rank.gameObject, "Next", rank, "OnClickNext");
            rank.todayPanel = Obj("Today", rank.gameObject);
            rank.timeLeft = Add<Text>(rank.todayPanel, "TimeLeft");
            rank.claimButton = Btn(rank.gameObject, "Claim", rank, "OnClaimButton");
            // The claim button gets its own CanvasGroup.
            rank.claimButton.gameObject.AddComponent<CanvasGroup>();
            rank.rewardText = Add<Text>(rank.gameObject, "Reward");

            var det = menu.popupDetail = Popup<PopupDetail>(ui, "PopupDetail");
            // The UnitCard, with its Target, labels and Lock, goes on the popup object itself, so
            // the 200 by 260 size applies to the whole popup.
            Card(det.gameObject);
            det.flagImage = Add<Image>(det.gameObject, "Flag");
            var scroll = Add<ScrollRect>(det.gameObject, "Scroll View");
            scroll.horizontalScrollbar = Add<Scrollbar>(scroll.gameObject, "Horizontal");
            scroll.verticalScrollbar = Add<Scrollbar>(scroll.gameObject, "Vertical");
            // The scroll tree is Scroll View, then Viewport, then Content, and Content holds a
            // ToggleGroup.
            det.content = Obj("Content", Obj("Viewport", scroll.gameObject), typeof(ToggleGroup));
            scroll.content = (RectTransform)det.content.transform;
            det.enchantButton = Btn(det.gameObject, "EnchantButton", det, "OnEnchant");
            Btn(det.gameObject, "ResearchButton", det, "OnResearch");
            Btn(det.gameObject, "PromoteButton", det, "OnPromote");
            Btn(det.gameObject, "SignIn", det, "OnLogin");
            det.goldBonus = Obj("GoldBonus", det.gameObject);
            Add<Text>(det.goldBonus, "Text");
            det.enchantableObject = Obj("Enchantable", det.gameObject);
            det.promotableObject = Obj("Promotable", det.gameObject);
            // The curve rises from 0 at time 0 to 1 at time 0.5.
            det.ac = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1));
            // A path with a slash makes a group with a text under it: "Kill/Value" becomes Kill,
            // then a Text named Value. A path without one, such as "Class", becomes a Text
            // directly under the popup.
            foreach (var path in new[] { "Class", "Kill/Value", "Death/Value", "KD/Value", "Max Speed", "range", "Sight", "Reload", "Rotation" })
            {
                var parts = path.Split('/');
                Add<Text>(parts.Length > 1 ? Obj(parts[0], det.gameObject) : det.gameObject, parts.Last());
            }
            // Each stat has a slider with a second slider, Bonus, as its child.
            foreach (var bar in new[] { "HP", "DAMAGE", "SPEED", "ARMOR", "PENETRATION" })
                Add<Slider>(Add<Slider>(det.gameObject, bar).gameObject, "Bonus");
            for (int i = 0; i < 4; i++)
            {
                // The name comes from the enum value: i = 0 gives "Slot" plus the name of
                // EQUIP_TYPE 0, or the number if that value has no name.
                var slot = Obj("Slot" + (EQUIP_TYPE)i, det.gameObject, typeof(Button), typeof(CanvasGroup), typeof(EquipSlot));
                // The slot itself receives the EquipCard and its children, next to its Button and
                // EquipSlot.
                Equip(slot);
                var s = slot.GetComponent<EquipSlot>();
                s.equipType = (EQUIP_TYPE)i;
                s.equippableObject = Obj("Equippable", slot);
                s.upgradableObject = Obj("Upgradable", slot);
                slot.GetComponent<Button>().onClick.AddPersistentListener(s, "OnEquipButton");
            }

            var rou = menu.popupRoulette = Popup<PopupRoulette>(ui, "PopupRoulette");
            Obj("Wheel", rou.gameObject, typeof(Roulette));
            // The Go button is stored as a GameObject, not a Button.
            rou.goButton = Btn(rou.gameObject, "Go", rou, "Go").gameObject;
            // The resource result popup is nested inside the roulette popup and starts hidden.
            rou.popupResourceResult = Popup<UIPopup>(rou.gameObject, "ResourceResult");
            rou.resultGold = Add<TextWithIcon>(rou.popupResourceResult.gameObject, "Gold");
            rou.resultGem = Add<TextWithIcon>(rou.popupResourceResult.gameObject, "Gem");

            var cs = menu.popupCardShop = Popup<PopupCardShop>(ui, "PopupCardShop");
            cs.contents = Obj("Contents", cs.gameObject);
            cs.timeLeft = Add<Text>(cs.gameObject, "TimeLeft");

            var ach = Popup<PopupAchievement>(ui, "PopupAchievement");
            // Links to the AchievementItem prefab, which MakePrefabs must already have made.
            ach.prefabAchievement = Prefab("AchievementItem");
            ach.content = Obj("Content", ach.gameObject);
            menu.popupAchievement = ach;

            var mail = Popup<PopupMailbox>(ui, "PopupMailbox");
            mail.prefabMail = Prefab("Mail");
            mail.contents = Obj("Contents", mail.gameObject);
            // A runtime listener with a lambda that captures mail, because the popup did not exist
            // when the button was made.
            menu.mailboxButton.onClick.AddListener(() => mail.Show(true));

            // Found by name under "UI" (PopupDetail.OnEnchant/OnResearch/OnPromote); the card comes first.
            var en = Popup<PopupEnchant>(ui, "PopupEnchant");
            Card(Obj("Card", en.gameObject));
            en.descriptionText = Add<Text>(en.gameObject, "Description");
            en.enchantPrice = Price(en.enchantButton = Btn(en.gameObject, "Enchant", en, "OnEnchant"));

            var pro = Popup<PopupPromote>(ui, "PopupPromote");
            Card(Obj("Card", pro.gameObject));
            pro.descriptionText = Add<Text>(pro.gameObject, "Description");
            pro.promotePrice = Price(pro.promoteButton = Btn(pro.gameObject, "Promote", pro, "OnPromote"));
            // The promote button gets its own CanvasGroup.
            pro.promoteButton.gameObject.AddComponent<CanvasGroup>();
            // requiredText holds a GameObject, not a Text.
            pro.requiredText = Obj("Required", pro.gameObject);

            var res = Popup<PopupResearch>(ui, "PopupResearch");
            Card(Obj("Card", res.gameObject));
            res.descriptionText = Add<Text>(res.gameObject, "Description");
            res.researchPrice = Price(res.researchButton = Btn(res.gameObject, "Research", res, "OnResearch"));
            res.contents = Obj("Contents", res.gameObject);
            res.contentsSelected = Obj("Selected", res.gameObject);
            res.sliderBefore = Add<Slider>(res.gameObject, "Before");
            res.sliderAfter = Add<Slider>(res.gameObject, "After");
            res.levelText = Add<Text>(res.gameObject, "Level");
            res.expText = Add<Text>(res.gameObject, "Exp");
            res.maxText = Add<Text>(res.gameObject, "Max");

            // Fixed captions in the player's language: the menu buttons' and their popups' titles.
            foreach (var name in new[] { "Solo", "Online", "Inventory", "Cards", "Shop", "CardShop", "Mailbox", "Roulette", "Achievement", "Settings", "Ranking" })
            {
                Caption(panel.transform.Find(name).gameObject, "Text", "ui." + name.ToLowerInvariant());
                var popup = ui.transform.Find("Popup" + name);
                if (popup != null)
                    Caption(popup.gameObject, "Title", "ui." + name.ToLowerInvariant());
            }
        }

        static void Caption(GameObject parent, string name, string stringId)
        {
            // Adds a Text child that also carries LocalizeText with the given string id.
            Obj(name, parent, typeof(Text), typeof(LocalizeText)).GetComponent<LocalizeText>().stringId = stringId;
        }

        static void Match()
        {
            // The match camera also carries CameraControl and ColorCorrectionCurves.
            var cam = Obj("Main Camera", null, typeof(Camera), typeof(CameraControl), typeof(ColorCorrectionCurves));
            cam.tag = "MainCamera";
            // The color correction is present but starts disabled.
            cam.GetComponent<ColorCorrectionCurves>().enabled = false;
            Obj("LeaderBoardSetting", null, typeof(LeaderBoardSetting)).GetComponent<LeaderBoardSetting>().LeaderBoardMine = new Color(1, 0.9f, 0, 1);

            var ui = Obj("UI", null);
            // The match's Fader starts hidden.
            Off(Add<Image>(ui, "Fader").gameObject);
            // The experience slider sits under ExpCanvas and has no field link.
            Add<Slider>(Obj("ExpCanvas", ui), "Slider");
            Obj("Joystick", ui, typeof(VirtualJoystickRegion));

            var gm = Obj("GameManager", null, typeof(GameManager)).GetComponent<GameManager>();
            // The GameManager's listener is the camera's transform.
            gm.listener = cam.transform;
            // The kill and king-slayer texts start hidden.
            gm.m_KillText = Off(Obj("KillText", ui, typeof(Text))).GetComponent<Text>();
            gm.m_KingSlayerText = Off(Obj("KingSlayerText", ui, typeof(Text))).GetComponent<Text>();
            gm.m_LeaderBoardText = Add<Text>(ui, "LeaderBoard");

            gm.popupUpgrade = Popup<PopupUpgrade>(ui, "PopupUpgrade");
            gm.popupUpgrade.contents = Obj("Contents", gm.popupUpgrade.gameObject);

            var con = gm.popupContinue = Popup<PopupContinue>(ui, "PopupContinue");
            con.Countdown = Add<Text>(con.gameObject, "Countdown");
            con.ContinueButton = Btn(con.gameObject, "Continue", con, "OnContinueAdButton");
            con.ContinueCooltime = Add<Slider>(con.gameObject, "ContinueCooltime");
            con.Start4Button = Btn(con.gameObject, "Start4", con, "OnStart4AdButton");
            con.Start4Cooltime = Add<Slider>(con.gameObject, "Start4Cooltime");

            // Shown by SetActive: its default animation fades the roulette in, then spins it.
            var result = gm.popupResult = Popup<PopupResult>(ui, "PopupResult");
            result.gameObject.AddComponent<PlayOnEnable>();
            // These event names must match PlayOnEnable.Trigger, which fires them.
            // OnStartRouletteFade runs at 1 and DoSpin at 1.5.
            result.GetComponent<Animator>().AddEvent(PlayOnEnable.Trigger, "OnStartRouletteFade", 1f);
            result.GetComponent<Animator>().AddEvent(PlayOnEnable.Trigger, "DoSpin", 1.5f);
            result.roulette = Add<Roulette>(result.gameObject, "Roulette");
            result.baseGold = Add<TextWithIcon>(result.gameObject, "BaseGold");
            result.finalGold = Add<TextWithIcon>(result.gameObject, "FinalGold");
            result.goldBonus = Add<Text>(result.gameObject, "GoldBonus");
            result.Score = Add<Text>(result.gameObject, "Score");
            result.gainGold = Obj("GainGold", result.gameObject);
            // The final popup is nested in the result popup and starts hidden.
            result.popupFinal = Popup<UIPopup>(result.gameObject, "PopupFinal");
            result.rewardCards = Obj("RewardCards", result.gameObject);
            // Reward cards are made from the UnitCard prefab.
            result.prefabRewardCard = Prefab("UnitCard");

            var ai = Obj("AISpawner", null, typeof(AISpawner)).GetComponent<AISpawner>();
            // A single NPC set: id 1000 with count 3 and an empty tank list.
            ai.NPCSpawnIds = new[] { new AISpawner.NPC_SPAWN_SET { id = 1000, count = 3, tanks = new System.Collections.Generic.List<TankManager>() } }.ToList();
            // Tiers 1, 2 and 3 get counts 4 - t, which gives 3, 2 and 1. Each set has its own
            // empty list.
            ai.AISpawnIds = new[] { 1, 2, 3 }.Select(t => new AISpawner.AI_SPAWN_SET { tier = t, count = 4 - t, tanks = new System.Collections.Generic.List<TankManager>() }).ToList();
            var items = Obj("ItemSpawner", null, typeof(ItemSpawner)).GetComponent<ItemSpawner>();
            items.itemId = 10001;
            items.interval = 30;
        }
    }

    // Stand-in for an Animator's default state, which plays whenever its object is enabled: sets the
    // trigger PlayOnEnable.Trigger, so the events attached to it (Animator.AddEvent) run.
    public class PlayOnEnable : MonoBehaviour
    {
        /// <summary>
        /// Must equal the event names used in Match's AddEvent calls.
        /// </summary>
        public const string Trigger = "enable";

        /// <summary>
        /// Runs each time the object is activated, so every SetActive(true) on PopupResult fires
        /// the events again. It needs an Animator on the same object, which Popup always adds.
        /// </summary>
        void OnEnable()
        {
            GetComponent<Animator>().SetTrigger(Trigger);
        }
    }
}
