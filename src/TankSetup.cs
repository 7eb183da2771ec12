/*
 * Sets up a networked tank. It stores the unit, equipment, enchant and research levels as synced
 * state, spawns the unit's visual prefab under the tank, fits the tank's collider to that prefab,
 * and builds the floating name labels. On the owning client, TargetSetup reads the local inventory
 * and asks for a spawn through TankHealth. Other clients rebuild an already-ready tank from the
 * synced values through OnStartClient, SetupTank and ResetUnit. The label canvas shows only while
 * the main camera renders the tank. Reconnect and continue tickets wait in static fields until the
 * next TargetSetup sends them and clears them.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using Newtonsoft.Json;

public class TankSetup : NetworkBehaviour
{
    [Header("UI")]
    public GameObject m_UICanvas;
    public Text m_NameText;
    public Image NameBackground;
    public Text m_UnitNameText;
    public Image UnitNameBackground;
    public GameObject firstEmblem;
    public GameObject stars;

    [HideInInspector]
    public bool isVisible { get { return visible; } }

    [Header("Network")]
    [SerializeField, SyncVar, Space] public string m_PlayerName;
    [SyncVar] public int m_PlayerNumber;
    [SyncVar] public bool m_IsReady;
    /// <summary>
    /// Filled by SetupEquipments; SetupTank reads it back on clients to rebuild the unit.
    /// </summary>
    readonly SyncListInt equips = new SyncListInt();

    [SyncVar, HideInInspector] int unitId;
    [SyncVar, HideInInspector] public int promoteLevel;
    [SyncVar, HideInInspector] public int enchantLevel;
    [SyncVar, HideInInspector] public int researchLevel;

    [HideInInspector]
    public int teamId;

    [HideInInspector]
    public Description desc;

    [HideInInspector]
    public GameObject tankPrefab;
    [HideInInspector]
    public PrefabSetup prefabSetup;
    public BoxCollider m_Collider;

    bool visible;
    int layerInvisible;
    int layerUI;

    [HideInInspector]
    public List<Color> originalColors;
    float lastRenderTime;

    /// <summary>
    /// Indexed by the cast EQUIP_TYPE value, so every non-promoter type stored here must cast to
    /// 0–3.
    /// </summary>
    int[] equipLevel = new int[4];


    public void Awake()
    {
        layerUI = LayerMask.NameToLayer("UI");
        layerInvisible = LayerMask.NameToLayer("Invisible");
        // Labels start hidden; OnWillRenderObject reveals them once the main camera draws the
        // tank.
        SetCanvasVisible(false);
    }

    void OnEnable()
    {
        // Coroutines stop when the object is disabled, so the render check is restarted on every
        // enable.
        StartCoroutine(CheckRender());
    }

    void OnDisable()
    {
        // Clears per-match state so a re-enabled tank starts unready and without the leader
        // emblem.
        teamId = 0;
        m_IsReady = false;
        firstEmblem.SetActive(false);
    }

    static public int[] GetEquips(int unitId)
    {
        // Selects the ids of inventory items whose mounted_in equals unitId; gives an empty array
        // when none match.
        var equips = from e in Global.userData.inventory where (e.mounted_in == unitId) select e.eid;
        return equips.ToArray<int>();
    }

    public int[] Equips
    {
        get
        {
            return equips.ToArray<int>();
        }
    }

    public int GetEquipLevel(EQUIP_TYPE type)
    {
        return equipLevel[(int)type];
    }

    /// <summary>
    /// Example: levels 2 and 5 for types 0 and 1, plus a promoter with 3 stars, give promoteLevel 3
    /// and equipLevel [3,5,3,3]. A later item of the same type overwrites an earlier one.
    /// </summary>
    public void SetupEquipments(int[] equips)
    {
        promoteLevel = 0;
        Array.Clear(equipLevel, 0, equipLevel.Length);

        this.equips.Clear();
        foreach (var equip in equips)
        {
            this.equips.Add(equip);

            var desc = Global.desc.getEquipment(equip);
            if (desc.type == EQUIP_TYPE.PROMOTER)
            {
                promoteLevel = desc.stars;
            }
            else
            {
                equipLevel[(int)desc.type] = desc.level;
            }
        }

        for (int i = 0; i < equipLevel.Length; ++i)
        {
            // The promoter's stars act as a floor for every equipment level, which is why this
            // runs after the loop.
            equipLevel[i] = Math.Max(equipLevel[i], promoteLevel);
        }
    }

    static public string reconnectTicket = "";
    [TargetRpc]
    public void TargetSetup(NetworkConnection target, int header, int protocolVersion)
    {
        // A reconnect ticket takes priority over a continue ticket. Both are cleared below, so
        // each is sent only once.
        string ticket = (reconnectTicket.Length > 0) ? reconnectTicket : continueTicket;

        var unitId = Global.userData.lastUnitId;
        var equips = GetEquips(unitId);
        var health = GetComponent<TankHealth>();
        int enchant = UnitCard.UnitCardInfo(unitId).enchant;
        int research = UnitCard.UnitCardInfo(unitId).research;
        health.CmdRequestSpawn(unitId, equips, enchant, research, Global.userData.lastUserName, ticket);

        reconnectTicket = "";
        continueTicket = "";
    }

    public override void OnStartClient()
    {
        base.OnStartClient();

        // On clients only: a tank that is already ready is rebuilt from the synced unitId;
        // otherwise it is just registered with GameManager.
        if (!isServer)
        {
            if (m_IsReady)
            {
                SetupTank(unitId);
            }
            else
            {
                GameManager.AddTank(gameObject, m_PlayerNumber, m_PlayerName);
            }
        }
    }

    // Tank color 조작을 쉽게 하기 위해.
    void BackupOriginalColors()
    {
        // Keeps one color per renderer, in GetComponentsInChildren order, with white for materials
        // lacking _Color, so index i matches renderers[i] in SetMaterialColor.
        originalColors = new List<Color>();

        var renderers = tankPrefab.GetComponentsInChildren<Renderer>();
        for (var i = 0; i < renderers.Length; ++i)
        {
            if (renderers[i].material.HasProperty("_Color"))
            {
                originalColors.Add(renderers[i].material.color);
            }
            else
            {
                originalColors.Add(Color.white);
            }
        }
    }

    // Tank active 상황에 맞춰 turret 색상을 조절한다.
    public void SetMaterialColor(bool active)
    {
        if (tankPrefab == null)
        {
            return;
        }

        var renderers = tankPrefab.GetComponentsInChildren<Renderer>();
        if (active)
        {
            // Restoring needs a complete backup; blackening does not, so only the active path
            // checks it.
            if (originalColors == null || originalColors.Count < renderers.Length)
            {
                return;
            }
        }

        for (int i = 0; i < renderers.Length; ++i)
        {
            // Reading Renderer.material gives each renderer its own material instance, so other
            // tanks using the same prefab are not recolored.
            renderers[i].material.color = active ? originalColors[i] : Color.black;
        }
    }

    static public GameObject SetupUnitView(string prefabName, Transform parent)
    {
        var prefab = PrefabHolder.instance.GetPrefab(prefabName);

        GameObject go = Instantiate(prefab, Vector3.zero, Quaternion.identity);
        go.name = "TankRenderers";
        // Passing false keeps the local zero position and identity rotation relative to the
        // parent.
        go.transform.SetParent(parent, false);
        go.SetActive(true);

        return go;
    }

    public void ResetUnit(int unitId, int[] equips, int enchant, int research)
    {
        this.unitId = unitId;
        enchantLevel = enchant;
        researchLevel = research;

        SetupEquipments(equips);

        gameObject.SetActive(true);

        // Drops the previous visual so that repeated resets never leave two models under the tank.
        if (tankPrefab != null)
        {
            GameObject.Destroy(tankPrefab);
            tankPrefab = null;
            prefabSetup = null;
        }

        desc = Global.desc.get(unitId);
        tankPrefab = SetupUnitView(desc.prefab_name, transform);
        prefabSetup = tankPrefab.GetComponentInChildren<PrefabSetup>();

        // The prefab's own box is switched off and its bounds are copied to m_Collider, so
        // collisions use the tank root.
        var collider = tankPrefab.GetComponent<BoxCollider>();
        collider.enabled = false;
        m_Collider.size = collider.size;
        m_Collider.center = collider.center;

        BackupOriginalColors();

        m_IsReady = true;

        GetComponent<TankMovement>().Reset();
        GetComponent<TankShooting>().Reset();
        GetComponent<TankAI>().Reset();
        GetComponent<TankExp>().RefreshUI();

        m_NameText.text = m_PlayerName;
        var unitName = desc.name;
        // Example: enchant 2 and research 0 give the name followed by "
        // <color=magenta>+2</color>".
        if (enchantLevel > 0 || researchLevel > 0)
        {
            unitName += " ";
        }
        if (enchantLevel > 0)
        {
            unitName += "<color=magenta>+" + enchantLevel + "</color>";
        }
        if (researchLevel > 0)
        {
            unitName += "<color=#FFE100FF>▲" + researchLevel + "</color>";
        }
        m_UnitNameText.text = unitName;

        SetTextBackgroundSize(NameBackground, m_NameText.preferredWidth);
        SetTextBackgroundSize(UnitNameBackground, m_UnitNameText.preferredWidth);

        // Places the tier icon just left of the centered text: a preferredWidth of 4 gives x =
        // -2.4.
        var img = m_UnitNameText.gameObject.transform.Find("Tier").GetComponent<Image>();
        if (desc.tier > 0)
        {
            img.enabled = true;
            img.sprite = PrefabHolder.instance.GetSprite("t" + desc.tier);

            var textSize = m_UnitNameText.preferredWidth;
            img.rectTransform.anchoredPosition = new Vector2((textSize / -2f) - .4f, 0);
        }
        else
        {
            img.enabled = false;
        }

        UICommon.AddStars(stars, promoteLevel, false);
        // Puts the stars 0.2 past the right edge of the centered unit name.
        stars.GetComponent<RectTransform>().anchoredPosition = new Vector2(m_UnitNameText.preferredWidth / 2 + 0.2f, 0);


        var unitNameRect = m_UnitNameText.GetComponent<RectTransform>();
        var pos = unitNameRect.anchoredPosition;
        // Without stars, the name shifts 0.75 to the right.
        if (promoteLevel == 0)
        {
            pos.x = 0.75f;
        }
        else
        {
            pos.x = 0f;
        }
        m_UnitNameText.GetComponent<RectTransform>().anchoredPosition = pos;
    }

    private void SetTextBackgroundSize(Image backgroundImage, float width)
    {
        // Uses twice the text's preferred width and keeps the current height.
        backgroundImage.rectTransform.sizeDelta = new Vector2(width * 2, backgroundImage.rectTransform.sizeDelta.y);
    }

    public TankManager SetupTank(int unitId)
    {
        // Deactivating first runs OnDisable, which clears teamId and readiness. ResetUnit then
        // reactivates the object, which restarts CheckRender and marks the tank ready.
        gameObject.SetActive(false);

        ResetUnit(unitId, equips.ToArray<int>(), enchantLevel, researchLevel);

        return GameManager.AddTank(gameObject, m_PlayerNumber, m_PlayerName);
    }

    public void SetLeader(bool leader)
    {
        // Nothing to do when the emblem already matches, which also stops the close animation from
        // restarting.
        if (firstEmblem.activeSelf == leader)
        {
            return;
        }

        if (leader)
        {
            firstEmblem.SetActive(true);
        }
        else
        {
            StartCoroutine(PerformAnimRoutine());
        }
    }

    IEnumerator PerformAnimRoutine()
    {
        // The close animation plays only when the emblem is visible in the hierarchy; otherwise it
        // hides at once.
        if (firstEmblem.activeInHierarchy)
        {
            var anim = firstEmblem.GetComponent<Animator>();
            anim.SetTrigger("close");
            yield return new WaitForSeconds(1.0f);
        }

        firstEmblem.SetActive(false);
    }

    [Command]
    public void CmdSetReady()
    {
        // Runs on the server; the SyncVar carries the flag to the clients.
        m_IsReady = true;
    }

    public override void OnNetworkDestroy()
    {
        GameManager.RemoveTank(gameObject);
    }

    void OnWillRenderObject()
    {
        // Only the main camera counts, so renders from other cameras do not keep the labels
        // visible.
        if (Camera.current == Camera.main)
        {
            lastRenderTime = Time.time;
            if (!visible && m_IsReady)
            {
                SetCanvasVisible(true);
            }
        }
    }

    IEnumerator CheckRender()
    {
        while (true)
        {
            yield return new WaitForSeconds(1f);

            // Hides the labels after a second without a render. Because the check also runs once a
            // second, hiding can take up to about two seconds.
            if (visible && lastRenderTime + 1f <Time.time)
            {
                SetCanvasVisible(false);
            }
        }
    }

    void SetCanvasVisible(bool visible)
    {
        this.visible = visible;
        m_UICanvas.layer = visible ? layerUI : layerInvisible;
    }

    static public string continueTicket = "";
    static public bool continueTicketIsOnline = false;
    [TargetRpc]
    public void TargetReconnect(NetworkConnection target, string ticket)
    {
        // Stored for the next TargetSetup, which sends it with the spawn request.
        reconnectTicket = ticket;

        App.SetFaderActive();
        App.StopGame();
    }

    [TargetRpc]
    public void TargetContinue(NetworkConnection target, string ticket, bool online)
    {
        // Like TargetReconnect, this stops the game and keeps the ticket for the next TargetSetup.
        continueTicketIsOnline = online;
        continueTicket = ticket;

        App.SetFaderActive();
        App.StopGame();
    }
}
