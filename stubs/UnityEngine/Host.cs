// Stand-in for the engine's player loop, scenes, time, application, input, prefs and resources.
// The host (the start, a test) drives frames with Host.Step/Run on simulated time (no sleeping) and
// registers scene builders; the engine's scenes are the host's code. No rendering, no real input devices.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Host
    {
        /// <summary>
        /// Every Step advances simulated time by exactly this much, no matter how long the host
        /// takes, so frame pacing is fixed rather than following real time as in Unity.
        /// </summary>
        public const float FrameTime = 0.02f;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly Dictionary<int, (string name, Action build)> scenes = new Dictionary<int, (string, Action)>();
        static readonly List<(double time, Action action)> scheduled = new List<(double, Action)>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        internal static int frame, activeScene = -1, pendingScene = -1;
        internal static double now;
        static bool building;
        public static bool QuitRequested;
        public static readonly List<Exception> Errors = new List<Exception>();
        public static event Action OnReset;
        internal static event Action LateFrame;

        public static void RegisterScene(int index, string name, Action build) { scenes[index] = (name, build); }
        internal static Scene SceneAt(int index) { return new Scene(index, scenes.TryGetValue(index, out var s) ? s.name : ""); }
        internal static int SceneIndex(string name) { return scenes.First(s => s.Value.name == name).Key; }

        public static GameObject Prefab(string name) { return new GameObject(name) { m_IsAsset = true }; }
        public static void Schedule(float delay, Action action) { scheduled.Add((now + delay, action)); }

        public static void Run(float seconds)
        {
            var end = now + seconds - FrameTime / 2;
            while (now < end) Step();
        }

        public static void Step()
        {
            ProcessDestroy();
            if (pendingScene >= 0) LoadNow();
            frame++;
            now += FrameTime;
            RunStarts();
            // FixedUpdate runs exactly once per Step here, after pending Starts, whereas Unity
            // runs it zero or more times per rendered frame to keep a fixed physics step.
            foreach (var b in Live()) if (b.m_Started && b.enabled) Call(b, "FixedUpdate");
            Physics.Step(FrameTime);
            RunStarts();
            foreach (var b in Live()) if (b.m_Started && b.enabled) Call(b, "Update");
            foreach (var s in scheduled.Where(s => s.time <= now + 1e-6).ToList()) { scheduled.Remove(s); Guard(s.action); }
            foreach (var b in Live())
            {
                foreach (var inv in b.m_Invokes.Where(i => i.time <= now + 1e-6).ToList())
                {
                    b.m_Invokes.Remove(inv);
                    if (inv.repeat >= 0) b.m_Invokes.Add((inv.method, inv.time + Math.Max(inv.repeat, FrameTime), inv.repeat));
                    if (!Call(b, inv.method)) Debug.LogError("Trying to Invoke method: " + b.GetType().Name + "." + inv.method + " couldn't be called.");
                }
                foreach (var co in b.m_Coroutines.ToList())
                    if (!co.done && (co.waitingFor == null || co.waitingFor.done) && frame >= co.resumeFrame && now + 1e-6 >= co.resumeTime) Advance(co);
            }
            foreach (var b in Live()) if (b.m_Started && b.enabled) Call(b, "LateUpdate");
            LateFrame?.Invoke();
            ProcessDestroy();
            Input.keysDown.Clear();
        }

        public static void Focus(bool focus) { foreach (var b in Live()) Call(b, "OnApplicationFocus", focus); }
        public static void Quit() { foreach (var b in Live()) Call(b, "OnApplicationQuit"); QuitRequested = true; }

        public static void Reset()
        {
            foreach (var g in objects) { g.m_Destroyed = true; foreach (var c in g.m_Components) c.m_Destroyed = true; }
            objects.Clear(); pendingDestroy.Clear(); scenes.Clear(); scheduled.Clear(); Errors.Clear();
            frame = 0; now = 0; activeScene = -1; pendingScene = -1; building = false; QuitRequested = false;
            Input.Reset(); PlayerPrefs.prefs = null;
            OnReset?.Invoke();
        }

        internal static void Load(int index) { pendingScene = index; }

        static void LoadNow()
        {
            var index = pendingScene;
            pendingScene = -1;
            foreach (var g in objects.Where(g => g.transform.parent == null && !g.m_DontDestroy && !g.m_IsAsset).ToList()) DestroyNow(g);
            activeScene = index;
            building = true;
            try { scenes[index].build(); }
            finally { building = false; }
            foreach (Behaviour c in LiveComponents(typeof(Behaviour))) if (c.gameObject.IsLive && !c.m_Awoken) Wake(c);
            SceneManager.Loaded(SceneAt(index));
        }

        static IEnumerable<MonoBehaviour> Live() { return LiveComponents(typeof(MonoBehaviour)).Cast<MonoBehaviour>(); }

        internal static IEnumerable<Component> LiveComponents(Type type)
        {
            return objects.Where(g => g.IsLive).SelectMany(g => g.m_Components).Where(c => type.IsInstanceOfType(c) && !c.m_Destroyed).ToList();
        }

        internal static IEnumerable<GameObject> Subtree(GameObject g)
        {
            yield return g;
            foreach (var c in g.transform.m_Children.ToList())
                foreach (var d in Subtree(c.gameObject)) yield return d;
        }

        internal static List<GameObject> LiveSubtree(GameObject g) { return Subtree(g).Where(d => d.IsLive).ToList(); }

        static void RunStarts()
        {
            List<MonoBehaviour> todo;
            while ((todo = Live().Where(b => b.m_Awoken && !b.m_Started && b.enabled).ToList()).Count > 0)
                foreach (var b in todo)
                    if (!b.m_Started && !b.m_Destroyed && b.enabled && b.gameObject.IsLive) { b.m_Started = true; Call(b, "Start"); }
        }

        internal static void Wake(Component c)
        {
            if (building || !(c is Behaviour b) || c.m_Destroyed) return;
            if (!b.m_Awoken) { b.m_Awoken = true; Call(b, "Awake"); }
            if (b.m_Enabled && b.gameObject.IsLive && !b.m_Destroyed) Call(b, "OnEnable");
        }

        internal static void Activate(GameObject root)
        {
            foreach (var g in Subtree(root).ToList())
                if (g.IsLive) foreach (var c in g.m_Components.ToList()) Wake(c);
        }

        internal static void Deactivate(GameObject g)
        {
            foreach (var c in g.m_Components.OfType<Behaviour>().ToList())
            {
                if (c.m_Awoken && c.m_Enabled) Call(c, "OnDisable");
                (c as MonoBehaviour)?.StopAllCoroutines();
            }
        }

        static void ProcessDestroy()
        {
            while (pendingDestroy.Count > 0)
            {
                var list = pendingDestroy.ToList();
                pendingDestroy.Clear();
                foreach (var o in list) if (!o.m_Destroyed) DestroyNow(o);
            }
        }

        static void DestroyNow(Object o)
        {
            if (o is GameObject g)
            {
                var sub = Subtree(g).ToList();
                foreach (var d in sub) if (d.IsLive) Deactivate(d);
                foreach (var d in sub)
                    foreach (var c in d.m_Components.OfType<Behaviour>().ToList()) if (c.m_Awoken) Call(c, "OnDestroy");
                g.transform.m_Parent?.m_Children.Remove(g.transform);
                foreach (var d in sub)
                {
                    d.m_Destroyed = true;
                    foreach (var c in d.m_Components) c.m_Destroyed = true;
                    objects.Remove(d);
                }
            }
            else if (o is Component c && !(c is Transform))
            {
                if (c is Behaviour b && b.m_Awoken)
                {
                    if (b.m_Enabled && c.gameObject.IsLive) Call(b, "OnDisable");
                    (b as MonoBehaviour)?.StopAllCoroutines();
                    Call(b, "OnDestroy");
                }
                c.m_Destroyed = true;
                c.gameObject.m_Components.RemoveAll(x => ReferenceEquals(x, c));
            }
            else if (!(o is Component)) o.m_Destroyed = true;
        }

        internal static void Advance(Coroutine co)
        {
            while (true)
            {
                bool more = false;
                try { more = co.routine.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); }
                if (!more) { co.done = true; co.owner.m_Coroutines.Remove(co); return; }
                co.waitingFor = null; co.resumeTime = 0; co.resumeFrame = frame + 1;
                var y = co.routine.Current;
                if (y is WaitForSeconds w) co.resumeTime = (float)(now + w.seconds);
                else if (y is IEnumerator nested) y = co.owner.StartCoroutine(nested);
                if (y is Coroutine inner)
                {
                    if (inner.done) continue;
                    co.waitingFor = inner; co.resumeFrame = 0;
                }
                return;
            }
        }

        static MethodInfo Find(Type type, string name, int args)
        {
            if (methods.TryGetValue((type, name, args), out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args);
            return methods[(type, name, args)] = m;
        }

        internal static bool Call(Component c, string name, params object[] args)
        {
            var m = Find(c.GetType(), name, args.Length);
            if (m == null) return false;
            Guard(() =>
            {
                var r = m.Invoke(c, args);
                if (r is IEnumerator e && c is MonoBehaviour mb && mb.gameObject.IsLive) mb.StartCoroutine(e);
            });
            return true;
        }

        internal static bool Send(GameObject g, string name, object value)
        {
            bool found = false;
            foreach (var c in g.m_Components.OfType<MonoBehaviour>().ToList())
            {
                if (c.m_Destroyed) continue;
                var m = Find(c.GetType(), name, 1);
                if (m != null && (value == null || m.GetParameters()[0].ParameterType.IsInstanceOfType(value))) found |= Call(c, name, value);
                else found |= Call(c, name);
            }
            return found;
        }

        static void Guard(Action a)
        {
            try { a(); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    public class Time
    {
        public static float time { get { return (float)Host.now; } }
        /// <summary>
        /// Always the fixed frame length, even outside FixedUpdate, while Unity's deltaTime is the
        /// measured length of the last frame.
        /// </summary>
        public static float deltaTime { get { return Host.FrameTime; } }
        /// <summary>
        /// Returns the simulated clock, not wall-clock time as in Unity, so it stays still between
        /// Steps however long they take.
        /// </summary>
        public static float realtimeSinceStartup { get { return (float)Host.now; } }
    }

    public static class Application
    {
        static Application() { Host.OnReset += () => internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork; }
        static string path = Path.Combine(AppContext.BaseDirectory, "save");
        public static string persistentDataPath
        {
            // The getter creates the folder on every read, and a setter exists, unlike Unity's
            // read-only property; setting it drops the cached prefs so the next PlayerPrefs read
            // loads from the new folder.
            get { Directory.CreateDirectory(path); return path; }
            set { path = value; PlayerPrefs.prefs = null; }
        }
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        /// <summary>
        /// Settable here and put back to LAN by Host.Reset, whereas Unity's property is read-only
        /// and reports the device's actual network.
        /// </summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        /// <summary>
        /// A fixed "1.0", not the project's version setting as in Unity.
        /// </summary>
        public static string version { get { return "1.0"; } }
        /// <summary>
        /// Stored only; Step never paces frames by it, unlike Unity.
        /// </summary>
        public static int targetFrameRate { get; set; }
        /// <summary>
        /// Only logs the address, whereas Unity opens it.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }
        public static void Quit() { Host.Quit(); }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogError(object message) { Log("Error: " + message); }
        public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
        /// <summary>
        /// Besides logging, every exception is appended to Host.Errors, which Guard also feeds, so
        /// the host can check for failures; Unity only logs it.
        /// </summary>
        public static void LogException(Exception exception) { Host.Errors.Add(exception); LogError(exception); }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed 160 dpi and 1280 pixels wide, not the device's values as in Unity.
        /// </summary>
        public static float dpi { get { return 160; } }
        public static int width { get { return 1280; } }
        /// <summary>
        /// Stored only, with no effect, unlike Unity, which applies it to the device's screen
        /// dimming.
        /// </summary>
        public static int sleepTimeout { get; set; }
    }

    public sealed class SleepTimeout { public const int NeverSleep = -1; }

    public static class SystemInfo
    {
        public static string deviceModel { get { return "Stand-in device"; } }
        public static string deviceUniqueIdentifier { get { return "dev-" + (uint)Environment.MachineName.GetHashCode(); } }
    }

    public enum KeyCode { None = 0, Escape = 27 }

    // Keys and fingers that the host gives. A finger's touch is seen as a device reports it: in the first
    // frame after the host's call with the phase given (Began, Moved, Ended), then Moved while it stays
    // down (no Stationary); a lifted finger is gone after its Ended frame. The mouse button is held only
    // while a ScrollRect's swipe drags it.
    public static class Input
    {
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        internal static bool mouseHeld;
        static readonly Dictionary<int, (TouchPhase phase, Vector2 position, int frame)> fingers = new Dictionary<int, (TouchPhase, Vector2, int)>();
        public static Touch[] touches
        {
            get
            {
                foreach (var id in fingers.Where(f => f.Value.phase == TouchPhase.Ended && Host.frame > f.Value.frame + 1).Select(f => f.Key).ToList())
                    fingers.Remove(id);
                return fingers.Select(f => new Touch { fingerId = f.Key, position = f.Value.position, phase = Host.frame > f.Value.frame + 1 ? TouchPhase.Moved : f.Value.phase }).ToArray();
            }
        }
        public static int touchCount { get { return touches.Length; } }
        /// <summary>
        /// Only button 0 is ever reported, and only while mouseHeld is set by the host, whereas
        /// Unity reads the device's buttons 0 to 2.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && mouseHeld; }
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
        // Stand-in: a finger put down (Began), moved (Moved) or lifted (Ended) at a screen point.
        public static void Finger(int fingerId, TouchPhase phase, Vector2 position) { fingers[fingerId] = (phase, position, Host.frame); }
        public static void SetKeyDown(KeyCode key) { keysDown.Add(key); }
        internal static void Reset() { keysDown.Clear(); fingers.Clear(); mouseHeld = false; }
    }

    public static class PlayerPrefs
    {
        internal static Dictionary<string, string> prefs;
        static string File { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }
        static Dictionary<string, string> Prefs
        {
            get
            {
                if (prefs == null)
                    prefs = System.IO.File.Exists(File) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(System.IO.File.ReadAllText(File)) : new Dictionary<string, string>();
                return prefs;
            }
        }
        public static string GetString(string key) { return Prefs.TryGetValue(key, out var v) ? v : ""; }
        public static void SetString(string key, string value) { Prefs[key] = value; }
        /// <summary>
        /// Writes every pref as one JSON object to PlayerPrefs.json under persistentDataPath;
        /// nothing is written on Quit unless this is called, whereas Unity also saves prefs when
        /// the application quits.
        /// </summary>
        public static void Save() { System.IO.File.WriteAllText(File, JsonConvert.SerializeObject(Prefs)); }
    }

    public class TextAsset : Object
    {
        public byte[] bytes { get; internal set; }
        /// <summary>
        /// Decodes the bytes as UTF-8 and drops any leading byte-order marks.
        /// </summary>
        public string text { get { return new UTF8Encoding(false).GetString(bytes).TrimStart('\uFEFF'); } }
        public override string ToString() { return text; }
    }
    public sealed class Sprite : Object { }
    public sealed class Texture2D : Object { }
    public sealed class AudioClip : Object { }

    public static class Resources
    {
        /// <summary>
        /// Looks only for text assets here, whereas Unity's one-argument Load returns an asset of
        /// any type.
        /// </summary>
        public static Object Load(string path) { return Load(path, typeof(TextAsset)); }
        public static Object Load(string path, Type systemTypeInstance)
        {
            // For any type other than TextAsset, a new empty instance named after the last path
            // segment is returned even when no such asset exists, whereas Unity returns null. The
            // type needs a public parameterless constructor.
            if (systemTypeInstance != typeof(TextAsset))
            {
                var art = (Object)Activator.CreateInstance(systemTypeInstance);
                art.name = Path.GetFileName(path);
                return art;
            }
            // Text assets are read from a Resources folder beside the executable, trying .json,
            // then .txt, then .bytes; null when none exists.
            foreach (var ext in new[] { ".json", ".txt", ".bytes" })
            {
                var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ext);
                if (System.IO.File.Exists(file)) return new TextAsset { name = Path.GetFileName(path), bytes = System.IO.File.ReadAllBytes(file) };
            }
            return null;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public Scene(int buildIndex, string name) { this.buildIndex = buildIndex; this.name = name; }
        public int buildIndex { get; }
        public string name { get; }
    }

    public class SceneManager
    {
        public static event Action<Scene> sceneLoaded;
        public static Scene GetActiveScene() { return Host.SceneAt(Host.activeScene); }
        public static void LoadScene(int sceneBuildIndex) { Host.Load(sceneBuildIndex); }
        /// <summary>
        /// A name that was never registered makes First throw InvalidOperationException, whereas
        /// Unity logs an error and loads nothing.
        /// </summary>
        public static void LoadScene(string sceneName) { Host.Load(Host.SceneIndex(sceneName)); }
        internal static void Loaded(Scene scene) { sceneLoaded?.Invoke(scene); }
    }
}
