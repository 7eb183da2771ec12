// The start: registers the gateway stand-in and the scenes, loads the lobby and acts out standard input,
// one user action a line: "wait N" (N simulated seconds), "<object path> <Method> [arg]" (a message, as a
// button wired to it sends), "<object path>" (a tap on the Button or Toggle there), "pick <object path>
// <option>" (a Dropdown's option), "swipe <object path> N" (a ScrollRect dragged N pixels to the right in
// the next frames), "finger F down|move|up [X Y]" (a finger at a screen point; the frame that sees it runs).
// In a path, "name[n]" is the n-th active child of that name. "-batchmode" runs the dedicated server instead
// (the lobby without UI, then StartServerSafely, which reads "-port N"). "-offline": no network;
// "-nosignin": no sign-in account on the device; "-servers A,B": the server-list page's entries. The profile
// and the gateway's accounts stay in the save folder (Application.persistentDataPath) between runs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            bool server = args.Contains("-batchmode");
            if (args.Contains("-offline"))
                Application.internetReachability = NetworkReachability.NotReachable;
            GooglePlayGames.PlayGamesLocalUser.NoAccount = args.Contains("-nosignin");
            int servers = Array.IndexOf(args, "-servers");
            if (servers >= 0 && servers + 1 < args.Length)
                Gateway.Server.Servers = args[servers + 1].Split(',');
            Gateway.Server.Register();
            Scenes.Register(server);
            SceneManager.LoadScene(0);
            Host.Step();
            if (server)
                T1NetworkManager.instance.StartServerSafely();

            string line;
            while ((line = Console.ReadLine()) != null && !Host.QuitRequested)
            {
                Console.WriteLine("> " + line);
                Act(line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
                Look();
            }
            return 0;
        }

        static void Act(string[] words)
        {
            if (words.Length == 2 && words[0] == "wait" && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds))
            {
                for (; seconds > 0; seconds -= 1)
                {
                    Host.Run(Math.Min(seconds, 1));
                    Look();
                }
                return;
            }
            if (words.Length > 2 && words[0] == "finger" && int.TryParse(words[1], out var id) && Fingers.TryGetValue(words[2], out var phase))
            {
                var at = Input.touches.FirstOrDefault(t => t.fingerId == id).position;
                if (words.Length == 5 && float.TryParse(words[3], NumberStyles.Float, CultureInfo.InvariantCulture, out var x)
                    && float.TryParse(words[4], NumberStyles.Float, CultureInfo.InvariantCulture, out var y))
                    at = new Vector2(x, y);
                Input.Finger(id, phase, at);
                Host.Step();
                return;
            }
            bool pick = words.Length > 0 && words[0] == "pick", swipe = words.Length > 0 && words[0] == "swipe";
            if (pick || swipe)
                words = words.Skip(1).ToArray();
            // The longest leading part that names an active object is the path (names may hold spaces).
            for (int i = words.Length; i > 0; i--)
            {
                var go = Find(string.Join(" ", words.Take(i)));
                if (go == null)
                    continue;
                var rest = string.Join(" ", words.Skip(i));
                bool done;
                if (pick)
                    done = go.GetComponent<Dropdown>() is Dropdown d && Tap(() => d.Pick(rest));
                else if (swipe)
                    done = go.GetComponent<ScrollRect>() is ScrollRect s && float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out var px)
                        && Tap(() => { s.Swipe(px); return true; });
                else if (i < words.Length)
                {
                    go.SendMessage(words[i], Arg(string.Join(" ", words.Skip(i + 1))));
                    return;
                }
                else
                    done = go.GetComponent<Button>() is Button b ? Tap(b.Click) : go.GetComponent<Toggle>() is Toggle t && Tap(t.Click);
                if (!done)
                    Console.WriteLine("? " + (pick ? "no option " + rest + " on" : swipe ? "can't swipe " + rest + " on" : "not clickable:") + " " + go.name);
                return;
            }
            if (words.Length > 0)
                Console.WriteLine("? no active object: " + string.Join(" ", words));
        }

        static readonly Dictionary<string, TouchPhase> Fingers = new Dictionary<string, TouchPhase>
        {
            ["down"] = TouchPhase.Began, ["move"] = TouchPhase.Moved, ["up"] = TouchPhase.Ended,
        };

        // GameObject.Find's path, where a part after the first may be "name[n]": the n-th active child of
        // that name (from 1), as same-named siblings (cards, clones) are told apart.
        static GameObject Find(string path)
        {
            var parts = path.Split('/');
            int i = Array.FindIndex(parts, p => Regex.IsMatch(p, @"\[\d{1,9}\]$"));
            if (i < 1)
                return i < 0 ? GameObject.Find(path) : null;
            var t = GameObject.Find(string.Join("/", parts.Take(i)))?.transform;
            for (; t != null && i < parts.Length; i++)
            {
                var m = Regex.Match(parts[i], @"^(.*?)(?:\[(\d{1,9})\])?$");
                t = Namesakes(t, m.Groups[1].Value).ElementAtOrDefault(m.Groups[2].Success ? int.Parse(m.Groups[2].Value) - 1 : 0);
            }
            return t?.gameObject;
        }

        // What a user reads on the screen: each active label whose text changed since the last look.
        static readonly Dictionary<Text, string> shown = new Dictionary<Text, string>();
        static string tankShown, viewShown;
        // Item keeps its table row private; the start reads it to name what a user sees on the ground.
        static readonly System.Reflection.FieldInfo ItemDesc = typeof(Item).GetField("desc", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

        static void Look()
        {
            foreach (var label in UnityEngine.Object.FindObjectsOfType<Text>())
            {
                if (string.IsNullOrEmpty(label.text) || shown.TryGetValue(label, out var seen) && seen == label.text)
                    continue;
                shown[label] = label.text;
                var path = Part(label.transform);
                for (var t = label.transform.parent; t != null; t = t.parent)
                    path = Part(t) + "/" + path;
                Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "  [{0:0.0}s] {1}: {2}", Time.time, path, label.text.Replace('\n', ' ')));
            }
            // And what the camera that follows the player's tank shows: where it is, its heading, its target.
            var me = GameManager.GetMyObject();
            if (me == null)
                return;
            var target = me.GetComponent<TankAI>().GetTarget();
            var tank = string.Format(CultureInfo.InvariantCulture, "at {0} heading {1}, target {2}", At(me), Math.Round(me.transform.rotation.eulerAngles.y) % 360,
                target != null ? target.name + " at " + At(target) : "none");
            if (tank != tankShown)
                Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "  [{0:0.0}s] tank: {1}", Time.time, tankShown = tank));
            // Each other living tank and each item on the ground within the camera's view, the item by the item table's name.
            var view = GameManager.m_Tanks.Select(t => t.m_Instance).Where(t => t != null && t != me && t.activeInHierarchy && t.GetComponent<TankHealth>().IsAlive)
                .Select(t => (t, t.name)).Concat(UnityEngine.Object.FindObjectsOfType<Item>().Select(i => (i.gameObject, ((ItemDescription)ItemDesc.GetValue(i))?.name)))
                .Where(x => x.Item2 != null && GameManager.IsInCullingDistance(x.Item1.transform.position)).Select(x => x.Item2 + " at " + At(x.Item1)).ToList();
            var inView = "in view: " + (view.Count > 0 ? string.Join(", ", view) : "none");
            if (inView != viewShown)
                Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "  [{0:0.0}s] {1}", Time.time, viewShown = inView));
        }

        // A path's part as Find reads it: "name[n]" where active siblings share the name.
        static string Part(Transform t)
        {
            var same = t.parent == null ? null : Namesakes(t.parent, t.name).ToList();
            return same == null || same.Count < 2 ? t.name : t.name + "[" + (same.IndexOf(t) + 1) + "]";
        }

        // The active children of parent called name, in order.
        static IEnumerable<Transform> Namesakes(Transform parent, string name)
        {
            return parent.Cast<Transform>().Where(c => c.name == name && c.gameObject.activeInHierarchy);
        }

        // A position on the ground as (x, z), the screen point that a finger taps to reach it.
        static string At(GameObject go)
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:0.0}, {1:0.0})", go.transform.position.x, go.transform.position.z);
        }

        // A tap: whether it reached its control; a handler's exception is logged as the engine logs it.
        static bool Tap(Func<bool> tap)
        {
            try
            {
                return tap();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return true;
            }
        }

        static object Arg(string text)
        {
            if (text.Length == 0)
                return null;
            if (bool.TryParse(text, out var b))
                return b;
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i))
                return i;
            if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var f))
                return f;
            return text;
        }
    }
}
