/*
 * Keeps a networked tank's health, score and life state, and runs hit resolution, death and
 * respawn around them. Damage, Gain, OnZeroHealth and the Command methods change the SyncVars. The
 * hooks then refresh the health bar, damage popups and spawn effect on clients. ClientRpc and
 * TargetRpc calls carry death, respawn, upgrade and achievement events to clients. Shots are
 * resolved by coroutines started on the attacking tank: they work out effective armour from the
 * hit angle and call Damage on the target once per tick. When health reaches zero while the state
 * is alive, the killer gains experience and score, items drop and clients play the destruction
 * sequence.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using UnityEngine.Networking;
using System;

public class TankHealth : NetworkBehaviour
{
    /// <summary>
    /// Synced through the state SyncVar. OnStartClient switches the tank on only for alive and off
    /// only for dead, so ready leaves the visuals unchanged.
    /// </summary>
    public enum STATE
    {
        dead = 0,
        ready = 1,
        alive = 2,
    }

    public Color m_FullHealthColor = Color.green;           // The color the health bar will be when on full health.
    public Color m_ZeroHealthColor = Color.red;             // The color the health bar will be when on no health.
    public Slider m_Slider;                                 // The slider to represent how much health the tank currently has.
    public Image m_FillImage;                               // The image component of the slider.
    public ParticleSystem m_FumeParticles;                  // The particle system of the smoke fumes that will be emitted when the tank is destroyed.
    public GameObject m_TankRenderers;                      // This gameObject will be enabled whe the tank is spawned and disabled when dead.
    public GameObject m_HealthCanvas;
    public GameObject m_LeftDustTrail;
    public GameObject m_RightDustTrail;

    [HideInInspector]
    public TankSetup m_Setup;
    [HideInInspector]
    public TankManager m_Manager;

    /// <summary>
    /// With a hook, the hook receives the new value before the field is written, so
    /// OnCurrentHealthChanged can compare the old field with the incoming value.
    /// </summary>
    [SyncVar(hook = "OnCurrentHealthChanged"), HideInInspector]
	public float m_CurrentHealth;
    /// <summary>
    /// Synced without a hook. Gain adds one point per 10 health healed, and OnZeroHealth adds kill
    /// rewards to the killer's score.
    /// </summary>
    [SyncVar, HideInInspector]
    public int m_nScore;
    [SyncVar(hook = "OnCurrentStateChanged"), HideInInspector]
    public STATE state;

    /// <summary>
    /// Based only on health, not on state. ApplyDamageCoroutine uses it to stop further ticks on a
    /// destroyed target.
    /// </summary>
    public bool IsAlive { get { return m_CurrentHealth > 0; } }

    /// <summary>
    /// Seconds after spawnTime during which Damage ignores hits on non-NPC tanks.
    /// </summary>
    const float INVINCIBLE_TIME = 5.0f;
    float spawnTime;

    private void Awake()
    {
        m_Setup = GetComponent<TankSetup>();
    }

    private void OnEnable()
    {
        SetSpawnTime();
    }

    /// <summary>
    /// DestroyTank fades the CanvasGroup to 0, so alpha is restored here. The search includes
    /// inactive children.
    /// </summary>
    private void OnDisable()
    {
        CanvasGroup canvasGroup = gameObject.GetComponentInChildren<CanvasGroup>(true);
        canvasGroup.alpha = 1;
    }
    
	/// <summary>
	/// Brings a newly joining client's visuals in line with the synced state and health.
	/// </summary>
	public override void OnStartClient()
	{
		if (state == STATE.alive)
		{
			SetTankActive(true);
		}
		else if (state == STATE.dead)
		{
			SetTankActive(false);
		}
        SetHealthUI();
	}

    /// <summary>
    /// A positive amount is damage and a negative amount is healing, which is shown with a plus
    /// sign. The "0." format rounds to a whole number, so -12.4 shows "+12". The larger popup is
    /// used only when the local player's own tank takes damage. Popups outside the culling distance
    /// are skipped.
    /// </summary>
    void DamagePopup(float amount)
    {
        Vector3 position = this.transform.position;
        if (GameManager.IsInCullingDistance(position) == false)
            return;
        
        // check isPlayer
        GameObject object_me = GameManager.GetMyObject();

		bool useBigPopup = object_me == gameObject && amount > 0;
		Pool pool = useBigPopup ? SpawnManager.instance.GetPool("DamagePopupPlayer") : SpawnManager.instance.GetPool("DamagePopup");
		GameObject popup = pool.GetFromPool(position);
        
        Transform tf = popup.transform.Find("DamagePopupCanvas/TextDisplay");
        tf.GetComponent<Text>().text = amount < 0 ? string.Format("+{0:0.}", -amount) : string.Format("{0:0.}", amount);
    }

    /// <summary>
    /// Order matters: invincibility is checked first, then the armoured buff scales the amount,
    /// then health is reduced. OnZeroHealth runs only while the state is still alive, so further
    /// hits on a tank already at or below zero never pay out the kill twice. Health can go
    /// negative.
    /// </summary>
    public void Damage(GameObject owner, float amount)
    {
        if(isInvincibleTime())
            return;
        
        if(GetComponent<TankBuf>().isBufExists(TankBuf.Buf.armoured))
        {
            amount *= GameConst.BUF_BONUS_ARMOURED;
        }

        m_CurrentHealth -= amount;
        if (m_CurrentHealth <= 0 && state == STATE.alive)
        {
            OnZeroHealth(owner);
        }
    }
    
    /// <summary>
    /// Dead tanks are not healed. The score is taken from the requested amount before capping, so
    /// healing 25 at full health still adds 2 points.
    /// </summary>
    public void Gain(float amount)
    {
        if (m_CurrentHealth <= 0)
            return;
        
        m_nScore += (int)(amount/10);

        // Capped at the current MaxHP. Health is written only when the capped value actually
        // differs.
        float newHealth = Mathf.Min(m_CurrentHealth + amount, MaxHP);
        if (m_CurrentHealth != newHealth)
            m_CurrentHealth = newHealth;
    }

    /// <summary>
    /// The canvas width is max(100, MaxHP)/100, and the slider is rescaled so its visible width
    /// stays between 5 and 10 units. For MaxHP 350, bar_w is 3.5, slider_w is 5 and the scale is
    /// about 1.43. For MaxHP 1500, bar_w is 15, slider_w is 10 and the scale is about 0.67. The
    /// colour blends by the health fraction.
    /// </summary>
    void SetHealthUI()
    {
        // Adjust the value and colour of the slider.
        float bar_w = Mathf.Max(100.0f, MaxHP) / 100.0f;
        RectTransform rt = m_HealthCanvas.GetComponent<RectTransform>();
        rt.sizeDelta = new Vector2(bar_w, 1);

        float slider_w = Mathf.Clamp(bar_w, 5.0f, 10.0f);
        m_Slider.gameObject.transform.localScale = new Vector3(slider_w / bar_w, 1, 1);
        m_Slider.maxValue = MaxHP;
        m_Slider.value = m_CurrentHealth;
        m_FillImage.color = Color.Lerp(m_ZeroHealthColor, m_FullHealthColor, m_CurrentHealth / MaxHP);
    }
    
    /// <summary>
    /// Popups appear only for changes larger than 1 in either direction. No popup appears while the
    /// old health is at or below zero, so a respawn from 0 does not show a heal number. The field
    /// must be assigned here because the hook replaces the automatic assignment.
    /// </summary>
    void OnCurrentHealthChanged(float value)
    {
        if(m_CurrentHealth > 0)
        {
			float dmg = m_CurrentHealth - value;
			if (dmg > 1 || dmg < -1)
			{
				DamagePopup(dmg);
			}
        }

		m_CurrentHealth = value;
		SetHealthUI();
    }

    // server -> all
    void OnCurrentStateChanged(STATE state) // this is hook function and param come from synced variable.
    {
        // Assigned by hand for the same reason as the health hook. The newborn effect, shown only
        // for non-NPC tanks, is constrained to follow the tank.
        this.state = state;
        if (state == STATE.alive && !m_Setup.desc.isNPC)
        {
			GameObject effect = GameManager.ShowEffect(this.transform.position, "newborn", false);
            if (effect)
            {
                ObjectConstraint constraint;
                constraint = effect.GetComponent<ObjectConstraint>();
                constraint.target = this.gameObject.transform;
            }
        }
    }

    /// <summary>
    /// Returns an empty string when the country has no mapped name. OnZeroHealth checks for this
    /// with Length.
    /// </summary>
    string AchievementNameByCountry(string country)
    {
        string countryName = GameConst.GetAchievementCountryName(country);
        if (string.IsNullOrEmpty(countryName))
            return string.Empty;
        return "achievement_hunter__" + countryName;
    }

    /// <summary>
    /// Experience is max(5, tier×8), plus 20% of the victim's experience for player victims. A tier
    /// 3 player with 100 exp gives 24 + 20 = 44.
    /// </summary>
    void OnZeroHealth(GameObject owner)
    {
        int gainExp = Math.Max(5, m_Setup.desc.tier * 8);

        TankExp tankExp = GetComponent<TankExp>();
        if (!m_Setup.desc.isNPC) // kill player
            gainExp += (int)(tankExp.Exp * 0.2f);

        // give exp to killer
        owner.GetComponent<TankExp>().GainExp(gainExp);

        // The score multiplier is never below 1. A tier 3 victim killed by tier 5 gives max(1, −2)
        // = 1, so the score is 3. Player victims add half their score. NPC rewards are halved with
        // integer division: a tier 3 NPC killed by tier 1 gives 3×2/2 = 3.
        int tierDiff = Math.Max(1, m_Setup.desc.tier - owner.GetComponent<TankSetup>().desc.tier);
        int gainScore = Math.Max(1, m_Setup.desc.tier) * tierDiff;
        if (!m_Setup.desc.isNPC) // kill player
            gainScore += (int)(m_nScore * 0.5f);

        if (m_Setup.desc.isNPC)
            gainScore /= 2;
        
        TankHealth ownerHealth = owner.GetComponent<TankHealth>();
        ownerHealth.m_nScore += gainScore;
        
        // Null when the killer has no client connection, for example an NPC. Every TargetRpc below
        // is then skipped.
        NetworkConnection ownerConnection = owner.GetComponent<NetworkIdentity>().connectionToClient;
        
        if(!m_Setup.desc.isNPC)
        {
            if(ownerConnection != null)
                owner.GetComponent<TankExp>().TargetGainKill(ownerConnection);

            if ( ownerConnection != null && owner.GetComponent<TankSetup>().desc.on_kill.Length > 0)
            {
                owner.GetComponent<TankHealth>().TargetOnAchievement(ownerConnection, owner.GetComponent<TankSetup>().desc.on_kill);
            }
            
            // online only
            if (ownerConnection != null && owner.GetComponent<TankSetup>().desc.on_online_kill.Length > 0 && !isClient)
            {
                owner.GetComponent<TankHealth>().TargetOnAchievement(ownerConnection, owner.GetComponent<TankSetup>().desc.on_online_kill);
            }
            
            // country kill
            string countryName = AchievementNameByCountry(m_Setup.desc.country);
            if (ownerConnection != null && countryName.Length > 0)
            {
                owner.GetComponent<TankHealth>().TargetOnAchievement(ownerConnection, countryName);
            }
        }

        // Setting dead before the Rpc and the local deactivation keeps Damage from calling
        // OnZeroHealth again. The buffs are cleared.
        state = STATE.dead;
        this.GetComponent<TankBuf>().Clear();

        // Sends the victim's own client its final score as a string.
        NetworkConnection myConnection = GetComponent<NetworkIdentity>().connectionToClient;
        if (myConnection != null)
            TargetOnDestroy(myConnection, m_nScore.ToString());

        RpcOnZeroHealth(owner);

		InternalOnZeroHealth();
		SpawnItems();

		GameManager.s_Instance.RpcUpdateLeaderBoardUI();
    }

    /// <summary>
    /// Runs on the victim's client. It posts the result only when logged in there.
    /// </summary>
    [TargetRpc]
    public void TargetOnDestroy(NetworkConnection target, string resultInfo)
    {
        if (T1NetworkManager.t1logined)
            T1NetworkManager.PostCommand("/user/result.php", new { resultInfo }, null);
    }

    /// <summary>
    /// The TargetRpc reaches the owning client, and the extra check confirms this tank is that
    /// client's own object before granting the achievement.
    /// </summary>
    [TargetRpc]
    public void TargetOnAchievement(NetworkConnection target, string name)
    {
        GameObject object_me = GameManager.GetMyObject();
        if (object_me==gameObject)
            AchievementManager.DoAchievement(name);
    }

	/// <summary>
	/// Drops three items on a circle of radius 2, raised 2 units, at 0°, 120° and 240°. Each item
	/// is picked at random, with repeats allowed, among droppable items whose tier range includes
	/// this tank's tier.
	/// </summary>
	void SpawnItems()
	{
		int count = 3;      // item count

		ItemDescription[] items = Global.desc.item.Where(i => i.tier_min <= m_Setup.desc.tier && m_Setup.desc.tier <= i.tier_max && i.drop).ToArray();
		for (int n = 0; n < count; n++)
		{
			ItemDescription item = items[UnityEngine.Random.Range(0, items.Length)];

			float angle = (float)n / count * 2 * Mathf.PI;
			Vector3 position = transform.position + 2 * new Vector3(Mathf.Cos(angle), 0, Mathf.Sin(angle)) + new Vector3(0, 2, 0);

			Pool pool = SpawnManager.instance.GetPool("Item");
			GameObject itemObject = pool.GetFromPool(position);
			itemObject.GetComponent<Item>().Setup(item.id);
			NetworkServer.Spawn(itemObject, pool.assetId);
		}
	}

	void InternalOnZeroHealth()
	{
		SetTankActive(false);
	}

	// input
	// players own methods.
	#region Spawn
    [ClientRpc]
    public void RpcOnSelect()
    {
    }

	/// <summary>
	/// A matching reconnect ticket replaces the requested unit, equipment, enchant, research and
	/// transform. Health then comes from the ticket, or full health otherwise.
	/// </summary>
	[Command]
	public void CmdRequestSpawn(int unitId, int[] equips, int enchant, int research, string playerName, string ticket)
	{
		if(playerName != null)
            m_Manager.m_Setup.m_PlayerName = playerName;

        state = STATE.alive;
		GameManager.ReconnectInfo info = GameManager.s_Instance.GetReconnectInfo(ticket);

		if (info != null)
		{
			unitId = info.id;
			equips = info.equips;
			enchant = info.enchant;
			research = info.research;
			transform.position = new Vector3(info.posx, info.posy, info.posz);
            transform.rotation = Quaternion.Euler(0.0f, info.roty, 0.0f);
		}

        // ResetUnit runs before the maximum health is computed because the armour level comes from
        // the reset equipment.
        m_Setup.ResetUnit(unitId, equips, enchant, research);
        float maxHealth = Global.desc.get(unitId).RealHP(m_Setup.GetEquipLevel(EQUIP_TYPE.ARMOR));
        float health = info != null ? info.health : maxHealth;

        m_Manager.Respawn(unitId, equips, enchant, research, transform.position, transform.rotation, true, playerName, health);

        // The reconnect score and experience are restored after Respawn.
        if (info != null)
        {
            m_nScore = info.score;
            GetComponent<TankExp>().GainExp(info.exp);
        }
    }

    [Command]
	public void CmdRequestUpgrade(int unitId, int[] equips, int enchant, int research)
	{
		m_Manager.Upgrade(unitId, equips, enchant, research);
    }

    [Command]
    public void CmdRequestContinue(bool start4)
    {
		// The key is returned only to this tank's own client through TankSetup, with the alert
		// turned off.
		string reconnectedKey = GameManager.s_Instance.GetReconnectedKey(m_Manager, true, start4);

        bool showAlert = false;
        NetworkIdentity ni = GetComponent<NetworkIdentity>();
        m_Setup.TargetContinue(ni.connectionToClient, reconnectedKey, showAlert);
    }

	#endregion Spawn

	#region Destory
	/// <summary>
	/// Runs on every client. Zeroing health locally makes IsAlive false and stops the health hook
	/// from showing popups until respawn.
	/// </summary>
	[ClientRpc]
	void RpcOnZeroHealth(GameObject owner)
	{
		if (GameManager.s_Instance != null)
			GameManager.s_Instance.KillMessage(owner, gameObject);

        m_CurrentHealth = 0f;

        StartCoroutine(DestroyTank(m_Manager));

        InternalOnZeroHealth();
	} // server destroy

    /// <summary>
    /// ending is true only on the client that owns the dying tank. That client records the death,
    /// shows the result popup, greys the screen and freezes the camera. All clients sink the tank 5
    /// units and fade its canvas over 2 seconds. The routine then waits 4 more seconds if a result
    /// exists, shows Continue to the owner, waits 6 seconds and returns the owner to the lobby.
    /// </summary>
    IEnumerator DestroyTank(TankManager tank)
	{
        if (GameManager.s_Instance == null)
		{
			yield break;
		}

		bool ending = GameManager.GetMyObject() == gameObject;
        ColorCorrectionCurves colorCorrection = null;

        if (ending)
		{
			Global.userData.AddDeath(m_Setup.desc.id);
		}
		
        if (ending)
        {
            // local player dead. ending process
            if (GameManager.s_Instance)
                GameManager.s_Instance.popupResult.gameObject.SetActive(true);

            if (Camera.main)
                colorCorrection = Camera.main.gameObject.GetComponent<ColorCorrectionCurves>();
            if (colorCorrection)
                colorCorrection.enabled = true;

            if (CameraControl.sInstance)
                CameraControl.sInstance.enabled = false;
        }

		if (tank != null && tank.m_Instance)
		{
			tank.m_Instance.GetComponent<TankExp>().RefreshUI();

			GameManager.ShowEffect(tank.m_Instance.transform.position, "ef_expolsion_die", true);

			Vector3 start = tank.m_Instance.transform.position;

			CanvasGroup canvasGroup = tank.m_Instance.GetComponentInChildren<CanvasGroup>();

            // t runs from 0 to 1 across the fade. The tank object is checked again inside because
            // it can be destroyed mid-fade.
            yield return StartCoroutine(Util.DoFade(2f,
                delegate (float t) {
                    if (tank!=null && tank.m_Instance && tank.m_Setup.tankPrefab!=null)
                        tank.m_Setup.tankPrefab.transform.position = start - Vector3.up * t * 5;
                    if (canvasGroup)
                        canvasGroup.alpha = Mathf.Lerp(1, 0, t);
                    if (ending && colorCorrection )
                        colorCorrection.saturation = Mathf.Lerp(1, 0, t);
                }));
        }

        if (tank!=null && tank.m_Instance && tank.m_Health)
			tank.m_Health.m_FumeParticles.Stop();

        if (GameManager.s_Instance)
        {
            if (GameManager.s_Instance.popupResult.isResultExists)
                yield return new WaitForSeconds(4.0f);
            if (ending)
                GameManager.s_Instance.ShowContinue();
        }
        yield return new WaitForSeconds(6.0f);

        if (ending)
        {
			App.PlayAdAndBackToLobby();
        }
	}
	#endregion Destory

    #region Damage
    /// <summary>
    /// Called from OnEnable. It is public so other code can restart the invincibility window.
    /// </summary>
    public void SetSpawnTime()
    {
        spawnTime = Time.time;
    }

    /// <summary>
    /// NPCs are never invincible.
    /// </summary>
    public bool isInvincibleTime()
    {
        return !m_Setup.desc.isNPC && Time.time < (spawnTime + INVINCIBLE_TIME);
    }
	#endregion End Damage

	#region Spawn
	/// <summary>
	/// Applies a respawn on every client: spawn transform, manager reset, unit setup and the health
	/// sent by the server.
	/// </summary>
	[ClientRpc]
	public void RpcOnRespawn(int unitId, int[] equips, int enchant, int research, Vector3 spawnPosition, Quaternion spawnRotation, bool showEffect, string playerName, float hp)
	{
        state = STATE.alive;

		m_Manager.m_SpawnPosition = spawnPosition;
		m_Manager.m_SpawnRotation = spawnRotation;
        m_Manager.Reset();

        m_Setup.m_PlayerName = playerName;
        m_Setup.ResetUnit(unitId, equips, enchant, research);
        m_CurrentHealth = hp;
        
        if (showEffect)
            SpawnEffect();
    }

    void SpawnEffect()
    {
        GameManager.ShowEffect(transform.position, "levelup_smoke", true);
    }

	/// <summary>
	/// The health ratio is taken before RpcOnUpgrade, which resets the unit wherever it runs. The
	/// tank then heals 30% of its maximum, capped at full. 500/1000 becomes 0.8, which is 960 if
	/// the new maximum is 1200.
	/// </summary>
	public void UpgradeTo(int unitId, int[] equips, int enchant, int research)
	{
		float before_ratio = m_CurrentHealth / MaxHP;

		RpcOnUpgrade(unitId, equips, enchant, research);

		float hp_ratio = Mathf.Min(1, before_ratio + 0.3f);
		m_CurrentHealth = MaxHP * hp_ratio;
	}

    [ClientRpc]
    public void RpcOnUpgrade(int unitId, int[] equips, int enchant, int research)
    {
        m_Setup.ResetUnit(unitId, equips, enchant, research);
        GetComponent<TankExp>().RefreshUI();
        SetHealthUI();
        SpawnEffect();
        if (GameManager.GetMyObject() == gameObject && this.m_Setup.desc.on_upgrade.Length > 0)
            AchievementManager.DoAchievement(m_Setup.desc.on_upgrade);
    }

	/// <summary>
	/// Stop plus Clear removes leftover smoke when the tank revives. Control is switched together
	/// with the colliders and UI.
	/// </summary>
	void SetTankActive(bool active)
    {
        // These are the colliders that will be used to detect impact with collider from bullet.
        m_Setup.m_Collider.enabled = active;

        // Start the instantiated particle systems.
        if (!active)
        {
            m_FumeParticles.Play();
            m_Setup.SetMaterialColor(false);
        }
        else
        {
            m_FumeParticles.Stop();
            m_FumeParticles.Clear();
            m_Setup.SetMaterialColor(true);
        }

        m_HealthCanvas.SetActive(active);
        m_LeftDustTrail.SetActive(active);
        m_RightDustTrail.SetActive(active);
        
        if (active)
            m_Manager.EnableControl();
        else
            m_Manager.DisableControl();
	}

	/// <summary>
	/// Depends on the current unit and its armour level, so it changes after every ResetUnit.
	/// </summary>
	float MaxHP { get { return m_Setup.desc.RealHP(m_Setup.GetEquipLevel(EQUIP_TYPE.ARMOR)); } }

	public void SetDefaults()
	{
        m_CurrentHealth = MaxHP;
        state = STATE.alive;
        m_nScore = 0;

		SetTankActive(true);
    }
    #endregion Spawn

    #region Hit & Factor

    /// <summary>
    /// Fire starts at 3–5% of the target's maximum health. FIRE_DAMAGE_INTERVAL is also the decay
    /// factor per tick. With a maximum of 1000 and a start of 40, the ticks are 40, 32, 25.6, 20.5
    /// and 16.4, about 134 in total, 0.8 s apart.
    /// </summary>
    const float FIRE_DAMAGE_MIN = 0.03f;
    const float FIRE_DAMAGE_MAX = 0.05f;
    const float FIRE_DAMAGE_INTERVAL = 0.8f;
    const int FIRE_DAMAGE_COUNT = 5;

    /// <summary>
    /// Runs on the attacker's behaviour. Each tick still passes through Damage's invincibility and
    /// armour checks.
    /// </summary>
    IEnumerator ApplyFireDamageCoroutine(TankHealth targetHealth)
    {
        GameObject owner = this.gameObject;
        GameObject target = targetHealth.gameObject;
        
        float startDamage = UnityEngine.Random.Range(FIRE_DAMAGE_MIN, FIRE_DAMAGE_MAX) * targetHealth.MaxHP;
        float damage = startDamage;
        for (int i=0; i<FIRE_DAMAGE_COUNT; ++i)
        {
            targetHealth.Damage(owner, damage);
            damage *= FIRE_DAMAGE_INTERVAL;
            yield return new WaitForSeconds(FIRE_DAMAGE_INTERVAL);
        }
    }

    /// <summary>
    /// shotAngle is the angle between the target's forward and the shot direction, and frontAngle
    /// is atan(width/length); a 3×6 collider gives about 0.46 rad. Above π − frontAngle the shot is
    /// head-on, so front armour is used. Below frontAngle it hits from behind. Otherwise it hits
    /// the side. Player armour is divided by the cosine of the surface angle, so 100 armour at 60°
    /// becomes 200.
    /// </summary>
    public IEnumerator ApplyDamageCoroutine(Vector3 shotDirection, Vector3 position, TankHealth targetHealth, Description desc, int enchantLevel, int researchLevel, ParticleSystem effect)
    {
        GameObject owner = this.gameObject;
        GameObject target = targetHealth.gameObject;
        
        Vector3 diff = position - target.transform.position;
        Description targetDesc = targetHealth.GetComponent<TankSetup>().desc;
        Vector3 targetDirection = (target.transform.rotation * Vector3.forward);

        float shotAngle = Mathf.Acos(Vector3.Dot(targetDirection, shotDirection));
        float frontAngle = Mathf.Atan(targetHealth.m_Setup.m_Collider.size.x / targetHealth.m_Setup.m_Collider.size.z);
        
        bool backAttack = false;
        
        float baseArmor; 
        float surfaceAngle;
        if(Mathf.PI - frontAngle < shotAngle)
        {
            baseArmor = targetDesc.armor_front;
            surfaceAngle = Mathf.PI - shotAngle;
        }
        else if(frontAngle > shotAngle)
        {
            backAttack = true;
            baseArmor = targetDesc.armor;
            surfaceAngle = shotAngle;
        }
        else
        {
            baseArmor = targetDesc.armor;
            surfaceAngle = Mathf.Abs(Mathf.PI/2 - shotAngle);
        }
        float finalArmor = targetDesc.isNPC ? baseArmor : baseArmor / Mathf.Cos(surfaceAngle);

        // A missing target skips the tick, while a target that is no longer alive ends the volley.
        for (int i=0; i < desc.damage_count; ++i)
        {
            if (target == null || targetHealth == null)
                continue;
            
            if (targetHealth.IsAlive == false)
                break;

            float damage;
            if (desc.splash > 0)
            {
                // The first 3 units of distance do not reduce splash damage. Armour lowers damage
                // linearly to half at 160, and Lerp clamps its factor. For splash 6, distance 5
                // and armour 80, the rate is 0.667 and the factor 0.75, so a 100–200 range gives
                // 125.
                float offset = Mathf.Max(0, diff.magnitude - 3.0f);
                float splashMaxRadius = desc.splash;
                float splashRateBydistance = (splashMaxRadius-offset) / splashMaxRadius;
                float decreasedRateByArmor = Mathf.Lerp(1.0f, 0.5f, finalArmor/160.0f);
                damage = Mathf.Lerp(decreasedRateByArmor*desc.damage_min, decreasedRateByArmor*desc.damage_max, splashRateBydistance);
            }
            else
            {
                float researchRate = 1.0f + GameConst.RESEARCH_PENETRATION_BONUS * 0.01f * researchLevel;
                // Research scales the penetration roll by a percentage per level. A hit penetrates
                // when the roll exceeds the effective armour.
                bool penetrated = (UnityEngine.Random.Range(researchRate * desc.penetration_min, researchRate * desc.penetration_max) > finalArmor);

                // Rear hits on players have a 15% chance to start fire damage regardless of
                // penetration. The flame visuals are sent to clients separately.
                if(backAttack && !targetDesc.isNPC && UnityEngine.Random.Range(0, 100) < 15)
                {
                    targetHealth.RpcHitEffect(targetHealth.transform.position, FIRE_DAMAGE_COUNT, FIRE_DAMAGE_INTERVAL, "ef_flameDamage");
                    TankHealth ownerHealth = owner.GetComponent<TankHealth>();
                    ownerHealth.StartCoroutine(ownerHealth.ApplyFireDamageCoroutine(targetHealth));
                }

                damage = UnityEngine.Random.Range(desc.damage_min, desc.damage_max);
                if (penetrated)
				{
					GameManager.s_Instance.RpcEffect(effect.name, target.transform.position + diff);
				}
				else
				{
					// A non-penetrating hit starts at zero but still receives the damage-buff
					// bonus and enchant scaling below.
					damage = 0;

					GameManager.s_Instance.RpcEffect("ef_NonPenetration", position);
                }
            }

            // damage buff rate up
            if(GetComponent<TankBuf>().isBufExists(TankBuf.Buf.damage))
            {
                // The buff bonus is spread over whichever is larger, clip_size or damage_count.
                damage += GameConst.BUF_BONUS_DAMAGE / Mathf.Max(desc.clip_size, desc.damage_count);
            }

            damage *= 1.0f + GameConst.ENCHANT_DAMAGE_BONUS * 0.01f * enchantLevel;
            
            damage = Mathf.Max(0, damage);

            targetHealth.Damage(owner, damage);
            // Each tick waits clip_reload seconds, so a volley lasts damage_count × clip_reload.
            yield return new WaitForSeconds(desc.clip_reload);
        }
    }

    [ClientRpc]
    public void RpcHitEffect(Vector3 position, int count, float interval, string effectName)
    {
        // particle must be created in client side. it can't be propagated to client by NetworkServer
        StartCoroutine(ApplyHitEffectCoroutine(position, count, interval, effectName));
    }

    /// <summary>
    /// The offset from the tank is kept, so each repeat appears at the same spot relative to the
    /// moving tank, and a constraint attaches it when present.
    /// </summary>
    public IEnumerator ApplyHitEffectCoroutine(Vector3 position, int count, float interval, string effectName)
    {
        Vector3 diff = position - transform.position;
        for(int i=0; i<count; ++i)
        {
            GameObject effect = GameManager.ShowEffect(this.transform.position + diff, effectName, true);
            if (effect)
            {
                ObjectConstraint constraint;
                constraint = effect.GetComponent<ObjectConstraint>();
                if (constraint)
                {
                    constraint.target = this.gameObject.transform;
                }
            }
            yield return new WaitForSeconds(interval);
        }
    }
    #endregion Damage
}
