using System;
using System.IO;
using System.Linq;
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

    protected GameTest(bool server = false)
    {
        Host.Reset();
        Application.persistentDataPath = dataPath;
        Gateway.Server.Register();
        Example.Scenes.Register(server);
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

    protected static T Live<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType<T>(); }

    protected static void Wait(float seconds) { Host.Run(seconds); }

    /// <summary>Guest login through the login popup, as a user taps it.</summary>
    protected static void LoginAsGuest()
    {
        Live<PopupLogin>().OnGuest();
        Wait(1);
        Assert.False(string.IsNullOrEmpty(Global.userData.token));
    }

    protected static void NoErrors() { Assert.Empty(Host.Errors.Select(e => e.ToString())); }
}
