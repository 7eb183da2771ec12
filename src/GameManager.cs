/*
 * Runs a networked tank match around a static list of TankManager entries that every static helper
 * scans. On the server, Start launches GameLoop, which after a short delay sends RpcRoundPlaying
 * so that every client enables tank control. On clients, KillMessage queues kill notices and the
 * KillMessagePlay coroutine shows them one at a time. The server also broadcasts leaderboard
 * updates and effects through client RPCs, and it issues encrypted reconnect tickets that
 * GetReconnectInfo later decrypts and checks for age. Effects come from SpawnManager pools and are
 * skipped when they are far from the listener.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameManager : NetworkBehaviour
{
    public static GameManager s_Instance;                   // This is a reference to the instantiation of this class.
    public static List<TankManager> m_Tanks = new List<TankManager>();               // A collection of managers for enabling and disabling different aspects of the tanks.

    public CameraControl m_CameraControl;
    public GameObject m_TankPrefab;
    public GameObject m_ItemPrefab;
    public float m_StartDelay = 3f;	                        // The amount of time to wait before the game starts.
    public float m_EndDelay = 3f;                           // The amount of time to wait after someone has won before ending the game.
    public Transform listener;

    [SyncVar]
    [HideInInspector] public bool m_GameIsFinished = false;               // Whether the game ended because of quitting mid-battle.

    [Header("UI")]
    [Space]
    public Text m_KillText;
    public Text m_KingSlayerText;
    public Text m_LeaderBoardText;
    public PopupUpgrade popupUpgrade;
    public PopupContinue popupContinue;
    public PopupResult popupResult;

    /// <summary>
    /// Filled by KillMessage on clients and drained by KillMessagePlay at most one message every
    /// three seconds.
    /// </summary>
    private Queue<InfoMessage> messageQueue = new Queue<InfoMessage>();

    /// <summary>
    /// Set in Awake, so RandomPoint relies on a GameManager having awoken before it runs.
    /// </summary>
    private static LayerMask obstacleMask;

    /// <summary>
    /// The level picks which Text a queued message is shown in: kills go to m_KillText and king
    /// slayer notices go to m_KingSlayerText.
    /// </summary>
    private const int INFO_LEVEL_KILL = 0;
    private const int INFO_LEVEL_KING_SLAYER = 1;

    public static void Clear()
    {
        // A new list replaces the old one instead of clearing it, so any reference still held to
        // the old list keeps its contents.
        m_Tanks = new List<TankManager>();
    }

    /// <summary>
    /// Effects farther than this many units from the listener are not shown when culling is
    /// requested.
    /// </summary>
    public const float EFFECT_CULLING_DISTANCE = 40f;

    // Use this for initialization
    private void Awake()
    {
        // The most recently awoken instance becomes the singleton that the static helpers read.
        s_Instance = this;
        // The mask combines both layers so that RandomPoint rejects spots near players as well as
        // obstacles.
        obstacleMask = LayerMask.GetMask("Players") | LayerMask.GetMask("Obstacles");
    }

    private void Start()
    {
        // On a host both flags are true, so the same object runs both the game loop and the
        // message player.
        if (isServer)
        {
            StartCoroutine(GameLoop());
        }

        if (isClient)
        {
            StartCoroutine(KillMessagePlay());
        }

        if (!IAP.purchasedRemoveAd)
        {
            App.ShowBannerAd();
        }
    }

    private IEnumerator Disc()
    {
        // Waits 15 seconds, then sends the app back to the lobby.
        yield return new WaitForSeconds(15.0f);

        App.instance.OnBackToLobby();
    }

    public static TankManager AddTank(GameObject tank, int playerNum, string name)
    {
        // Setup runs before the manager is added, so the list only ever receives configured
        // managers.
        TankManager manager = new TankManager();
        manager.m_Instance = tank;
        manager.m_PlayerNumber = playerNum;
        manager.m_PlayerName = name;
        manager.Setup();

        m_Tanks.Add(manager);

        return manager;
    }

    /// <summary>
    /// Removes only the first manager whose instance matches, and does nothing if none does; unlike
    /// RemoveTanks, it does not unspawn the object.
    /// </summary>
    public static void RemoveTank(GameObject tank)
    {
        TankManager manager = null;
        foreach (TankManager tkm in m_Tanks)
        {
            if (tkm.m_Instance == tank)
            {
                manager = tkm;
                break;
            }
        }

        if (manager != null)
        {
            m_Tanks.Remove(manager);
        }
    }

    private IEnumerator GameLoop()
    {
        // Runs once on the server; the RPC then reaches every client.
        yield return new WaitForSeconds(0.1f);
        // Once the tanks have been created and the camera is using them as targets, start the game.
        RpcRoundPlaying();
    }

    /// <summary>
    /// Disconnects client-owned tanks whose connection has sent nothing for more than 20 seconds.
    /// NPCs and tanks without a client connection are skipped.
    /// </summary>
    public static void DisconnectZombies()
    {
        List<TankManager> toRemove = new List<TankManager>();
        foreach (TankManager t in m_Tanks)
        {
            if (t.m_Instance == null)
            {
                continue;
            }

            NetworkIdentity identity = t.m_Instance.GetComponent<NetworkIdentity>();
            if (identity == null)
            {
                continue;
            }

            if (identity.connectionToClient == null)
            {
                continue;
            }

            // Example: with lastMessageTime 100 and Time.time 121, 120 < 121, so the connection is
            // treated as dead.
            if (identity.connectionToClient.lastMessageTime + 20 < Time.time)
            {
                identity.connectionToClient.Disconnect();
                // Tanks are collected and removed after the loop, because removing from m_Tanks
                // during the foreach would break the enumeration.
                toRemove.Add(t);

                // Logging happens after Disconnect, so "connected" reports the state after that
                // call.
                Debug.LogFormat("disconnect zombie name={0} ip={1} connected={2} last={3}\n",
                    t.m_Setup.m_PlayerName,
                    identity.connectionToClient.address,
                    identity.connectionToClient.isConnected,
                    identity.connectionToClient.lastMessageTime
                    );
            }
        }

        RemoveTanks(toRemove);
    }

    /// <summary>
    /// Logs leak-detection counts and the tanks without a network connection. It then removes
    /// non-NPC tanks that have no client connection and whose AI_Move is off, and finally logs
    /// memory use.
    /// </summary>
    private static void DumpObjects()
    {
        DumpList("Component Dumps", DetectLeaks.FindAllObjects());
        DumpList("Object Dumps", DetectLeaks.FindAllSetupObjects());

        List<TankManager> toRemove = new List<TankManager>();
        string msg = string.Empty;
        Debug.LogFormat("object count={0}", m_Tanks.Count);

        foreach (TankManager t in m_Tanks)
        {
            if (t.m_Instance == null)
            {
                continue;
            }

            NetworkIdentity identity = t.m_Instance.GetComponent<NetworkIdentity>();

            if (identity == null)
            {
                msg += string.Format("name={0} no net\n", t.m_Setup.m_PlayerName);
            }
            else if (identity.connectionToClient == null)
            {
                msg += string.Format("name={0} no connection\n",
                    t.m_Setup.m_PlayerName);

                if (!t.m_Setup.desc.isNPC && !t.m_AI.AI_Move)
                {
                    toRemove.Add(t);
                    msg += "   will be deleted\n";
                }
            }
        }

        Debug.Log(msg);

        RemoveTanks(toRemove);
        T1NetworkManager.LogMemory();
    }

    /// <summary>
    /// Each tank is taken out of m_Tanks, unspawned on the network and handed back to SpawnManager,
    /// in that order.
    /// </summary>
    private static void RemoveTanks(List<TankManager> toRemove)
    {
        foreach (TankManager t in toRemove)
        {
            m_Tanks.Remove(t);
            NetworkServer.UnSpawn(t.m_Instance);
            SpawnManager.instance.UnSpawnObject(t.m_Instance);
        }
    }

    /// <summary>
    /// Writes one log entry with a header line followed by a "key: count" line for each pair.
    /// </summary>
    private static void DumpList(string name, List<KeyValuePair<string, int>> counts)
    {
        string str = name + ":\n";
        foreach (var p in counts)
        {
            str += p.Key + ": " + p.Value + "\n";
        }
        Debug.Log(str);
    }

    // Returns a random free map point on the navmesh
    public static Vector3 RandomPoint(Vector3 center, float range = 100.0f)
    {
        // Tries up to 30 random candidates inside a square of side 2 * range around center on the
        // XZ plane. A candidate is rejected when any player or obstacle collider lies within 5
        // units; otherwise it is snapped to the navmesh within 1 unit. If every try fails, the
        // method returns Vector3.zero.
        int retry;
        for (retry = 0; retry < 30; retry++)
        {
            Vector3 position = center + new Vector3(UnityEngine.Random.Range(-range, range), 
                0.0f, UnityEngine.Random.Range(-range, range));

            var colliders = Physics.OverlapSphere(position, 5.0f, obstacleMask);
            if (colliders.Length > 0) continue;

            UnityEngine.AI.NavMeshHit hit;
            if (UnityEngine.AI.NavMesh.SamplePosition(position, out hit, 1.0f, UnityEngine.AI.NavMesh.AllAreas))
            {
                return hit.position;
            }
        }

        return Vector3.zero;
    }

    public void KillMessage(GameObject owner, GameObject victim)
    {
        // kill npc not visible
        if (victim.GetComponent<TankSetup>().desc.isNPC)
            return;

        // The kill counts as a king slayer kill when the victim's firstEmblem object is active.
        bool kingSlayer = victim.GetComponent<TankSetup>().firstEmblem.activeSelf;

        // hide not mine except king slayer kill message
        if (owner != GetMyObject() && !kingSlayer)
            return;

        // build names
        string ownerName;
        // "You" is used only when the local player made an ordinary kill; king slayer messages
        // always show the real name, even for the local player.
        if (owner == GetMyObject() && !kingSlayer)
            ownerName = "You";
        else
        {
            TankSetup setup = owner.GetComponent<TankSetup>();
            // NPC owners are named by their description name, and players by their player name.
            ownerName = setup.desc.isNPC ? setup.desc.name : setup.m_PlayerName;
        }

        string victimName;
        if (victim == GetMyObject())
            victimName = "You";
        else
            victimName = victim.GetComponent<TankSetup>().m_PlayerName;

        string msg = kingSlayer ? string.Format("{0} is King Slayer", ownerName) 
            : string.Format("{0} destroyed {1}", ownerName, victimName);

        // Messages are only queued on clients, because only clients run the coroutine that
        // displays them.
        if (isClient)
        {
            int msgLevel = kingSlayer ? INFO_LEVEL_KING_SLAYER : INFO_LEVEL_KILL;
            messageQueue.Enqueue(new InfoMessage(msgLevel, msg));
        }
    }

    /// <summary>
    /// Polls every 0.1 seconds while the queue is empty, then shows messages in arrival order for 3
    /// seconds each, so a burst of three kills takes about 9 seconds to display.
    /// </summary>
    private IEnumerator KillMessagePlay()
    {
        while (true)
        {
            // wait if empty
            while (messageQueue.Count == 0)
            {
                yield return new WaitForSeconds(0.1f);
            }

            // dequeue
            InfoMessage message = messageQueue.Dequeue();

            // select text
            Text t = message.level == INFO_LEVEL_KING_SLAYER ? m_KingSlayerText : m_KillText;

            // play message
            t.text = message.message;
            t.gameObject.SetActive(true);

            // wait.
            yield return new WaitForSeconds(3.0f);

            t.gameObject.SetActive(false);
        }
    }

    public static Quaternion RandomRotation()
    {
        // Both arguments are ints, so Unity's int overload returns a whole-degree yaw from 0 to
        // 359.
        return Quaternion.AngleAxis(UnityEngine.Random.Range(0, 360), Vector3.up);
    }

    [ClientRpc]
    private void RpcRoundPlaying()
    {
        // Each client enables control of every tank in its own m_Tanks list.
        EnableTankControl();
    }

    private void ResetAllTanks()
    {
        for (int i = 0; i < m_Tanks.Count; i++)
        {
            // Each tank gets a fresh random spawn point within 100 units of the origin and a
            // random yaw before Reset runs.
            m_Tanks[i].m_SpawnPosition = RandomPoint(Vector3.zero);
            m_Tanks[i].m_SpawnRotation = RandomRotation();
            m_Tanks[i].Reset();
        }
    }

    private void EnableTankControl()
    {
        for (int i = 0; i < m_Tanks.Count; i++)
        {
            m_Tanks[i].EnableControl();
        }
    }

    private void DisableTankControl()
    {
        for (int i = 0; i < m_Tanks.Count; i++)
        {
            m_Tanks[i].DisableControl();
        }
    }

    private string ColoredText(string text)
    {
        // Wraps the text in a rich-text color tag built from the LeaderBoardMine color; for
        // example, pure red gives "<color=#FF0000>text</color>".
        return "<color=#" + ColorUtility.ToHtmlStringRGB(LeaderBoardSetting.s_Instance.LeaderBoardMine) + ">" + text + "</color>";
    }

    [ClientRpc]
    public void RpcUpdateLeaderBoardUI()
    {
        // Ranks tanks by score, highest first. Null instances are skipped, dead tanks lose the
        // leader flag and are not ranked, and NPCs are skipped without touching their flag. Only
        // rank 1 gets the leader flag, and the top five are listed. A local player ranked below
        // five is appended after "...", for example "(7) name - 120".
        string leaders = "(" + UIMainMenu.currentServerString + ") LeaderBoard\n";
        // OrderByDescending is a stable sort, so tanks with equal scores keep their order from
        // m_Tanks.
        var query = m_Tanks.OrderByDescending(tank => tank.m_Health.m_nScore);

        int rank = 0;
        string me = null;
        foreach (var tank in query)
        {
            if (tank.m_Instance == null)
            {
                continue;
            }

            if (!tank.m_Health.IsAlive)
            {
                tank.m_Setup.SetLeader(false);
                continue;
            }

            if (tank.m_Setup.desc.isNPC)
            {
                continue;
            }

            rank = rank + 1;
            if (rank == 1)
            {
                tank.m_Setup.SetLeader(true);
            }
            else
            {
                tank.m_Setup.SetLeader(false);
            }

            if (rank <= 5)
            {
                string str = string.Format("{0} - {1}\n", tank.m_Setup.m_PlayerName, tank.m_Health.m_nScore);
                if (tank.m_Health.isLocalPlayer)
                {
                    str = ColoredText(str);
                }

                leaders += str;
            }
            else if (tank.m_Health.isLocalPlayer)
            {
                me = ColoredText(string.Format("({2}) {0} - {1}\n", tank.m_Setup.m_PlayerName, 
                    tank.m_Health.m_nScore, rank));
            }
        }

        if (me != null)
        {
            leaders += "...\n" + me;
        }

        m_LeaderBoardText.text = leaders;
    }

    [ClientRpc]
    public void RpcEffect(string effect, Vector3 position)
    {
        // Runs on each client, and each client applies its own distance culling.
        ShowEffect(position, effect);
    }

    // show effect in client
    public static bool IsInCullingDistance(Vector3 pos)
    {
        // Returns false when there is no instance or listener, so culled effects are skipped
        // entirely in that case.
        if (s_Instance == null || s_Instance.listener == null)
            return false;

        // optimize low power device fps
        if ((s_Instance.listener.position - pos).magnitude > EFFECT_CULLING_DISTANCE)
        {
            return false;
        }

        return true;
    }

    public static GameObject ShowEffect(Vector3 pos, string name, bool cull = true)
    {
        // Passing cull = false shows the effect at any distance; the pool is looked up by the
        // effect name.
        if (cull && !IsInCullingDistance(pos))
            return null;

        Pool pool = SpawnManager.instance.GetPool(name);
        return pool.GetFromPool(pos);
    }

    // Returns this client's tank
    public static GameObject GetMyObject()
    {
        // Returns the first tank whose health component belongs to the local player, or null when
        // there is none.
        foreach (TankManager manager in m_Tanks)
        {
            if (manager.m_Instance == null)
            {
                continue;
            }
            if (manager.m_Health.isLocalPlayer)
            {
                return manager.m_Instance;
            }
        }
        return null;
    }

    public int GetMyTier()
    {
        // Falls back to tier 1 when this client has no tank.
        if (GetMyObject() == null)
            return 1;

        return GetMyObject().GetComponent<TankSetup>().desc.tier;
    }

    /// <summary>
    /// Matches on the setup's player number and skips destroyed instances; returns null when no
    /// tank matches.
    /// </summary>
    public static GameObject GetObjectByPlayerId(int id)
    {
        foreach (TankManager manager in m_Tanks)
        {
            if (manager.m_Instance == null)
            {
                continue;
            }

            if (manager.m_Setup.m_PlayerNumber == id)
            {
                return manager.m_Instance;
            }
        }
        return null;
    }

    /// <summary>
    /// Sends each client-connected tank a reconnect ticket carrying its current state, through a
    /// target RPC to that tank's own connection. Tanks without an instance, identity or connection
    /// get nothing.
    /// </summary>
    public void MigrateServerAll()
    {
        foreach (TankManager m in m_Tanks)
        {
            if (m.m_Instance == null)
            {
                continue;
            }

            NetworkIdentity identity = m.m_Instance.GetComponent<NetworkIdentity>();
            if (identity == null)
            {
                continue;
            }

            if (identity.connectionToClient == null)
            {
                continue;
            }

            string reconnectKey = GetReconnectedKey(m, false, false);
            m.m_Setup.TargetReconnect(identity.connectionToClient, reconnectKey);
        }
    }

    public static int GetBaseId(int id)
    {
        var desc = Global.desc.get(id);
        // Follows parent_id links until a parent of 0 or -1 is reached; for example, id 12 with
        // parent 5, whose parent is 0, returns 5.
        while (desc.parent_id != 0 && desc.parent_id != -1)
        {
            desc = Global.desc.get(desc.parent_id);
        }

        return desc.id;
    }

    /// <summary>
    /// Packs the tank's state into JSON, encrypts it with reconnectKey and returns the ticket. The
    /// timestamp lets GetReconnectInfo reject the ticket after 120 seconds.
    /// </summary>
    public string GetReconnectedKey(TankManager manager, bool isContinue, bool start4)
    {
        ReconnectInfo info = new ReconnectInfo();
        info.id = manager.m_Setup.desc.id;
        info.equips = manager.m_Setup.Equips;
        info.enchant = manager.m_Setup.enchantLevel;
        info.research = manager.m_Setup.researchLevel;

        if (start4)
        {
            // start4 resets the tank to its base id with tier-3 experience and a score of zero.
            info.id = GetBaseId(manager.m_Setup.desc.id);
            info.exp = TankExp.GetTierExp(3);
        }
        else
        {
            info.exp = manager.m_Instance.GetComponent<TankExp>().Exp;
        }

        // Example with desc.HP = 200: continue plus start4 gives 200, continue alone gives 100,
        // and no continue keeps the current health.
        info.health = isContinue ? start4 ? manager.m_Setup.desc.HP : manager.m_Setup.desc.HP * 0.5f : manager.m_Health.m_CurrentHealth;
        info.score = start4 ? 0 : manager.m_Health.m_nScore;
        info.posx = manager.m_Instance.transform.position.x;
        info.posy = manager.m_Instance.transform.position.y;
        info.posz = manager.m_Instance.transform.position.z;
        info.roty = manager.m_Instance.transform.rotation.eulerAngles.y;
        info.timeStamp = Util.UnixTimeNow();
        info.isContinue = isContinue;

        string js = JsonConvert.SerializeObject(info);
        return Crypt.Encrypt(js, reconnectKey);
    }

    /// <summary>
    /// Field names are the JSON keys inside tickets, so renaming a field breaks tickets issued
    /// before the change.
    /// </summary>
    public class ReconnectInfo
    {
        public int id;
        public int[] equips;
        public int enchant;
        public int research;
        public int exp;
        public float health;
        public int score;
        public float posx;
        public float posy;
        public float posz;
        public float roty;
        public int timeStamp;
        public bool isContinue;
    }

    /// <summary>
    /// Returns null for an empty ticket, a decrypt or JSON failure, a null result, or a ticket
    /// older than 120 seconds.
    /// </summary>
    public ReconnectInfo GetReconnectInfo(string ticket)
    {
        if (ticket.Length == 0)
        {
            return null;
        }

        string json = null;

        try
        {
            json = Crypt.Decrypt(ticket, reconnectKey);
        }
        catch
        {
            return null;
        }

        if (json == null)
        {
            return null;
        }

        ReconnectInfo reconnect;
        try
        {
            reconnect = JsonConvert.DeserializeObject<ReconnectInfo>(json);
        }
        catch
        {
            return null;
        }

        if (reconnect == null)
        {
            return null;
        }

        int now = Util.UnixTimeNow();
        // Example: a timeStamp of 1000 checked at 1121 gives 1120 < 1121, so the ticket is
        // rejected.
        if (reconnect.timeStamp + 120 < now)
        {
            return null;
        }

        return reconnect;
    }

    /// <summary>
    /// The same key both encrypts and decrypts tickets, so changing it invalidates every ticket
    /// already issued.
    /// </summary>
    private string reconnectKey = "RECONNECT_KEY_PLACEHOLDER_32CHAR";

    public void ShowContinue()
    {
        // Only activates the continue popup; the popup handles everything after that.
        popupContinue.gameObject.SetActive(true);
    }

    /// <summary>
    /// Pairs the display level with the prepared text so the player coroutine can pick the right
    /// Text.
    /// </summary>
    private struct InfoMessage
    {
        public int level;
        public string message;

        public InfoMessage(int level, string message)
        {
            this.level = level;
            this.message = message;
        }
    }
}
