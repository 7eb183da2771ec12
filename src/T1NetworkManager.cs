/*
 * Extends Unity's legacy NetworkManager to act both as a dedicated game server and as the client's
 * connection and web-gateway layer. On the server, StartServerSafely reads a -port argument and
 * tries successive ports until one listens, then logs every minute; each joining player gets a
 * pooled tank at a random point, and on disconnect every object the connection owned is removed
 * and unspawned. On the client, login methods post to the gateway through PostCommand or Post,
 * which keeps the session cookie, and ProcessResponse copies each non-null reply field into
 * Global.userData, saves it and broadcasts UI messages. A completed login then downloads the
 * compressed stat table, sending If-Modified-Since to skip unchanged data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Vectrosity;
using ICSharpCode.SharpZipLib.BZip2;
using System.Linq;
using Debug = UnityEngine.Debug;
using System.Runtime.InteropServices;
using System.Text;
using Newtonsoft.Json;
using UnityEngine.Purchasing;
using UnityEngine.Profiling;

public class T1NetworkManager : NetworkManager
{
	/// <summary>
	/// Native binding that returns one Game Center verification field by key; LoginIOS calls it for
	/// each field.
	/// </summary>
	[DllImport("__Internal")]
	private static extern string _GameCenterGetKey(string key);

    public class ServerConfig
    {
        public string region;
    }

    /// <summary>
    /// Shape of every gateway JSON reply; ProcessResponse treats a null field as no change.
    /// </summary>
    public class WebResponseType
    {
        public string UID;
        public string TOKEN;
        public List<RESPONSE_EQUIPMENT> EQUIPS;
        public List<RESPONSE_EQUIPMENT> INVENTORY;
        public List<int> UNITS;
        public List<RESPONSE_CARDS> CARDS;
        public RESPONSE_RESOURCE RESOURCE;
        public List<RESPONSE_CLAIM> CLAIM;
        public List<RESPONSE_MAIL> MAIL;
        public RESPONSE_CONST CONST;
        public RESPONSE_RESULT RESULT;
        public RANKING_ITEM RANK;
        public List<RANKING_ITEM> RANKING;
        public List<RESPONSE_CARD_SHOP> CARDSHOP;
        public int? ROULETTE;
        public int errno;
        public string errmsg;
    }

    /// <summary>
    /// Both values are sent to each new player through TargetSetup.
    /// </summary>
    public const int T1_PROTOCOL_VER = 44;
    public const int T1_HEADER = 0x54138139;
    public const string GATEWAY_PREFIX = "https://gateway.example";
    /// <summary>
    /// Error code handed to the UI whenever the client disconnects.
    /// </summary>
    public const int T1_BUSY = 100;

    const float CHECK_INTERVAL = 60.0f;
    const int DEFAULT_PORT = 7778;
    /// <summary>
    /// Last port StartServerCoroutine tries before quitting.
    /// </summary>
    const int MAX_PORT = 7877;

    /// <summary>
    /// Queues drained one popup at a time by ShowRewards.
    /// </summary>
    List<RESPONSE_EQUIPMENT> rewardEquips;
    List<int> rewardUnits;

    ServerConfig config = new ServerConfig();
    int port = DEFAULT_PORT;

    public static T1NetworkManager instance
    {
        get
        {
            // Null when the singleton is not a T1NetworkManager.
            return NetworkManager.singleton as T1NetworkManager;
        }
    }

    void Start()
    {
        // The default region stays only if config.json is missing or unreadable; a successful read
        // replaces the whole config.
        config.region = "DEV";
        try
        {
            var json = File.ReadAllText("./config.json");
            config = JsonConvert.DeserializeObject<ServerConfig>(json);
        }
        catch (System.Exception)
        {
        }

        connectionConfig.MaxConnectionAttempt = 4;
    }

    static readonly string[] SizeSuffixes = { "bytes", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };
    /// <summary>
    /// Picks the largest power of 1024 not above the value: 1536 gives mag 1 and 1536 / 1024 = 1.5,
    /// so "1.5 KB"; negative values recurse on their absolute value with a minus sign.
    /// </summary>
    static string SizeSuffix(Int64 value)
    {
        if (value < 0) { return "-" + SizeSuffix(-value); }

        if (value == 0) { return "0.0 bytes"; }

        int mag = (int)Math.Log(value, 1024);
        decimal adjustedSize = (decimal)value / (1L << (mag * 10));

        return string.Format("{0:n1} {1}", adjustedSize, SizeSuffixes[mag]);
    }

    /// <summary>
    /// Runs for the life of the server, every 60 seconds logging counts and calling
    /// GameManager.DisconnectZombies.
    /// </summary>
    IEnumerator LogLoop()
    {
        while (true)
        {
            yield return new WaitForSeconds(CHECK_INTERVAL);
            Debug.LogFormat("current players count = {0}, port = {1}", numPlayers, NetworkServer.listenPort);
            GameManager.DisconnectZombies();
        }
    }

    public static void LogMemory()
    {
        Debug.LogFormat(
            "TotalAllocatedMemory = {3}\r\nTotalReservedMemory = {4}\r\nTotalUnusedReservedMemory = {5}",
            SizeSuffix(Profiler.usedHeapSizeLong),
            SizeSuffix(Profiler.GetMonoHeapSizeLong()),
            SizeSuffix(Profiler.GetMonoUsedSizeLong()),
            SizeSuffix(Profiler.GetTotalAllocatedMemoryLong()),
            SizeSuffix(Profiler.GetTotalReservedMemoryLong()),
            SizeSuffix(Profiler.GetTotalUnusedReservedMemoryLong()));
    }

    public void StartServerSafely()
    {
        // parse command-line
        var args = System.Environment.GetCommandLineArgs();
        for (int i = 0; i < args.Length; ++i)
        {
            // The last -port wins; a non-numeric value makes Convert.ToInt32 throw before the
            // server starts.
            if (args[i] == "-port" && i + 1 < args.Length)
            {
                port = System.Convert.ToInt32(args[i + 1]);
                Debug.Log("port=" + port);
            }
        }

        StartCoroutine(StartServerCoroutine());
    }

    IEnumerator StartServerCoroutine()
    {
        while (true)
        {
            if (!NetworkServer.active)
            {
                // Each attempt advances port, so after 7778 fails the next pass, 0.1 seconds
                // later, tries 7779.
                NetworkManager.singleton.networkPort = port++;
                StartServer();
            }
            else
            {
                var buildNumber = Resources.Load("buildNumber", typeof(TextAsset));
                Debug.LogFormat("Server started port=" + NetworkManager.singleton.networkPort + " build " + buildNumber);
                StartCoroutine(LogLoop());

                break;
            }

            yield return new WaitForSeconds(0.1f);

            // Once the attempt on 7877 fails, port is 7878 and the application quits.
            if (port > MAX_PORT && !NetworkServer.active)
                Application.Quit();
        }
    }

    public override void OnClientConnect(NetworkConnection conn)
    {
        // Readies the connection and requests player controller 0, which makes the server run
        // OnServerAddPlayer.
        ClientScene.Ready(conn);
        ClientScene.AddPlayer(0);

        base.OnClientConnect(conn);
    }

    /// <summary>
    /// Overridden with no body so the base scene-change handling does not run; ready and add-player
    /// happen in OnClientConnect.
    /// </summary>
    public override void OnClientSceneChanged(NetworkConnection conn)
    {
    }

    public override void OnClientDisconnect(NetworkConnection conn)
    {
        base.OnClientDisconnect(conn);

        // Every client disconnect, whatever its cause, reaches the UI as T1_BUSY.
        NotifyError(T1_BUSY);
    }

    public override void OnServerConnect(NetworkConnection conn)
    {
        base.OnServerConnect(conn);
    }

    public override void OnServerDisconnect(NetworkConnection conn)
    {
        if (conn != null && conn.clientOwnedObjects != null)
        {
            // Walks a snapshot array rather than the live set, since the loop unspawns those same
            // objects.
            var netIds = new NetworkInstanceId[conn.clientOwnedObjects.Count];
            conn.clientOwnedObjects.CopyTo(netIds);
            foreach (var netId in netIds)
            {
                var node = NetworkServer.FindLocalObject(netId);
                if (node)
                {
                    // Removes the tank from the game first, then from the network, then returns it
                    // to its pool.
                    GameManager.RemoveTank(node);
                    NetworkServer.UnSpawn(node);
                    SpawnManager.instance.UnSpawnObject(node);
                }
            }
        }
   }

    /// <summary>
    /// Ids start at 100 and rise by one per read for the life of the process.
    /// </summary>
    static int seqPlayerId = 100;
    public static int newPlayerId
    {
        get
        {
            return seqPlayerId++;
        }
    }

    public override void OnServerAddPlayer(NetworkConnection conn, short playerControllerId)
    {
        var playerNumber = newPlayerId;
        string site = string.Empty;
        // Strips the IPv4-mapped IPv6 prefix so the log shows a plain IPv4 address.
        string ip = conn.address.Replace("::ffff:", string.Empty);
        Debug.Log("server add player " + playerNumber + " from " + ip + site);

        var pos = GameManager.RandomPoint(Vector3.zero, 100f);
        var rot = GameManager.RandomRotation();
        var pool = SpawnManager.instance.GetPool("CompleteTank");
        var player = pool.GetFromPool(pos);
        player.transform.rotation = rot;
        // The tank is bound to the connection before its number is set; AddTank gets whatever
        // m_PlayerName the pooled object already holds.
        NetworkServer.AddPlayerForConnection(conn, player, 0);

        TankSetup setup = player.GetComponent<TankSetup>();
        setup.m_PlayerNumber = playerNumber;
        GameManager.AddTank(player, setup.m_PlayerNumber, setup.m_PlayerName);

        setup.TargetSetup(conn, T1_HEADER, T1_PROTOCOL_VER);
    }

    public override void OnClientError(NetworkConnection conn, int errorCode)
    {
        Debug.LogErrorFormat("Client Error : code={0}", errorCode);

        // Only error code 10 is reported to the UI; other codes are just logged.
        if (errorCode == 10)
            NotifyError(errorCode);
    }

    static void NotifyError(int errorCode)
    {
        UICommon.BroadcastMessage("OnConnectFailed", errorCode);
    }

    public override void OnServerError(NetworkConnection conn, int errorCode)
    {
        Debug.LogErrorFormat("Server Error : code={0}", errorCode);
    }

    public void LoginAndroid(string userId, string userName, string authCode)
    {
        // PostCommand turns the anonymous object's property names into form field names.
        PostCommand("/user/login_android.php", new { userId, userName, authCode }, () =>
        {
            OnConnected();
            LoginComplete();
        });
    }

    public void LoginIOS()
    {
        WWWForm form = new WWWForm();

        // Builds the form directly because each field value comes from the native Game Center
        // call.
        foreach (var key in new List<string> { "app_bundle_id", "player_id", "signature", "public_key_url", "salt", "timestamp" })
        {
            form.AddField(key, _GameCenterGetKey(key));
        }
        form.AddField("USERNAME", Social.localUser.userName);
        StartCoroutine(Post("/user/login_ios.php", form, () =>
        {
            OnConnected();
	        LoginComplete();
        }));
    }

    /// <summary>
    /// Only the Android and iOS logins sync achievements.
    /// </summary>
    void OnConnected()
    {
        AchievementManager.Sync();
    }

    public void LoginGuest()
    {
        PostCommand("/user/login_guest.php", new { SystemInfo.deviceModel, SystemInfo.deviceUniqueIdentifier, Global.userData.lastUserName }, () =>
        {
            LoginComplete();
        });
    }

    public void LoginFast()
    {
        PostCommand("/user/login_fast.php", new { Global.userData.uid, Global.userData.token }, () =>
        {
            LoginComplete();
        });
    }

    /// <summary>
    /// Marks the session as logged in, notifies the UI, then starts the stat download.
    /// </summary>
    void LoginComplete()
    {
        _t1logined = true;

        // request update data for sync
        UICommon.BroadcastMessage("OnLoginSuccess", null);
        UpdateGameData();
    }

    void UpdateGameData()
    {
        StartCoroutine(QueryData());
    }

    /// <summary>
    /// Set only by LoginComplete.
    /// </summary>
    static bool _t1logined = false;
    public static bool t1logined
    {
        get
        {
            return _t1logined;
        }
    }

    /// <summary>
    /// Sends the form to the gateway with the saved cookie if there is one, stores any new
    /// Set-Cookie value, then parses the body as WebResponseType.
    /// </summary>
    public IEnumerator Post(string url, WWWForm form, Action onComplete = null)
    {
        WWW www;

        if (Global.userData.lastCookie != null)
        {
            var headers = form.headers;
            headers.Add("Cookie", Global.userData.lastCookie);
            www = new WWW(GATEWAY_PREFIX + url, form.data, headers);
        }
        else
            www = new WWW(GATEWAY_PREFIX + url, form);

        yield return www;
        // A request error is logged but the body is still parsed.
        if(!string.IsNullOrEmpty(www.error))
	        Debug.LogErrorFormat("www error : {0}", www.error);

        try
        {
            if (www.responseHeaders != null)
            {
                string setCookie;
                www.responseHeaders.TryGetValue("Set-Cookie", out setCookie);

                if (setCookie != null)
                {
                    // Keeps only the name=value part, e.g. "sid=abc; path=/" is saved as
                    // "sid=abc".
                    Global.userData.lastCookie = setCookie.Split(';')[0];
                    Global.userData.Save();
                }
            }
        }
        catch (System.Exception) { }

        var response = JsonConvert.DeserializeObject<WebResponseType>(www.text);

        if (response != null)
        {
            // When the reply names a different account than the stored one, the user confirms
            // first; ProcessResponse then stores the new uid and token, so LoginFast logs into
            // that account.
            if (!string.IsNullOrEmpty(response.UID) &&
                !string.IsNullOrEmpty(Global.userData.uid) &&
                !response.UID.Equals(Global.userData.uid))
            {
                string message = Global.desc.getStrings("ui.load_game").text;
                UICommon.ShowMessage(message, () =>
                {
                    ProcessResponse(onComplete, response);
                    LoginFast();
			    }, true);
            }
            else
            {
				// Roulette replies bypass ProcessResponse, so userData is not updated and
				// onComplete is not called.
				if(response.ROULETTE != null)
				{
					UICommon.BroadcastMessage("OnRouletteReceived", response);
				}
				else
				{
					ProcessResponse(onComplete, response);
				}
            }
        }
    }

    /// <summary>
    /// Applies each non-null field in order: EQUIPS is appended to the inventory, but a later
    /// INVENTORY in the same reply replaces the whole list.
    /// </summary>
    public void ProcessResponse(Action onComplete, WebResponseType response)
    {
        if (response.UID != null)
            Global.userData.uid = response.UID;

        if (response.TOKEN != null)
            Global.userData.token = response.TOKEN;

        if (response.EQUIPS != null)
        {
            Global.userData.inventory.AddRange(response.EQUIPS);
            rewardEquips = response.EQUIPS; ShowRewards();
        }

        //if login then only show units
        if (response.UNITS != null)
        {
            rewardUnits = response.UNITS;

            // Unit popups show only in the scene at build index 0; elsewhere the queue waits for
            // the next ShowRewards.
            if (SceneManager.GetActiveScene().buildIndex == 0) 
                ShowRewards();
        }

        if (response.CARDS != null)
        {
            Global.userData.cards = response.CARDS;
            UICommon.BroadcastMessage("OnCardsChanged", null);
        }

        if (response.CARDSHOP != null)
        {
            Global.userData.cardshop = response.CARDSHOP;
            UICommon.BroadcastMessage("OnCardShopChanged", null);
        }

        if (response.INVENTORY != null)
        {
            Global.userData.inventory = response.INVENTORY;
            UICommon.BroadcastMessage("OnInventoryChanged", null);
        }

        if (response.RESOURCE != null)
        {
            Global.userData.resource = response.RESOURCE;
            UICommon.BroadcastMessage("OnResourceChanged", null);
        }

        if (response.CLAIM != null)
        {
            Global.userData.claim = response.CLAIM;
            UICommon.BroadcastMessage("OnClaimed", null);
        }

        if (response.MAIL != null)
        {
            Global.userData.mail = response.MAIL;
            UICommon.BroadcastMessage("OnMailChanged", null);
        }

        if (response.CONST != null)
        {
            Global.userData.constants = response.CONST;
        }

        if (response.RESULT != null && GameManager.s_Instance)
        {
            GameManager.s_Instance.popupResult.SetGainResult(response.RESULT, response.UNITS);
        }

        if(response.RANKING != null)
        {
            PopupRanking.rank = response.RANK;
            PopupRanking.ranking = response.RANKING;
        }

        // Saved even when errno reports a failure.
        Global.userData.Save();

        // onComplete runs only on errno 0, so a failed login never reaches LoginComplete.
        if (response.errno != 0)
        {
            Debug.LogErrorFormat("error {0} : {1}", response.errno, response.errmsg);
            if(response.errno == 1000)	//login required
            {
                string message = Global.desc.getStrings("ui.login_required").text;
                UICommon.ShowMessage(message, null, false);
            }
        }
        else
        {
            if (onComplete != null) onComplete();
        }
    }

    /// <summary>
    /// Shows one reward popup at a time; closing it shows the next, and equipment is shown before
    /// unit cards.
    /// </summary>
    public void ShowRewards()
    {
        // show reward equipment
        if (rewardEquips != null && rewardEquips.Count > 0)
        {
            var equip = rewardEquips.First();
            var popup = ShowEquipPopup(equip.eid);
            // Dequeued before the close callback so the recursive call moves on to the next
            // reward.
            rewardEquips.RemoveAt(0);
            popup.GetComponent<PopupResponseEquip>().closeCallback += () =>
            {
                UICommon.BroadcastMessage("OnInventoryAdded", equip.eid);
                ShowRewards();
            };
        }
        // show reward unitcard
        else if (rewardUnits != null && rewardUnits.Count > 0)
        {
            var unit = rewardUnits.First();
            var popup = ShowCardRewardPopup(unit);
            rewardUnits.RemoveAt(0);

            popup.GetComponent<PopupResponseCard>().Setup((int)Global.desc.get(unit).rarity);
			popup.GetComponent<PopupResponseCard>().closeCallback += () =>
			{
			    // Unit cards are added to userData only when their popup closes, whereas equipment
			    // was added on receipt.
			    if (popup != null)
			    {
				    Global.userData.AddUnitCard(unit);
				    UICommon.BroadcastMessage("OnCardAdded", unit);

				    ShowRewards();
			    }
			};
        }
    }

    public static GameObject ShowEquipPopup(int eid)
    {
        var prefab = PrefabHolder.instance.GetPrefab("ResponseEquipPopup");
        // Parents the popup under the object named "UI", keeping the prefab's local transform.
        var popup = Instantiate(prefab, GameObject.Find("UI").transform, false);
        var card = popup.GetComponentInChildren<EquipCard>();
        card.Setup(eid, 0, 1);

        return popup;
    }

    public static GameObject ShowCardRewardPopup(int unitId)
    {
        var prefab = PrefabHolder.instance.GetPrefab("ResponseCardPopup");
        var popup = Instantiate(prefab, GameObject.Find("UI").transform, false);
        var card = popup.GetComponentInChildren<UnitCard>();
        card.Setup(unitId, true);

        return popup;
    }

    /// <summary>
    /// Turns each public property into a form field via ToString, so a null property value throws;
    /// runs through the singleton, which must exist.
    /// </summary>
    public static void PostCommand(string url, object parameters, Action onComplete = null)
    {
        WWWForm form = new WWWForm();
        foreach (var prop in parameters.GetType().GetProperties())
        {
            var name = prop.Name;
            var value = prop.GetValue(parameters, null);
            form.AddField(name, value.ToString());
        }

        instance.StartCoroutine(instance.Post(url, form, onComplete));
    }

    public IEnumerator QueryData()
    {
        var request = UnityWebRequest.Get(GATEWAY_PREFIX + "/data/stat.json.bz2");
        // Sends the Last-Modified date saved from the previous download, letting the gateway
        // answer 304.
        if (!string.IsNullOrEmpty(Global.userData.lastDataModified))
            request.SetRequestHeader("If-Modified-Since", Global.userData.lastDataModified);
        yield return request.Send();

        var bytes = request.downloadHandler.data;
        if (request.responseCode == 200)
        {
            try
            {
                var input = new MemoryStream(bytes);
                var output = new MemoryStream();
                BZip2.Decompress(input, output, true);

                string json = Encoding.UTF8.GetString(output.ToArray());
                // Strips a byte-order mark before the JSON is written to disk.
                json = json.TrimStart('\uFEFF');
                File.WriteAllText(Application.persistentDataPath + "/stat.json", json);

                // The date is stored only after the file is written, so a failed write keeps the
                // old one.
                var modified = request.GetResponseHeaders()["Last-Modified"];
                Global.userData.lastDataModified = modified;
                Global.userData.Save();
                Global.desc.LoadStatFromDownload();
            }
            catch (System.Exception e)
            {
                // Clearing the stored date forces a full download next time.
                Global.userData.lastDataModified = string.Empty;
                Global.userData.Save();
                Debug.LogError(e.Message);
            }
        }
        else if (request.responseCode == 304)
        {
            // Unchanged data reloads the file saved by an earlier download; any other status code
            // does nothing.
            Global.desc.LoadStatFromDownload();
        }
    }
}
