// The start: registers the gateway stand-in and the scenes, loads the lobby and acts out standard input,
// one user action a line: "wait N" (N simulated seconds), "<object path> <Method> [arg]" (a message, as a
// button wired to it sends), "<object path>" (a click on the Button there). "-batchmode" runs the dedicated
// server instead (the lobby without UI, then StartServerSafely, which reads "-port N"). "-offline": no network;
// "-nosignin": no sign-in account on the device; "-servers A,B": the server-list page's entries. The profile
// and the gateway's accounts stay in the save folder (Application.persistentDataPath) between runs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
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
            // The longest leading part that names an active object is the path (names may hold spaces).
            for (int i = words.Length; i > 0; i--)
            {
                var go = GameObject.Find(string.Join(" ", words.Take(i)));
                if (go == null)
                    continue;
                if (i < words.Length)
                    go.SendMessage(words[i], Arg(string.Join(" ", words.Skip(i + 1))));
                else if (go.GetComponent<Button>() == null || !Click(go.GetComponent<Button>()))
                    Console.WriteLine("? not clickable: " + go.name);
                return;
            }
            if (words.Length > 0)
                Console.WriteLine("? no active object: " + string.Join(" ", words));
        }

        // What a user reads on the screen: each active label whose text changed since the last look.
        static readonly Dictionary<Text, string> shown = new Dictionary<Text, string>();

        static void Look()
        {
            foreach (var label in UnityEngine.Object.FindObjectsOfType<Text>())
            {
                if (string.IsNullOrEmpty(label.text) || shown.TryGetValue(label, out var seen) && seen == label.text)
                    continue;
                shown[label] = label.text;
                var path = label.name;
                for (var t = label.transform.parent; t != null; t = t.parent)
                    path = t.name + "/" + path;
                Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "  [{0:0.0}s] {1}: {2}", Time.time, path, label.text.Replace('\n', ' ')));
            }
        }

        static bool Click(Button button)
        {
            try
            {
                return button.Click();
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
