// Stand-in for UNET's NetworkServer, NetworkIdentity, NetworkBehaviour, NetworkTransform, the ids, spawn delegates
// and attributes. Spawning keeps the identity flags as UNET sets them on a host (OnStartServer at spawn, OnStartClient
// on the next frame). A SyncVar hook runs on the host at the end of the frame in which its field changed (no weaver
// intercepts the assignment), from the values the object had at the end of its spawn frame. Does not: send anything
// (Commands and RPCs are plain calls), observers, authority transfer, NetworkTransform syncing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;

namespace UnityEngine.Networking
{
    // What the UNET stand-ins of this process share; cleared by Host.Reset.
    static class Net
    {
        internal static bool server, client;
        internal static int port;
        internal static uint nextId;
        internal static NetworkConnection ready;
        static Socket socket;
        internal static readonly HashSet<int> ports = new HashSet<int>();
        internal static readonly List<NetworkConnection> conns = new List<NetworkConnection>();
        internal static readonly Dictionary<NetworkInstanceId, NetworkIdentity> objects = new Dictionary<NetworkInstanceId, NetworkIdentity>();
        internal static readonly Dictionary<NetworkHash128, UnSpawnDelegate> unspawners = new Dictionary<NetworkHash128, UnSpawnDelegate>();
        static readonly Dictionary<(NetworkBehaviour, FieldInfo), object> synced = new Dictionary<(NetworkBehaviour, FieldInfo), object>();
        static readonly Dictionary<Type, (FieldInfo field, string hook)[]> hooks = new Dictionary<Type, (FieldInfo, string)[]>();

        static Net()
        {
            Host.LateFrame += SyncHooks;
            Host.OnReset += () =>
            {
                server = client = false; port = 0; nextId = 0; ready = null; Release();
                ports.Clear(); conns.Clear(); objects.Clear(); unspawners.Clear(); synced.Clear();
                NetworkManager.singleton = null;
            };
        }

        // UNET's generated setter calls the hook with the new value while the field still holds the old one, then
        // stores the value; here that happens once a frame for each hooked field of a spawned object that changed.
        static void SyncHooks()
        {
            if (!client) return;
            foreach (var nb in objects.Values.Where(ni => ni).SelectMany(ni => ni.GetComponents<NetworkBehaviour>()).ToList())
                foreach (var (f, hook) in Hooks(nb.GetType()))
                {
                    object value = f.GetValue(nb), old;
                    if (synced.TryGetValue((nb, f), out old) && !Equals(old, value))
                    {
                        f.SetValue(nb, old);
                        Host.Call(nb, hook, value);
                        f.SetValue(nb, value);
                    }
                    synced[(nb, f)] = value;
                }
        }

        // A type's fields with a SyncVar hook, looked up once per type.
        static (FieldInfo field, string hook)[] Hooks(Type type)
        {
            if (!hooks.TryGetValue(type, out var h))
                hooks[type] = h = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Select(f => (f, f.GetCustomAttribute<SyncVarAttribute>()?.hook)).Where(x => x.Item2 != null).ToArray();
            return h;
        }

        // A UDP socket bound to the port, as a listening server holds it; false when any process holds it.
        internal static bool Claim(int port)
        {
            var s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            try { s.Bind(new IPEndPoint(IPAddress.Any, port)); }
            catch (SocketException) { s.Dispose(); return false; }
            socket = s;
            return true;
        }

        internal static void Release()
        {
            socket?.Dispose();
            socket = null;
        }

        // What the hooks remember of an object goes when it is unspawned or spawned anew (a pooled object's last life).
        internal static void Forget(GameObject obj)
        {
            foreach (var key in synced.Keys.Where(k => ReferenceEquals(k.Item1.gameObject, obj)).ToList()) synced.Remove(key);
        }

        internal static bool Spawned(NetworkInstanceId id, NetworkIdentity ni)
        {
            NetworkIdentity x;
            return ni && objects.TryGetValue(id, out x) && ReferenceEquals(x, ni);
        }
    }

    public delegate GameObject SpawnDelegate(Vector3 position, NetworkHash128 assetId);
    public delegate void UnSpawnDelegate(GameObject spawned);

    public sealed class NetworkServer
    {
        public static bool active { get { return Net.server; } }
        public static int listenPort { get { return Net.port; } }

        public static void Spawn(GameObject obj) { Spawn(obj, null); }

        public static void Spawn(GameObject obj, NetworkHash128 assetId)
        {
            NetworkIdentity.Of(obj).assetId = assetId;
            Spawn(obj, null);
        }

        public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
        {
            if (!active || conn == null || !player) return false;
            conn.player = player;
            Spawn(player, conn);
            return true;
        }

        public static GameObject FindLocalObject(NetworkInstanceId netId)
        {
            NetworkIdentity ni;
            return Net.objects.TryGetValue(netId, out ni) && ni ? ni.gameObject : null;
        }

        // OnNetworkDestroy (with a local client), then the unspawn handler of its asset id, else Destroy.
        // The flags stay until the next spawn, as in UNET.
        public static void UnSpawn(GameObject obj)
        {
            var ni = obj ? obj.GetComponent<NetworkIdentity>() : null;
            if (!Net.Spawned(ni ? ni.netId : default(NetworkInstanceId), ni)) return;
            Net.objects.Remove(ni.netId);
            Net.Forget(obj);
            var owner = ni.connectionToClient;
            if (owner != null)
            {
                owner.clientOwnedObjects.Remove(ni.netId);
                if (owner.player == obj) owner.player = null;
            }
            if (Net.client) foreach (var nb in obj.GetComponents<NetworkBehaviour>()) nb.OnNetworkDestroy();
            Release(ni);
        }

        static void Release(NetworkIdentity ni)
        {
            UnSpawnDelegate handler;
            if (Net.unspawners.TryGetValue(ni.assetId, out handler) && handler != null) handler(ni.gameObject);
            else Object.Destroy(ni.gameObject);
        }

        static void Spawn(GameObject obj, NetworkConnection owner)
        {
            var ni = NetworkIdentity.Of(obj);
            if (!active || Net.Spawned(ni.netId, ni)) return;
            Net.Forget(obj);
            var id = ni.netId = new NetworkInstanceId(++Net.nextId);
            ni.m_IsServer = true;
            ni.isClient = Net.client;
            ni.sceneObject = false;
            ni.connectionToClient = owner;
            // Every connection of this process is the host's local one.
            ni.isLocalPlayer = ni.hasAuthority = owner != null && Net.client;
            if (owner != null) owner.clientOwnedObjects.Add(id);
            Net.objects[id] = ni;
            foreach (var nb in obj.GetComponents<NetworkBehaviour>()) nb.OnStartServer();
            if (Net.client)
                Host.Schedule(0, () =>
                {
                    if (Net.Spawned(id, ni)) foreach (var nb in ni.GetComponents<NetworkBehaviour>()) nb.OnStartClient();
                });
        }

        // The scene's networked objects, spawned once their scene is loaded on the server.
        internal static void SpawnObjects()
        {
            var all = Object.FindObjectsOfType<NetworkIdentity>().Select(i => i.gameObject)
                .Concat(Object.FindObjectsOfType<NetworkBehaviour>().Select(b => b.gameObject)).Distinct().ToList();
            foreach (var g in all)
            {
                var ni = NetworkIdentity.Of(g);
                if (Net.Spawned(ni.netId, ni)) continue;
                Spawn(g, null);
                ni.sceneObject = true;
            }
        }

        // Spawned objects go back to their pools (or are destroyed); scene objects go with their scene.
        internal static void Shutdown()
        {
            foreach (var ni in Net.objects.Values.ToList()) if (ni && !ni.sceneObject) Release(ni);
            Net.objects.Clear();
            foreach (var c in Net.conns) c.isConnected = false;
            Net.conns.Clear();
            Net.ports.Remove(Net.port);
            Net.Release();
            Net.server = false;
        }
    }

    public sealed class NetworkIdentity : MonoBehaviour
    {
        // Set by whoever builds the prefab (the editor in Unity); clones keep it.
        public NetworkHash128 assetId;
        internal bool m_IsServer, sceneObject;
        public bool isServer { get { return m_IsServer && Net.server; } }
        public bool isClient { get; internal set; }
        public bool isLocalPlayer { get; internal set; }
        public bool hasAuthority { get; internal set; }
        public NetworkConnection connectionToClient { get; internal set; }
        public NetworkInstanceId netId { get; internal set; }

        internal static NetworkIdentity Of(GameObject g)
        {
            var ni = g.GetComponent<NetworkIdentity>();
            return ni ? ni : g.AddComponent<NetworkIdentity>();
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        NetworkIdentity identity { get { return NetworkIdentity.Of(gameObject); } }
        public bool isServer { get { return identity.isServer; } }
        public bool isClient { get { return identity.isClient; } }
        public bool isLocalPlayer { get { return identity.isLocalPlayer; } }
        public bool hasAuthority { get { return identity.hasAuthority; } }
        public NetworkConnection connectionToClient { get { return identity.connectionToClient; } }
        public NetworkInstanceId netId { get { return identity.netId; } }

        public virtual bool OnSerialize(NetworkWriter writer, bool initialState) { return false; }
        public virtual void OnDeserialize(NetworkReader reader, bool initialState) { }
        public virtual void OnNetworkDestroy() { }
        public virtual void OnStartClient() { }
        public virtual void OnStartServer() { }
    }

    public class NetworkTransform : NetworkBehaviour
    {
        public delegate bool ClientMoveCallback3D(ref Vector3 position, ref Vector3 velocity, ref Quaternion rotation);
        public float sendInterval = 0.1f;
        public ClientMoveCallback3D clientMoveCallback3D;
    }

    public struct NetworkInstanceId
    {
        public NetworkInstanceId(uint value) { Value = value; }
        public uint Value { get; }
        public override string ToString() { return Value.ToString(); }
    }

    public struct NetworkHash128
    {
        ulong m_Hi, m_Lo;

        // As UNET: up to 32 hex digits, zeros added in front; anything not hex counts as 0.
        public static NetworkHash128 Parse(string text)
        {
            text = text.PadLeft(32, '0');
            var h = new NetworkHash128();
            for (int i = 0; i < 32; i++)
            {
                var d = (ulong)Math.Max(0, "0123456789abcdef".IndexOf(char.ToLowerInvariant(text[i])));
                if (i < 16) h.m_Hi = h.m_Hi * 16 + d; else h.m_Lo = h.m_Lo * 16 + d;
            }
            return h;
        }
    }

    public class CommandAttribute : Attribute { }
    public class ClientRpcAttribute : Attribute { }
    public class TargetRpcAttribute : Attribute { }
    public class ServerAttribute : Attribute { }
    public class ServerCallbackAttribute : Attribute { }
    public class SyncVarAttribute : Attribute { public string hook; }
}
