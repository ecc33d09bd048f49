// The start: the host's part of a Unity player, which is not here. It builds the launcher canvas
// the scene would hold, adds the launcher (or, with --embedded, plays the native client that
// embeds the game), drives frames until the launcher is done, and prints what happened.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Static helpers for the console run: they build the UI tree that PanelText and Main read back by
/// path, read panel text from it, and pump frames until a condition holds.
/// </summary>
public static class Host
{
    /// <summary>
    /// Under mUIWindowRoot it builds three panels: LoadingPanel with one Text, HotUpdatePanel with
    /// message text and Confirm and Cancel buttons, and ForceUpdatePanel with scrollable text and
    /// Quit and Update buttons.
    /// </summary>
    public static GameObject BuildLancherCanvas()
    {
        GameObject canvas = new GameObject("LancherCanvas", typeof(RectTransform));
        Transform root = Node(canvas.transform, "mUIWindowRoot");
        Node(Node(Node(root, "LoadingPanel"), "background"), "Text", typeof(Text));
        // The retry panel's bg node is the parent of its message and of both of its buttons.
        Transform retry = Node(Node(root, "HotUpdatePanel"), "bg");
        Node(retry, "Text", typeof(Text));
        Node(Node(retry, "Confirm", typeof(UIButtonExtension)), "Text", typeof(Text));
        Node(retry, "Cancel", typeof(UIButtonExtension));
        Transform force = Node(Node(root, "ForceUpdatePanel"), "bg");
        Node(Node(Node(force, "Scroll View"), "Viewport"), "Content", typeof(Text));
        Node(force, "Quit", typeof(UIButtonExtension));
        Node(force, "Update", typeof(UIButtonExtension));
        return canvas;
    }

    /// <summary>
    /// Creates a child named name with the given components plus a RectTransform, so every node is
    /// a UI element. With no components the node holds only the RectTransform.
    /// </summary>
    private static Transform Node(Transform parent, string name, params Type[] components)
    {
        Transform node = new GameObject(name, components.Concat(new[] { typeof(RectTransform) }).ToArray()).transform;
        node.SetParent(parent);
        return node;
    }

    // The text of a panel under the canvas, or null while the panel is hidden.
    public static string PanelText(GameObject canvas, string panel, string text)
    {
        // The panel must name a child of mUIWindowRoot, and text must be a path below it that ends
        // at a Text. activeSelf reads only the panel's own flag, not its parents'.
        Transform t = canvas.transform.Find("mUIWindowRoot/" + panel);
        return t.gameObject.activeSelf ? t.Find(text).GetComponent<Text>().text : null;
    }

    /// <summary>
    /// Calls EngineHost.Frame with a fixed deltaTime until done is true or the wall-clock limit
    /// passes, so each frame advances the same time however long it really took. With the defaults,
    /// 60 frames advance one second. done is checked once more at the end, so a condition met by
    /// the last frame still counts as success.
    /// </summary>
    public static bool RunFrames(Func<bool> done, double seconds, float deltaTime = 1f / 60f)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!done() && clock.Elapsed.TotalSeconds < seconds)
        {
            EngineHost.Frame(deltaTime);
            Thread.Sleep(2);
        }
        return done();
    }
}

// Plays the native client that embeds the game: it answers GetResourceUrl with the CDN address of
// the shipped settings and records every other call.
public class EmbeddingClient : INative
{
    /// <summary>
    /// Holds the recorded calls in the order they arrived.
    /// </summary>
    public readonly List<string> Calls = new List<string>();

    public string CallClientFunc(string funName, string methodName, params object[] args)
    {
        if (funName == "GetResourceUrl")
        {
            // The address comes from GameConfig, so it stays empty until GameConfig.Init has read
            // a matching method.
            return GameConfig.Singleton.DownLoadCDNURL;
        }
        // Main looks for an entry that starts with OnUnityInitFailed, so funName must lead each
        // entry. For example, ("Log", "AIStudent", 1, 2) is recorded as "Log AIStudent 1 2".
        Calls.Add(StringUtils.LinkText(funName, " ", methodName, " ", string.Join(" ", args)));
        return string.Empty;
    }
}

public static class Program
{
    public static int Main(string[] args)
    {
        // This is set before any component is added, so code that reads persistentDataPath finds
        // the folder beside the executable.
        Application.persistentDataPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PersistentData");
        var errors = new List<string>();
        // The handler is attached before anything starts, so early failures are captured. Only
        // Error and Exception entries are kept.
        Application.logMessageReceived += (condition, stackTrace, type) =>
        {
            if (type == LogType.Error || type == LogType.Exception)
            {
                errors.Add(condition);
            }
        };

        if (args.Contains("--embedded"))
        {
            var client = new EmbeddingClient();
            // The adapter is set before GamePrepare is created, so any native call it makes
            // reaches the client.
            NativeInterface.SetAdapter(client);
            new GameObject("GamePrepare").AddComponent<GamePrepare>();
            // This is the ForceInit message as the native side would send it. It reaches only the
            // ClientCallBackAction listeners, so it is sent after GamePrepare has been added.
            ClientMessageDisPatcher.Singleton.ClientCallBack("{\"funName\":\"ForceInit\",\"methodName\":\"AIStudent\"}");
            // Stops when the Start scene is active, when the client has been told that init
            // failed, or after 120 seconds.
            Host.RunFrames(() => SceneManager.GetActiveScene().name == "Start" || client.Calls.Any(c => c.StartsWith("OnUnityInitFailed")), 120);
            client.Calls.ForEach(c => Console.WriteLine("client call: " + c));
        }
        else
        {
            GameObject canvas = Host.BuildLancherCanvas();
            new GameObject("Lancher").AddComponent<Lancher>();
            // Stops on the Start scene, on a quit request, or as soon as either failure panel is
            // visible, which means PanelText no longer returns null.
            Host.RunFrames(() => SceneManager.GetActiveScene().name == "Start" || EngineHost.QuitRequested
                || Host.PanelText(canvas, "HotUpdatePanel", "bg/Text") != null || Host.PanelText(canvas, "ForceUpdatePanel", "bg/Scroll View/Viewport/Content") != null, 120);
            // A hidden panel prints nothing after the colon, because a null string concatenates as
            // empty.
            Console.WriteLine("loading panel: " + Host.PanelText(canvas, "LoadingPanel", "background/Text"));
            Console.WriteLine("retry panel: " + Host.PanelText(canvas, "HotUpdatePanel", "bg/Text"));
            Console.WriteLine("force-update panel: " + Host.PanelText(canvas, "ForceUpdatePanel", "bg/Scroll View/Viewport/Content"));
        }
        Console.WriteLine("scene: " + SceneManager.GetActiveScene().name);
        Console.WriteLine("hot-fix domain loaded: " + (MethodManager.Singleton != null && MethodManager.Singleton.AppDomain != null));
        errors.ForEach(e => Console.WriteLine("error logged: " + e));
        // The exit code is 0 only when the Start scene is active. A timeout, a failure panel or a
        // quit returns 1.
        return SceneManager.GetActiveScene().name == "Start" ? 0 : 1;
    }
}
