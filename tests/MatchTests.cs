/*
 * End-to-end tests of a solo match on GameTest's simulated host. Each test starts a match, moves
 * tanks into place and drives damage, pickups, experience or touch input. It then waits in game
 * time and checks tank state, UI text and pooled objects. Me and Others are read again from
 * GameManager on every access, so they follow respawns and unit resets. Clear and Stage move the
 * other tanks so that only a chosen AI tank is near the player's, and DropItem puts a pickup into
 * play through the Item pool.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;

public class MatchTests : GameTest
{
    static GameObject Me { get { return GameManager.GetMyObject(); } }

    /// <summary>
    /// Entries are compared by instance, so only the player's own tank is left out. The array is
    /// rebuilt on each call, so an index such as Others[0] reflects the current tank list.
    /// </summary>
    static TankManager[] Others { get { return GameManager.m_Tanks.Where(t => t.m_Instance != Me).ToArray(); } }

    static void WaitUntil(Func<bool> done, float max)
    {
        // Polls done every 0.1 s of game time for at most max seconds; max 10 gives up to 100
        // polls.
        for (float t = 0; t < max && !done(); t += 0.1f)
            Wait(0.1f);
        // done is called once more here, so a condition that turned true on the last step still
        // passes.
        Assert.True(done());
    }

    // Every other tank far out of sight of the player's and of each other.
    static void Clear()
    {
        // Each tank gets its own x (1000, 1100, 1200, ...), so they never overlap.
        int i = 0;
        foreach (var t in Others)
            t.m_Instance.transform.position = new Vector3(1000 + 100 * i++, 0, 1000);
    }

    // An AI tank dist ahead of the player's tank and facing away; the others far away.
    static TankManager Stage(float dist)
    {
        Clear();
        // Picks the first tank that is not an NPC and whose AI moves; First throws if the match
        // has no such tank.
        var victim = Others.First(t => !t.m_Setup.desc.isNPC && t.m_AI.AI_Move);
        var me = Me.transform;
        // me.rotation * forward is the player's facing, so dist 38 puts the victim 38 units
        // straight ahead. Copying the rotation below turns it away from the player.
        victim.m_Instance.transform.position = me.position + me.rotation * Vector3.forward * dist;
        victim.m_Instance.transform.rotation = me.rotation;
        return victim;
    }

    // A pickup dropped as the server drops one (TankHealth.SpawnItems).
    static GameObject DropItem(int itemId, Vector3 position)
    {
        Pool pool = SpawnManager.instance.GetPool("Item");
        GameObject obj = pool.GetFromPool(position);
        // Setup runs before NetworkServer.Spawn, so the item id is already set when the object is
        // spawned.
        obj.GetComponent<Item>().Setup(itemId);
        // pool.assetId is the same id that SpawnManager.SpawnObject turns into an Item, as the
        // pool test below checks.
        NetworkServer.Spawn(obj, pool.assetId);
        return obj;
    }

    [Fact]
    public void Job27_SoloMatch_SpawnsTanksFightsAndScoresAKill()
    {
        StartSolo();
        int unit = Global.userData.lastUnitId;
        Assert.Equal(unit, Me.GetComponent<TankSetup>().desc.id);
        Assert.Contains(Others, t => t.m_Setup.desc.isNPC);
        // Kills are read before the fight and default to 0 when the unit has no stat entry yet, so
        // the +1 check also works for a first kill.
        int kills = Global.userData.unitStat.TryGetValue(unit, out var stat) ? stat.kill : 0;
        var victim = Stage(38);
        victim.m_AI.setTarget(Me);
        // Lowering the victim to 80 health shortens the fight so it can end within the 10 s limit
        // below.
        victim.m_Health.m_CurrentHealth = 80;
        WaitUntil(() => !victim.m_Health.IsAlive, 10);
        // The victim must end less than 30 units from the player, showing the fight stayed at
        // close range.
        Assert.True((victim.m_Instance.transform.position - Me.transform.position).magnitude < 30);
        Wait(0.2f);
        // The Shell pool must hold at least one object, showing shells were taken from it during
        // the fight.
        Assert.NotEmpty(SpawnManager.instance.GetPool("Shell").m_Pool);
        var gm = Live<GameManager>();
        Assert.True(gm.m_KillText.gameObject.activeSelf);
        Assert.Equal("You destroyed " + victim.m_Setup.m_PlayerName, gm.m_KillText.text);
        Assert.Contains(Me.GetComponent<TankSetup>().m_PlayerName + " - 1", gm.m_LeaderBoardText.text);
        Assert.DoesNotContain(victim.m_Setup.m_PlayerName, gm.m_LeaderBoardText.text);
        // 8 is the kill base, max(5, 8 * 1), and 20 / 5 = 4 is a fifth of a victim holding 20 exp,
        // giving 12.
        Assert.Equal(8 + 20 / 5, Me.GetComponent<TankExp>().Exp);
        Assert.Equal(kills + 1, Global.userData.unitStat[unit].kill);

        // An AI tank half a metre short of its target point drives at a quarter throttle.
        var ai = Others.First(t => t.m_AI.AI_Move && t.m_Health.IsAlive).m_Movement;
        // ClearPath drops any route, so the point half a unit ahead is the only goal. One
        // Host.Step runs a single movement update before the input is read.
        ai.ClearPath();
        ai.SetTargetTo(ai.transform.position + ai.transform.rotation * Vector3.forward * 0.5f);
        Host.Step();
        // The range 0.2 to 0.3 brackets a quarter, 0.25.
        Assert.InRange(ai.GetMovementInput(), 0.2f, 0.3f);
        NoErrors();
    }

    [Fact]
    public void Job28_TierUpgrade_FullExpBarOffersNextUnitsAndUpgrades()
    {
        Wait(3);
        // The equipment record is mounted in unit 100 before the match starts, so the starting
        // tank loads it; the armour level 4 checked below comes from it.
        Global.userData.inventory.Add(new RESPONSE_EQUIPMENT { seq = 900, eid = 103, mounted_in = 100 });
        StartSolo();
        Assert.Equal(4, Me.GetComponent<TankSetup>().GetEquipLevel(EQUIP_TYPE.ARMOR));
        var popup = Live<GameManager>().popupUpgrade;
        Assert.False(popup.gameObject.activeSelf);
        // GetTierExp(1) is the exp that fills tier 1, so the bar is full and the popup must open.
        Me.GetComponent<TankExp>().GainExp(TankExp.GetTierExp(1));
        Wait(0.5f);
        Assert.True(popup.gameObject.activeSelf);
        var card = Find("UI/PopupUpgrade/Contents").GetComponentInChildren<UnitCard>();
        Assert.Equal(101, card.unitId);
        Assert.True(card.GetComponent<Button>().Click());
        Wait(1);
        Assert.Equal(101, Me.GetComponent<TankSetup>().desc.id);
        // After switching to unit 101 the armour level is 0, so equipment mounted in unit 100 does
        // not carry over.
        Assert.Equal(0, Me.GetComponent<TankSetup>().GetEquipLevel(EQUIP_TYPE.ARMOR));
        Assert.False(popup.gameObject.activeSelf);
        NoErrors();
    }

    [Fact]
    public void Job29_Items_SpawnerAndDeathDropsArePickedUpAndBuffsExpire()
    {
        StartSolo();
        var spawned = UnityEngine.Object.FindObjectsOfType<Item>();
        // The map's own spawner has placed exactly one item by the time the match starts.
        Assert.Single(spawned);
        // Moving the item onto the player's tank picks it up within 0.1 s: exp becomes 10 and the
        // item is deactivated.
        spawned[0].transform.position = Me.transform.position;
        Wait(0.1f);
        Assert.Equal(10, Me.GetComponent<TankExp>().Exp);
        Assert.False(spawned[0].gameObject.activeSelf);

        var victim = Stage(15);
        victim.m_Health.m_CurrentHealth = 80;
        WaitUntil(() => !victim.m_Health.IsAlive, 10);
        // A kill drops three items within 4 units of where the victim died.
        Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<Item>().Count(i => (i.transform.position - victim.m_Instance.transform.position).magnitude < 4));

        var buf = Me.GetComponent<TankBuf>();
        DropItem((int)TankBuf.Buf.armoured, Me.transform.position);
        Wait(0.1f);
        // The armoured buf is active after 0.1 s and gone 10 s later.
        Assert.True(buf.isBufExists(TankBuf.Buf.armoured));
        Wait(10);
        Assert.False(buf.isBufExists(TankBuf.Buf.armoured));
        NoErrors();
    }

    [Fact]
    public void Job29_Pickups_RapidAndSpeedLastTheirTimeAndHpHeals()
    {
        StartSolo();
        Clear();
        var rapid = Me.GetComponent<TankAI>().m_RapidReloadSlider.gameObject;
        var body = Me.GetComponent<Rigidbody>();
        // topSpeed moves the body to the origin, gives it a velocity far above any cap and waits
        // one 0.02 s step. Dividing the distance moved by 0.02 gives the speed the tank allowed,
        // and velocity is zeroed again afterwards.
        Func<float> topSpeed = () => { body.position = Vector3.zero; body.velocity = new Vector3(100, 0, 0); Wait(0.02f); var v = body.position.magnitude / 0.02f; body.velocity = Vector3.zero; return v; };
        // 40 / 3.6 ≈ 11.111 units per second, checked to 3 decimals; the speed buf raises it to 50
        // / 3.6 ≈ 13.889.
        Assert.Equal(40 / 3.6f, topSpeed(), 3);
        Assert.False(rapid.activeSelf);
        DropItem((int)TankBuf.Buf.rapid, Me.transform.position);
        DropItem((int)TankBuf.Buf.speed, Me.transform.position + Vector3.up);
        Wait(0.1f);
        Assert.True(rapid.activeSelf);
        Assert.Equal(50 / 3.6f, topSpeed(), 3);
        Wait(10);
        Assert.False(rapid.activeSelf);
        Assert.Equal(40 / 3.6f, topSpeed(), 3);

        Clear();
        var health = Me.GetComponent<TankHealth>();
        int score = health.m_nScore;
        // Another tank deals damage that leaves exactly 50 health.
        health.Damage(Others[0].m_Instance, health.m_CurrentHealth - 50);
        DropItem(10010, Me.transform.position);
        Wait(0.1f);
        // Item 10010 heals 100, from 50 to 150, and adds 10 to the score.
        Assert.Equal(150, health.m_CurrentHealth, 3);
        Assert.Equal(score + 10, health.m_nScore);
        NoErrors();
    }

    // Killer's exp and score for a kill: base max(5, 8 * tier), plus a fifth of a player's exp and half its score; halved for NPCs.
    [Theory]
    [InlineData(100, 102, 280, 10, 24 + 56, 3 * 2 + 5)]
    [InlineData(102, 100, 20, 0, 8 + 4, 1)]
    [InlineData(100, 1000, 20, 8, 8, 0)]
    public void TankHealth_Kill_GivesKillerExpAndScoreByTier(int killer, int victim, int victimExp, int victimScore, int exp, int score)
    {
        StartSolo();
        Clear();
        // For the first 3 s after spawning a tank takes no damage (see the Damage test below), so
        // the match waits before the lethal hit.
        Wait(3);
        Me.GetComponent<TankSetup>().ResetUnit(killer, new int[0], 0, 0);
        var v = Others.First(t => t.m_Setup.desc.isNPC);
        v.m_Setup.ResetUnit(victim, new int[0], 0, 0);
        // Reset clears the victim's exp before GainExp, so victimExp is its whole total.
        v.m_Instance.GetComponent<TankExp>().Reset();
        v.m_Instance.GetComponent<TankExp>().GainExp(victimExp);
        v.m_Health.m_nScore = victimScore;
        // 10000 is more than any unit's health here, so one call kills.
        v.m_Health.Damage(Me, 10000);
        Assert.False(v.m_Health.IsAlive);
        // First row: a tier-3 victim gives a base of 24, and 280 / 5 = 56 makes 80 exp. For the
        // score, 6 plus half of 10, which is 5, makes 11.
        Assert.Equal(exp, Me.GetComponent<TankExp>().Exp);
        Assert.Equal(score, Me.GetComponent<TankHealth>().m_nScore);
        NoErrors();
    }

    [Fact]
    public void Job30_TouchControl_StickSteersAndTapTargets()
    {
        StartSolo();
        var move = Me.GetComponent<TankMovement>();
        var heading = Me.transform.rotation;
        // A finger resting off the tanks before the stick's, so the tap below is listed first.
        Input.Finger(2, TouchPhase.Began, new Vector2(5000, 5000));
        Wait(0.1f);
        Input.Finger(1, TouchPhase.Began, new Vector2(100, 300));
        Wait(0.1f);
        // A 50-pixel drag of the stick finger gives a movement input of magnitude 0.5.
        Input.Finger(1, TouchPhase.Moved, new Vector2(100, 350));
        Wait(1);
        Assert.Equal(0.5f, Math.Abs(move.GetMovementInput()), 3);
        // The heading changes too, so the stick steers as well as drives.
        Assert.NotEqual(heading, Me.transform.rotation);

        var other = Stage(10).m_Instance;
        var p = other.transform.position;
        // The tap uses the tank's world x and z as its screen position.
        Input.Finger(2, TouchPhase.Began, new Vector2(p.x, p.z));
        Wait(0.1f);
        Assert.Same(other, Me.GetComponent<TankAI>().GetTarget());
        // A targeted tank shows its target canvas.
        Assert.True(other.GetComponent<TankAI>().m_targetCanvas.activeSelf);
        Input.Finger(2, TouchPhase.Ended, new Vector2(p.x, p.z));
        Input.Finger(1, TouchPhase.Ended, new Vector2(100, 350));
        Wait(0.1f);
        // Lifting both fingers brings movement input back to 0.
        Assert.Equal(0, move.GetMovementInput());
        NoErrors();
    }

    // Hits on a tank facing +z: front = a shell flying -z, side = +x, back = +z; offset: blast centre from the tank.
    [Theory]
    [InlineData(100, 102, "front", 0, 0, false, 0, 0)]
    [InlineData(100, 102, "side", 0, 0, false, 90, 110)]
    [InlineData(100, 102, "back", 0, 0, false, 90, 140)]
    [InlineData(301, 1000, "front", 0, 0, false, 112.5, 112.5)]
    [InlineData(301, 1000, "side", 6, 0, false, 113.90625, 113.90625)]
    [InlineData(301, 1000, "front", 0, 4, true, 255, 255)]
    public void TankHealth_ApplyDamage_ArmourBySideSplashEnchantAndDamageBuf(int shooter, int target, string from, float offset, int enchant, bool damageBuf, float min, float max)
    {
        StartSolo();
        Clear();
        // Waits out the 3 s spawn protection so the hit counts.
        Wait(3);
        var me = Me.GetComponent<TankHealth>();
        if (damageBuf)
            Me.GetComponent<TankBuf>().AddBuf((int)TankBuf.Buf.damage, 10);
        var victim = Others.First(t => t.m_Setup.desc.isNPC).m_Health;
        // The victim sits far from the player's tank and faces +z, as the direction table above
        // assumes.
        victim.transform.position = new Vector3(500, 0, 500);
        victim.transform.rotation = Quaternion.identity;
        victim.m_Setup.ResetUnit(target, new int[0], 0, 0);
        victim.m_CurrentHealth = 600;
        var dir = from == "front" ? -Vector3.forward : from == "side" ? Vector3.right : Vector3.forward;
        var fx = SpawnManager.instance.GetPool("Explosion").m_Prefab.GetComponent<ParticleSystem>();
        // Damage is read with no wait, so it must be applied in the coroutine's first synchronous
        // step.
        me.StartCoroutine(me.ApplyDamageCoroutine(dir, victim.transform.position + Vector3.right * offset, victim, Global.desc.get(shooter), enchant, 0, fx));
        float damage = 600 - victim.m_CurrentHealth;
        // Some rows allow a range, for example a side hit by unit 100 on unit 102 deals 90 to 110.
        Assert.InRange(damage, min - 0.01f, max + 0.01f);
        NoErrors();
    }

    [Fact]
    public void TankHealth_Damage_NoneWhileInvincibleAFifthWhenArmoured()
    {
        StartSolo();
        Clear();
        var me = Me.GetComponent<TankHealth>();
        var npc = Others.First(t => t.m_Setup.desc.isNPC).m_Instance;
        me.Damage(npc, 100);
        // Within 3 s of spawning the hit does nothing, so health stays at its starting 300.
        Assert.Equal(300, me.m_CurrentHealth);
        Wait(3);
        me.Damage(npc, 100);
        Assert.Equal(200, me.m_CurrentHealth);
        Me.GetComponent<TankBuf>().AddBuf((int)TankBuf.Buf.armoured, 10);
        me.Damage(npc, 100);
        // Armoured cuts 100 damage to a fifth, 20, leaving 180.
        Assert.Equal(180, me.m_CurrentHealth, 3);
        NoErrors();
    }

    [Fact]
    public void TankExp_Tiers_BarSpansTheTierAndAFullBarOffersTheUpgrade()
    {
        StartSolo();
        Clear();
        var exp = Me.GetComponent<TankExp>();
        var bar = Find("UI/ExpCanvas/Slider");
        var popup = Live<GameManager>().popupUpgrade;
        // Each tuple holds the unit, the exp gained from zero, the expected bar span and value,
        // and whether the popup shows. For unit 101, 60 exp fills 40 of an 80 span, so its tier
        // starts at 20 exp; 150 exp caps the bar at 80 and fills it.
        foreach (var (unit, gain, span, value, full) in new[] { (100, 10, 20, 10, false), (101, 60, 80, 40, false), (101, 150, 80, 80, true) })
        {
            exp.Reset();
            Me.GetComponent<TankSetup>().ResetUnit(unit, new int[0], 0, 0);
            exp.GainExp(gain);
            Wait(0.5f);
            var slider = bar.GetComponent<Slider>();
            Assert.Equal((span, value), ((int)slider.maxValue, (int)slider.value));
            Assert.Equal(full, popup.gameObject.activeSelf);
        }
        Me.GetComponent<TankSetup>().ResetUnit(102, new int[0], 0, 0);
        // Unit 102 hides the bar, gaining exp does not bring it back, and switching back to 101
        // shows it again.
        Assert.False(bar.activeSelf);
        exp.GainExp(5);
        Assert.False(bar.activeSelf);
        Me.GetComponent<TankSetup>().ResetUnit(101, new int[0], 0, 0);
        Assert.True(bar.activeSelf);
        NoErrors();
    }

    [Fact]
    public void SpawnManager_Pool_ReusesUnspawnedDropsDestroyedAndGrows()
    {
        Wait(1);
        var sm = SpawnManager.instance;
        var pool = sm.GetPool("Explosion");
        var a = pool.GetFromPool(new Vector3(1, 2, 3));
        Assert.True(a.activeSelf);
        Assert.Equal(new Vector3(1, 2, 3), a.transform.position);
        var b = pool.GetFromPool(Vector3.zero);
        Assert.NotSame(a, b);
        sm.UnSpawnObject(a);
        // An unspawned object is handed out again before any new one is made.
        Assert.Same(a, pool.GetFromPool(Vector3.zero));
        sm.UnSpawnObject(b);
        // b is destroyed while it waits in the free list. The next GetFromPool must skip it and
        // make a fresh object, so the pool then lists a and c.
        UnityEngine.Object.Destroy(b);
        Wait(0.1f);
        var c = pool.GetFromPool(Vector3.zero);
        Assert.True(c != null && c != a);
        Assert.Equal(2, pool.m_Pool.Count);
        var item = sm.SpawnObject(Vector3.up, SpawnManager.instance.GetPool("Item").assetId);
        Assert.NotNull(item.GetComponent<Item>());
        // An asset id that no pool has gives null.
        Assert.Null(sm.SpawnObject(Vector3.up, NetworkHash128.Parse("99")));
    }
}
