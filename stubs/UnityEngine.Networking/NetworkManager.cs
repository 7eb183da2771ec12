// Stand-in for UNET's NetworkManager, NetworkClient, ClientScene, NetworkConnection and ConnectionConfig.
// In process, no transport: StartHost runs the server and a local client here, its port claimed in a table of this
// process only, so a solo match does not depend on the machine's ports; StartServer claims its port on this machine
// with a bound UDP socket (a port any process holds fails), let go when the server stops; StartClient never reaches
// a server (client error 6, then disconnect, once MaxConnectionAttempt x ConnectTimeout of simulated time has
// passed). Does not: matchmaking, remote clients, messages, scene sync to clients, receive anything on the socket.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine.Networking
{
    public class ConnectionConfig
    {
        public byte MaxConnectionAttempt = 10;
    }

    public class NetworkClient
    {
        public static bool active { get { return Net.client; } }
    }

    public class NetworkConnection
    {
        internal GameObject player;
        internal NetworkConnection(string address) { this.address = address; }
        public string address { get; private set; }
        public bool isConnected { get; internal set; }
        // The only connection that can connect is the host's local one, which is never silent.
        public float lastMessageTime { get { return isConnected ? Time.time : 0f; } }
        public HashSet<NetworkInstanceId> clientOwnedObjects { get; } = new HashSet<NetworkInstanceId>();

        public void Disconnect()
        {
            if (!isConnected) return;
            isConnected = false;
            Net.conns.Remove(this);
            if (NetworkServer.active && NetworkManager.singleton) NetworkManager.singleton.OnServerDisconnect(this);
        }
    }

    public class ClientScene
    {
        public static bool Ready(NetworkConnection conn)
        {
            if (Net.ready != null || conn == null) return false;
            Net.ready = conn;
            return true;
        }

        // On the host the request reaches the server at once.
        public static bool AddPlayer(short playerControllerId)
        {
            var conn = Net.ready;
            if (conn == null || !NetworkServer.active || !Net.conns.Contains(conn)) return false;
            NetworkManager.singleton.OnServerAddPlayer(conn, playerControllerId);
            return true;
        }

        public static void RegisterSpawnHandler(NetworkHash128 assetId, SpawnDelegate spawnHandler, UnSpawnDelegate unspawnHandler)
        {
            Net.unspawners[assetId] = unspawnHandler;
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;
        public string offlineScene = "";
        public string onlineScene = "";
        public string networkAddress = "localhost";
        public int networkPort = 7777;
        public ConnectionConfig connectionConfig = new ConnectionConfig();
        NetworkConnection m_Client, m_Pending;

        public int numPlayers { get { return Net.conns.Count(c => c.player != null); } }

        // Like UNET's (dontDestroyOnLoad on): the first manager survives scene loads, later ones are destroyed.
        void Awake()
        {
            if (singleton) { Destroy(gameObject); return; }
            singleton = this;
            DontDestroyOnLoad(gameObject);
            SceneManager.sceneLoaded -= SceneLoaded;
            SceneManager.sceneLoaded += SceneLoaded;
        }

        static void SceneLoaded(Scene scene)
        {
            if (singleton && scene.name == singleton.onlineScene) singleton.OnlineSceneLoaded();
        }

        void OnlineSceneLoaded()
        {
            if (NetworkServer.active) NetworkServer.SpawnObjects();
            var conn = m_Pending;
            m_Pending = null;
            if (conn != null)
                Host.Schedule(0, () =>
                {
                    if (m_Client != conn) return;
                    OnClientConnect(conn);
                    OnClientSceneChanged(conn);
                });
        }

        static bool Load(string scene)
        {
            if (string.IsNullOrEmpty(scene) || scene == SceneManager.GetActiveScene().name) return false;
            SceneManager.LoadScene(scene);
            return true;
        }

        // The dedicated server claims its port on this machine; a host claims it in this process only.
        bool Listen(bool onMachine)
        {
            if (onMachine ? !Net.Claim(networkPort) : !Net.ports.Add(networkPort))
            {
                Debug.LogError("StartServer listen failed.");
                return false;
            }
            Net.server = true;
            Net.port = networkPort;
            return true;
        }

        public bool StartServer()
        {
            if (!Listen(true)) return false;
            if (!Load(onlineScene)) OnlineSceneLoaded();
            return true;
        }

        public NetworkClient StartHost()
        {
            if (!Listen(false)) return null;
            Net.client = true;
            m_Client = m_Pending = new NetworkConnection("localConnection") { isConnected = true };
            Net.conns.Add(m_Client);
            OnServerConnect(m_Client);
            if (!Load(onlineScene)) OnlineSceneLoaded();
            return new NetworkClient();
        }

        // Seconds between connection requests: UNET's default ConnectTimeout, 2000 ms.
        const float ConnectTimeout = 2f;

        // No server of this process listens for clients, so every attempt fails as an unreachable server does: once
        // MaxConnectionAttempt requests, ConnectTimeout apart, have gone unanswered.
        public NetworkClient StartClient()
        {
            Net.client = true;
            var conn = m_Client = new NetworkConnection(networkAddress);
            Host.Schedule(connectionConfig.MaxConnectionAttempt * ConnectTimeout, () =>
            {
                if (m_Client != conn) return;
                OnClientError(conn, 6);
                OnClientDisconnect(conn);
            });
            return new NetworkClient();
        }

        public void StopServer()
        {
            if (!NetworkServer.active) return;
            NetworkServer.Shutdown();
            Load(offlineScene);
        }

        public void StopClient()
        {
            Net.client = false;
            Net.ready = null;
            if (m_Client != null) m_Client.isConnected = false;
            m_Client = m_Pending = null;
            Load(offlineScene);
        }

        public virtual void OnServerConnect(NetworkConnection conn) { }

        public virtual void OnServerDisconnect(NetworkConnection conn) { }

        public virtual void OnServerError(NetworkConnection conn, int errorCode) { }

        public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId) { }

        // T1NetworkManager readies and adds its player itself.
        public virtual void OnClientConnect(NetworkConnection conn) { }

        public virtual void OnClientDisconnect(NetworkConnection conn) { StopClient(); }

        public virtual void OnClientError(NetworkConnection conn, int errorCode) { }

        public virtual void OnClientSceneChanged(NetworkConnection conn) { }
    }
}
