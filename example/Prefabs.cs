// The start's prefabs: the tank, unit model, shell, item, effects, damage popups, cards and popups the
// game instantiates, each with only the children, components and links its code reaches. No art.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Example
{
    public static partial class Scenes
    {
        /// <summary>
        /// Root object from Host.Prefab that holds every prefab as a direct child. Prefab(name)
        /// looks a prefab up by that child name, and Lobby copies all of these children, in order,
        /// into PrefabHolder.prefabs.
        /// </summary>
        static GameObject assets;   // an asset holding every prefab, outside the world
        /// <summary>
        /// Bare sprites that carry only a name. Index 0 is "blank", which RankingItem uses for each
        /// of its top-rank images.
        /// </summary>
        static List<Sprite> sprites;

        // The pools of SpawnManager (named by their prefab): networked objects, cards, shells, effects.
        static readonly string[] pools =
        {
            "CompleteTank", "Item", "DamagePopup", "DamagePopupPlayer", "UnitCard", "TechTreeCard", "ResearchCard",
            "Shell", "Explosion", "MuzzleFlash", "newborn", "ef_expolsion_die", "levelup_smoke", "ef_flameDamage", "ef_NonPenetration",
        };

        /// <summary>
        /// With a plain name, Transform.Find searches direct children of assets only. The prefab
        /// must already exist, or Find returns null and reading .gameObject throws; so a prefab
        /// that links to another must be made after it.
        /// </summary>
        static GameObject Prefab(string name)
        {
            return assets.transform.Find(name).gameObject;
        }

        /// <summary>
        /// Makes a prefab as a child of assets. MakePrefabs must have set assets first.
        /// </summary>
        static GameObject P(string name, params Type[] components)
        {
            return Obj(name, assets, components);
        }

        // A UnitCard with its target image, labels and lock; prefabView: the 3D view it shows.
        static UnitCard Card(GameObject go, GameObject prefabView = null)
        {
            var card = go.AddComponent<UnitCard>();
            card.target = Obj("Target", go, typeof(Image));
            // These four labels are only named children. No field of the card refers to them.
            foreach (var label in new[] { "Name", "Tier", "Enchant", "Research" })
                Add<Text>(go, label);
            // The lock starts inactive.
            card.lockObject = Off(Obj("Lock", go));
            card.prefabView = prefabView;
            // Obj always adds a RectTransform, so this lookup cannot miss. Every card gets a fixed
            // size of 200 by 260.
            go.GetComponent<RectTransform>().sizeDelta = new Vector2(200, 260);
            return card;
        }

        static EquipCard Equip(GameObject go)
        {
            var card = go.AddComponent<EquipCard>();
            card.image = Add<Image>(go, "Image");
            card.equipName = Add<Text>(go, "Name");
            card.stars = Obj("Stars", go);
            // ToArray runs the lazy Select right away, so BackgroundS, BackgroundM and BackgroundL
            // exist as children in that order, at indices 0, 1 and 2.
            card.backgrounds = new[] { "S", "M", "L" }.Select(s => Obj("Background" + s, go)).ToArray();
            return card;
        }

        // A pooled effect: back to its pool after 2 s; constraint: it can follow a target.
        static void Effect(string name, bool constraint)
        {
            // TimedPoolReturn is always added. ObjectConstraint is added only when constraint is
            // true.
            var fx = P(name, typeof(ParticleSystem), typeof(TimedPoolReturn));
            if (constraint)
                fx.AddComponent<ObjectConstraint>();
        }

        /// <summary>
        /// The order here matters: Explosion is made before Shell, which links to it. UnitView3D
        /// comes before SelectUnitCard, and the cards come before the loops that wire them. Every
        /// name in the pools list must be made here, because Lobby looks each one up by name.
        /// </summary>
        static void MakePrefabs()
        {
            // Must run first; P and Prefab both read assets.
            assets = Host.Prefab("Prefabs");
            // Eleven named sprites, then t1 to t11 from Range(1, 11), make 22 sprites in all.
            sprites = "blank Auto_na Server1 Server2 Server3 UnitView UK USA USSR GER FRA".Split(' ')
                .Concat(Enumerable.Range(1, 11).Select(i => "t" + i)).Select(n => new Sprite { name = n }).ToList();

            // Effects; "Explosion" is also the shells' hit effect and the buffs' effect.
            foreach (var name in new[] { "Explosion", "MuzzleFlash", "newborn", "ef_flameDamage" })
                Effect(name, true);
            // These three effects get no ObjectConstraint, so they stay where they were spawned.
            foreach (var name in new[] { "ef_expolsion_die", "levelup_smoke", "ef_NonPenetration" })
                Effect(name, false);

            // The unit model (every unit's and item's prefab_name): a box, a turret and its muzzle.
            var unit = P("UnitView", typeof(BoxCollider), typeof(Renderer));
            // The unit's collision box is 3 wide, 2 high and 5 long.
            unit.GetComponent<BoxCollider>().size = new Vector3(3, 2, 5);
            var setup = unit.AddComponent<PrefabSetup>();
            setup.turretObject = Obj("Turret", unit, typeof(Renderer));
            // The muzzle point Fire is a child of the turret, so it turns with it.
            setup.dummyFire = Obj("Fire", setup.turretObject).transform;
            // Fire sits 1 up and 3 forward from the turret's origin.
            setup.dummyFire.localPosition = new Vector3(0, 1, 3);
            // UnitView3D has a single child, Rotater, and is the 3D view given to SelectUnitCard
            // below.
            var view = P("UnitView3D", typeof(UnitView3D));
            Obj("Rotater", view);

            var shell = P("Shell", typeof(Rigidbody), typeof(BoxCollider), typeof(ShellExplosion));
            // With gravity off, the shell keeps a straight flight path.
            shell.GetComponent<Rigidbody>().useGravity = false;
            // The shell's collider is a trigger, so hits are reported to its scripts rather than
            // stopping it physically.
            shell.GetComponent<BoxCollider>().isTrigger = true;
            // Needs Explosion, made above, or Prefab throws.
            shell.GetComponent<ShellExplosion>().m_ExplosionParticles = Prefab("Explosion").GetComponent<ParticleSystem>();

            var item = P("Item", typeof(BoxCollider), typeof(NetworkIdentity), typeof(Item));
            item.GetComponent<BoxCollider>().isTrigger = true;
            // The item's assetId ("2") differs from the tank's ("1"). Networked spawning tells
            // prefabs apart by assetId, so the two must never match.
            item.GetComponent<NetworkIdentity>().assetId = NetworkHash128.Parse("2");

            // Both popups get the same tree: root, then DamagePopupCanvas, then the TextDisplay
            // text.
            foreach (var name in new[] { "DamagePopup", "DamagePopupPlayer" })
                Add<Text>(Obj("DamagePopupCanvas", P(name, typeof(TimedPoolReturn))), "TextDisplay");

            // Made here so that CompleteTank exists before Lobby fills its pools.
            MakeTank();

            // Only SelectUnitCard is given the 3D view as prefabView.
            Card(P("SelectUnitCard", typeof(Button)), view);
            Card(P("UnitCard", typeof(Button), typeof(Animator)));
            var treeCard = Card(P("TechTreeCard", typeof(Toggle)));
            // The Toggle's value change calls the card's OnToggle, as a listener set in the editor
            // would.
            treeCard.GetComponent<Toggle>().onValueChanged.AddPersistentListener(treeCard, "OnToggle");
            Card(P("ResearchCard", typeof(Button)));
            // TechTreeCard is left out of this loop because it has a Toggle, not a Button; it was
            // wired above.
            foreach (var name in new[] { "SelectUnitCard", "UnitCard", "ResearchCard" })
                Prefab(name).GetComponent<Button>().onClick.AddPersistentListener(Prefab(name).GetComponent<UnitCard>(), "OnSelect");
            // ResearchCard is the only card prefab with MultiSelectMode.Add.
            Prefab("ResearchCard").GetComponent<UnitCard>().multiselectMode = UnitCard.MultiSelectMode.Add;
            var equip = Equip(P("EquipCard", typeof(Button)));
            equip.GetComponent<Button>().onClick.AddPersistentListener(equip, "OnClick");

            // The shop card wraps a full UnitCard in its child Card.
            var shopCard = P("ShopUnitCard", typeof(ShopUnitCard)).GetComponent<ShopUnitCard>();
            Card(Obj("Card", shopCard.gameObject));
            // Buy calls OnBuy, and its Price label is kept in shopCard.price.
            shopCard.price = Price(Btn(shopCard.gameObject, "Buy", shopCard, "OnBuy"));

            // AchievementItem and AchievementNotify share the same children.
            foreach (var name in new[] { "AchievementItem", "AchievementNotify" })
            {
                var a = P(name, typeof(UIAchievement)).GetComponent<UIAchievement>();
                a.description = Add<Text>(a.gameObject, "Description");
                a.progress = Add<Slider>(a.gameObject, "Progress");
                a.unlockedMark = Obj("Unlocked", a.gameObject);
            }
            // Only AchievementNotify returns to its pool, after 3 rather than the effects' 2.
            // AchievementItem gets no TimedPoolReturn.
            Prefab("AchievementNotify").AddComponent<TimedPoolReturn>().time = 3;

            var mail = P("Mail", typeof(UIMail)).GetComponent<UIMail>();
            mail.contents = Add<Text>(mail.gameObject, "Contents");
            mail.gem = Add<Text>(mail.gameObject, "Gem");
            mail.gold = Add<Text>(mail.gameObject, "Gold");
            mail.claimButton = Btn(mail.gameObject, "Claim", mail, "OnClaim");

            var rank = P("RankingItem", typeof(UIRankingItem)).GetComponent<UIRankingItem>();
            rank.rank = Add<Text>(rank.gameObject, "Rank");
            rank.nickName = Add<Text>(rank.gameObject, "NickName");
            rank.unitName = Add<Text>(rank.gameObject, "UnitName");
            rank.score = Add<Text>(rank.gameObject, "Score");
            rank.region = Add<Text>(rank.gameObject, "Region");
            rank.flag = Add<Image>(rank.gameObject, "Flag");
            rank.topRank = Add<Image>(rank.gameObject, "TopRank");
            // All three top-rank images are the blank sprite.
            rank.topRankImages = new[] { sprites[0], sprites[0], sprites[0] };
            rank.stars = Obj("Stars", rank.gameObject);
            // The "You" marker starts hidden.
            rank.youObject = Off(Obj("You", rank.gameObject));
            // A plain object with only its RectTransform.
            P("RankingSeperator");
            P("Star", typeof(Image));
            P("StarEmpty", typeof(Image));

            // Popups the code instantiates (shown at once, destroyed when closed).
            var box = Popup<MessageBox>(assets, "MessageBox", true);
            // MessageBox's text and buttons are found by name only; no field refers to them.
            Add<Text>(box.gameObject, "Text");
            Add<Button>(box.gameObject, "OK");
            Add<Button>(box.gameObject, "Cancel");
            var responseEquip = Popup<PopupResponseEquip>(assets, "ResponseEquipPopup", true);
            // This card is not stored in any field of the popup.
            Equip(Obj("EquipCard", responseEquip.gameObject));
            var responseCard = Popup<PopupResponseCard>(assets, "ResponseCardPopup", true);
            // Backgrounds run in the order NA, N, R, SR, at indices 0 to 3.
            responseCard.Backgrounds = new[] { "NA", "N", "R", "SR" }.Select(r => Obj("Background" + r, responseCard.gameObject)).ToArray();
            Card(Obj("Card", responseCard.gameObject));
            // PromotePopup is a plain UIPopup holding one card.
            Card(Obj("Card", Popup<UIPopup>(assets, "PromotePopup", true).gameObject));
            var detail = Popup<PopupEquipDetail>(assets, "EquipDetail", true);
            detail.equipCard = Equip(Obj("EquipCard", detail.gameObject));
            detail.EquipButton = Btn(detail.gameObject, "Equip", detail, "OnEquip");
            // The Upgradable marker sits under the detail's equip card and starts hidden.
            detail.equipCard.upgradableObject = Off(Obj("Upgradable", detail.equipCard.gameObject));
            // The assignment inside the argument stores upgradeButton first; then Price adds the
            // label under that button.
            detail.upgradePrice = Price(detail.upgradeButton = Btn(detail.gameObject, "Upgrade", detail, "OnUpgrade"));
            // The upgrade button gets its own CanvasGroup.
            detail.upgradeButton.gameObject.AddComponent<CanvasGroup>();
            detail.upgradeEquipPrice = Price(detail.upgradeEquipButton = Btn(detail.gameObject, "UpgradeEquip", detail, "OnUpgradeEquip"));
            detail.upgradeEquipButton.gameObject.AddComponent<CanvasGroup>();
            detail.sellButton = Btn(detail.gameObject, "Sell", detail, "OnSell");
            // These are the five popups made above. GetComponent<UIPopup> also finds the derived
            // popup components.
            foreach (var popup in new[] { "MessageBox", "ResponseEquipPopup", "ResponseCardPopup", "PromotePopup", "EquipDetail" })
                Prefab(popup).GetComponent<UIPopup>().DestroyOnClose = true;
        }

        // The networked tank (pool "CompleteTank"): the same prefab for the player, AI and NPCs.
        static void MakeTank()
        {
            // One object carries every tank component. The AI and NPCs use this same prefab.
            var tank = P("CompleteTank", typeof(Rigidbody), typeof(BoxCollider), typeof(NetworkIdentity), typeof(NetworkTransform),
                typeof(AudioSource), typeof(TankSetup), typeof(TankHealth), typeof(TankMovement), typeof(TankShooting),
                typeof(TankAI), typeof(TankExp), typeof(TankBuf));
            tank.tag = "Player";
            // The layer is looked up by its name, "Players".
            tank.layer = LayerMask.NameToLayer("Players");
            // Its assetId "1" must stay distinct from the item's "2".
            tank.GetComponent<NetworkIdentity>().assetId = NetworkHash128.Parse("1");
            // The overhead UI goes under this child; its CanvasGroup is on the Canvas object
            // itself.
            var canvas = Obj("Canvas", tank, typeof(CanvasGroup));

            var setup = tank.GetComponent<TankSetup>();
            setup.m_UICanvas = canvas;
            setup.m_Collider = tank.GetComponent<BoxCollider>();
            setup.m_NameText = Add<Text>(canvas, "Name");
            setup.NameBackground = Add<Image>(canvas, "NameBackground");
            setup.m_UnitNameText = Add<Text>(canvas, "UnitName");
            // Tier is a child of the unit-name text and has no field.
            Add<Image>(setup.m_UnitNameText.gameObject, "Tier");
            setup.UnitNameBackground = Add<Image>(canvas, "UnitNameBackground");
            // The first-place emblem starts hidden.
            setup.firstEmblem = Off(Obj("FirstEmblem", canvas, typeof(Animator)));
            setup.stars = Obj("Stars", canvas);

            var health = tank.GetComponent<TankHealth>();
            // The health bar goes under the tank's Canvas, so its CanvasGroup covers it too.
            health.m_HealthCanvas = Obj("HealthCanvas", canvas);
            health.m_Slider = Add<Slider>(health.m_HealthCanvas, "Slider");
            health.m_FillImage = Add<Image>(health.m_Slider.gameObject, "Fill");
            // The fume particles are a direct child of the tank, not of its canvas.
            health.m_FumeParticles = Add<ParticleSystem>(tank, "Fumes");
            health.m_LeftDustTrail = Obj("LeftDustTrail", tank);
            health.m_RightDustTrail = Obj("RightDustTrail", tank);

            var move = tank.GetComponent<TankMovement>();
            move.m_MovementAudio = tank.GetComponent<AudioSource>();
            // Both engine clips are empty AudioClip objects.
            move.m_EngineIdling = new AudioClip();
            move.m_EngineDriving = new AudioClip();
            move.m_dustTrail = Add<ParticleSystem>(tank, "DustTrail");
            // The Wheel collider is a child of the tank.
            move.Wheel = Add<WheelCollider>(tank, "Wheel");

            var ai = tank.GetComponent<TankAI>();
            ai.m_ReloadSlider = Add<Slider>(canvas, "Reload");
            ai.m_RapidReloadSlider = Add<Slider>(canvas, "RapidReload");
            // The target canvas hangs from the tank itself, outside the overhead Canvas.
            ai.m_targetCanvas = Obj("TargetCanvas", tank);
            // Marker has a Renderer but no field link.
            Obj("Marker", ai.m_targetCanvas, typeof(Renderer));
        }
    }
}
