using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The engine stand-in keeps static state: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from fresh scenes, the gateway stand-in and its own PlayerPrefs folder, built by the
/// start's own scene builder, and acts as the start's input does (messages, clicks, waits).
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "tanks-test-" + Guid.NewGuid().ToString("N"));

    readonly bool server;

    // The game's static fields as at a process start (read before any game code ran).
    static readonly Dictionary<FieldInfo, object> Statics = typeof(App).Assembly.GetTypes()
        .Where(t => !t.ContainsGenericParameters)
        .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
        .Where(f => !f.IsLiteral && !f.IsInitOnly)
        .ToDictionary(f => f, f => f.GetValue(null));

    protected GameTest(bool server = false)
    {
        this.server = server;
        Launch();
    }

    /// <summary>
    /// The app (re)started on this device: the game's statics as at a process start, the same PlayerPrefs
    /// folder (with the gateway's accounts in it).
    /// </summary>
    protected void Launch(Action beforeStart = null)
    {
        Host.Reset();
        foreach (var pair in Statics)
            pair.Key.SetValue(null, pair.Value is Array a ? a.Clone()
                : pair.Value is System.Collections.IEnumerable && !(pair.Value is string) ? Activator.CreateInstance(pair.Value.GetType(), pair.Value)
                : pair.Value);
        Application.persistentDataPath = dataPath;
        Gateway.Server.Register();
        Example.Scenes.Register(server);
        beforeStart?.Invoke();
        SceneManager.LoadScene(0);
        Host.Step();
    }

    public void Dispose()
    {
        Host.Reset();
        if (Directory.Exists(dataPath))
            Directory.Delete(dataPath, true);
    }

    protected static GameObject Find(string path)
    {
        var go = GameObject.Find(path);
        Assert.True(go != null, "no active object " + path);
        return go;
    }

    protected static void Send(string path, string method, object arg = null) { Find(path).SendMessage(method, arg); }

    protected static void Click(string path) { Assert.True(Find(path).GetComponent<Button>().Click(), "not clickable: " + path); }

    protected static T Live<T>() where T : UnityEngine.Object { return (T)UnityEngine.Object.FindObjectOfType(typeof(T)); }

    protected static void Wait(float seconds) { Host.Run(seconds); }

    protected static string Label(string path) { return Find(path).GetComponent<Text>().text; }

    protected static string Str(string id) { return Global.desc.getStrings(id).text; }

    /// <summary>A fast login brings the gateway account's changes to the client.</summary>
    protected static void Sync()
    {
        T1NetworkManager.instance.LoginFast();
        Wait(1);
    }

    /// <summary>Closes the ranking popup of the launch login and plays solo; returns the player's tank.</summary>
    protected static GameObject StartSolo()
    {
        Wait(3);
        Click("UI/PopupRanking/Close");
        Wait(1);
        Click("UI/MenuPanel/Solo");
        Wait(3);
        var me = GameManager.GetMyObject();
        Assert.NotNull(me);
        return me;
    }

    protected static void NoErrors() { Assert.Empty(Host.Errors.Select(e => e.ToString())); }
}
