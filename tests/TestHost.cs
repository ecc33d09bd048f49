/*
 * Provides the base class every test derives from. It resets the engine, scene, platform, log
 * flags, persistent folder and SingleManager before each test, records log messages for Logged,
 * and writes the GameConfig settings that UseSettings points at a server. LoopbackHttp is that
 * server: a background thread routes each request by path and records it. Parallel runs are
 * disabled at assembly level because all of this is process-wide static state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Shared by the tests: one persistent-data folder for the run (LogUtils fixes its log folder on
// first use), a fresh scene and fresh managers for each test, and a settings file that points the
// CDN and upload addresses at a loopback server.
public abstract class EngineTest : IDisposable
{
    /// <summary>
    /// The GUID makes the folder unique to this run, and it is shared by every test in it.
    /// </summary>
    public static readonly string DataRoot = Path.Combine(Path.GetTempPath(), "client-tests-" + Guid.NewGuid().ToString("N"));
    protected readonly List<KeyValuePair<LogType, string>> Logs = new List<KeyValuePair<LogType, string>>();

    static EngineTest()
    {
        // Set once in the static constructor, before any test, so the log folder fixed on first
        // use stays the same.
        Application.persistentDataPath = Path.Combine(DataRoot, "persistent");
    }

    protected EngineTest()
    {
        EngineHost.Reset();
        // An empty scene name gives each test a fresh scene.
        UnityEngine.SceneManagement.SceneManager.LoadScene(string.Empty);
        Application.platform = RuntimePlatform.LinuxPlayer;
        Debug.isDebugBuild = true;
        LogUtils.showLogFlag = true;
        // Deletes the persistent data left by the previous test; the folder path itself stays the
        // same.
        PathUtils.DirectoryDelete(Application.persistentDataPath, true);
        // Clearing the private static instance through reflection forces the next
        // SingleManager.Singleton access to create a new one.
        typeof(SingleManager).GetField("s_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        Application.logMessageReceived += Record;
    }

    public virtual void Dispose()
    {
        Application.logMessageReceived -= Record;
        // Each LogUtils.Init adds a file writer and Clear removes one: drop every one left.
        for (int i = 0; i < 8; i++)
        {
            LogUtils.Clear();
        }
        EngineHost.Reset();
    }

    /// <summary>
    /// Log callbacks can come from worker threads, so the list is locked on every add and read.
    /// </summary>
    private void Record(string condition, string stackTrace, LogType type)
    {
        lock (Logs)
        {
            Logs.Add(new KeyValuePair<LogType, string>(type, condition));
        }
    }

    protected bool Logged(LogType type, string part)
    {
        lock (Logs)
        {
            // The match is on type plus substring, so a test can check part of a longer message.
            return Logs.Exists(l => l.Key == type && l.Value.Contains(part));
        }
    }

    protected static void UseSettings(string cdnUrl, string uploadUrl = "")
    {
        string dir = Path.Combine(DataRoot, "streaming");
        Directory.CreateDirectory(dir);
        // Writes a single method entry named AIStudent, which is the name the tests pass to
        // GameConfig and SingleManager Init.
        File.WriteAllText(Path.Combine(dir, "GameConfig.xml"), "<GameConfig><method name=\"AIStudent\" cdnUrl=\"" + cdnUrl + "\" uploadUrl=\"" + uploadUrl + "\"/></GameConfig>");
        Application.streamingAssetsPath = dir;
    }

    protected static bool Frames(Func<bool> done, double seconds = 20, float deltaTime = 1f / 60f)
    {
        // The defaults allow 20 seconds of frames at 1/60 s each, that is 1200 frames, before
        // giving up.
        return Host.RunFrames(done, seconds, deltaTime);
    }
}

// A loopback HTTP server: each path answers with its handler; every request is recorded.
public sealed class LoopbackHttp : IDisposable
{
    private readonly HttpListener mListener = new HttpListener();
    public readonly Dictionary<string, Action<HttpListenerContext>> Routes = new Dictionary<string, Action<HttpListenerContext>>();
    public readonly List<string> Requests = new List<string>();

    public LoopbackHttp()
    {
        // The port is chosen before the prefix is built, because Url includes it.
        Port = FreePort();
        mListener.Prefixes.Add(Url);
        mListener.Start();
        // A background thread keeps the server from holding the process open when a test ends
        // without disposing it.
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public int Port { get; private set; }

    public string Url
    {
        get { return "http://127.0.0.1:" + Port + "/"; }
    }

    public static int FreePort()
    {
        // Binding to port 0 takes a free port from the system; stopping the probe releases it for
        // the caller.
        var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    public void Serve(string path, byte[] body, int status = 200)
    {
        // Assigning through the indexer replaces any earlier handler for the same path, as the
        // upload test does to switch to a 500.
        Routes[path] = c =>
        {
            c.Response.StatusCode = status;
            c.Response.ContentLength64 = body.Length;
            c.Response.OutputStream.Write(body, 0, body.Length);
        };
    }

    public void Serve(string path, string body, int status = 200)
    {
        Serve(path, Encoding.UTF8.GetBytes(body), status);
    }

    public int Count(string path)
    {
        lock (Requests)
        {
            return Requests.FindAll(r => r == path).Count;
        }
    }

    private void Serve()
    {
        while (mListener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                // GetContext throws once Dispose closes the listener, which ends this thread.
                context = mListener.GetContext();
            }
            catch (Exception)
            {
                return;
            }
            string path = context.Request.Url.AbsolutePath;
            // The path is recorded before routing, so Count includes requests whose handler fails
            // or that get a 404.
            lock (Requests)
            {
                Requests.Add(path);
            }
            if (Routes.TryGetValue(path, out Action<HttpListenerContext> route))
            {
                route(context);
            }
            else
            {
                context.Response.StatusCode = 404;
            }
            // The response is closed after every request, whether routed or a 404, and any error
            // from closing is ignored.
            try
            {
                context.Response.Close();
            }
            catch (Exception)
            {
            }
        }
    }

    public void Dispose()
    {
        mListener.Close();
    }
}
