// Stand-in for the Unity engine: logging, application settings, time and device facts, and the
// player loop. EngineHost is not Unity API: it is the host's part, the call that advances one
// frame, used by the start example and the tests in place of a Unity player.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16
    }

    public static class EngineHost
    {
        private static readonly List<Object> s_PendingDestroy = new List<Object>();

        // The URLs Application.OpenURL was asked to open: the stand-in has no browser.
        public static readonly List<string> OpenedURLs = new List<string>();

        // What GUILayout.Label drew during the last frame.
        public static readonly List<string> DrawnLabels = new List<string>();

        public static bool QuitRequested { get; internal set; }

        // Advances one frame: time, pending Starts, FixedUpdate, Update, coroutines, LateUpdate,
        // OnGUI, then the objects destroyed during the frame.
        public static void Frame(float deltaTime = 1f / 60f)
        {
            Time.Advance(deltaTime);
            DrawnLabels.Clear();
            List<MonoBehaviour> live = LiveBehaviours();
            foreach (MonoBehaviour b in live)
            {
                if (!b.m_Started && IsLive(b))
                {
                    b.m_Started = true;
                    b.SendMessage("Start");
                }
            }
            // FixedUpdate runs exactly once per frame whatever the delta, whereas Unity runs it
            // zero or more times per frame on its fixed timestep.
            Send(live, "FixedUpdate");
            Send(live, "Update");
            foreach (MonoBehaviour b in live)
            {
                foreach (Coroutine c in b.m_Coroutines.ToArray())
                {
                    if (IsLive(b))
                    {
                        b.Step(c);
                    }
                }
            }
            Send(live, "LateUpdate");
            // OnGUI is called once per frame with no GUI events, whereas Unity calls it several
            // times per frame, once for each event such as layout and repaint.
            Send(live, "OnGUI");
            DestroyPending();
        }

        // Destroys every object at once, as a fresh scene would start.
        public static void Reset()
        {
            foreach (GameObject go in GameObject.s_All.ToArray())
            {
                QueueDestroy(go);
            }
            DestroyPending();
            DrawnLabels.Clear();
            OpenedURLs.Clear();
            QuitRequested = false;
        }

        private static bool IsLive(MonoBehaviour b)
        {
            return !b.m_Destroyed && b.m_Awoken && b.enabled && b.gameObject.activeInHierarchy;
        }

        private static List<MonoBehaviour> LiveBehaviours()
        {
            return GameObject.s_All.ToArray().SelectMany(go => go.m_Components.ToArray()).OfType<MonoBehaviour>().Where(IsLive).ToList();
        }

        private static void Send(List<MonoBehaviour> behaviours, string message)
        {
            foreach (MonoBehaviour b in behaviours)
            {
                if (IsLive(b) && b.m_Started)
                {
                    b.SendMessage(message);
                }
            }
        }

        internal static void QueueDestroy(Object obj)
        {
            if (!s_PendingDestroy.Contains(obj))
            {
                s_PendingDestroy.Add(obj);
            }
        }

        private static void DestroyPending()
        {
            while (s_PendingDestroy.Count > 0)
            {
                Object obj = s_PendingDestroy[0];
                s_PendingDestroy.RemoveAt(0);
                if (obj is GameObject go)
                {
                    DestroyObject(go);
                }
                else if (obj is Component c && !c.m_Destroyed)
                {
                    DestroyComponent(c);
                }
                obj.m_Destroyed = true;
            }
        }

        private static void DestroyObject(GameObject go)
        {
            if (go.m_Destroyed)
            {
                return;
            }
            foreach (Transform child in go.transform.m_Children.ToArray())
            {
                DestroyObject(child.gameObject);
            }
            foreach (Component c in go.m_Components.ToArray())
            {
                DestroyComponent(c);
            }
            go.transform.SetParent(null);
            go.m_Destroyed = true;
            GameObject.s_All.Remove(go);
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour b)
            {
                b.m_Coroutines.Clear();
                if (b.m_Awoken)
                {
                    b.SendMessage("OnDestroy");
                }
            }
            c.m_Destroyed = true;
            c.gameObject.m_Components.Remove(c);
        }

        internal static void Quit()
        {
            QuitRequested = true;
            foreach (MonoBehaviour b in LiveBehaviours())
            {
                b.SendMessage("OnApplicationQuit");
            }
        }
    }

    public static class Debug
    {
        // The player's "Development Build" setting; the host may change it.
        public static bool isDebugBuild { get; set; } = true;

        /// <summary>
        /// Only the logMessageReceived subscribers get the message; unlike Unity, nothing is
        /// written to a console or log file.
        /// </summary>
        public static void Log(object message)
        {
            Application.CallLogCallback(message, new StackTrace(1, true).ToString(), LogType.Log);
        }

        public static void LogWarning(object message)
        {
            Application.CallLogCallback(message, new StackTrace(1, true).ToString(), LogType.Warning);
        }

        public static void LogError(object message)
        {
            Application.CallLogCallback(message, new StackTrace(1, true).ToString(), LogType.Error);
        }

        public static void LogException(Exception exception)
        {
            Application.CallLogCallback(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? string.Empty, LogType.Exception);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        // Settings of the stand-in, which the host may change (the player sets them in Unity).
        public static string persistentDataPath { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "unity3d", "AIStudent");

        public static string streamingAssetsPath { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StreamingAssets");

        public static string version { get; set; } = "1.0.0";

        public static RuntimePlatform platform { get; set; } =
            Environment.OSVersion.Platform == PlatformID.Win32NT ? RuntimePlatform.WindowsPlayer : Directory.Exists("/System/Library") ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

        /// <summary>
        /// Unlike a Unity player, which ends, this only sets EngineHost.QuitRequested and sends
        /// OnApplicationQuit at once to the live behaviours, and frames go on as long as the host
        /// keeps calling Frame.
        /// </summary>
        public static void Quit()
        {
            EngineHost.Quit();
        }

        public static void OpenURL(string url)
        {
            EngineHost.OpenedURLs.Add(url);
        }

        internal static void CallLogCallback(object message, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(message == null ? "Null" : message.ToString(), stackTrace, type);
        }
    }

    public static class Time
    {
        private static readonly Stopwatch s_Clock = Stopwatch.StartNew();

        public static float time { get; private set; }

        public static float deltaTime { get; private set; }

        public static float unscaledDeltaTime
        {
            get { return deltaTime; }
        }

        public static int frameCount { get; private set; }

        /// <summary>
        /// Counts from when the Time class is initialized, not from the start of the application as
        /// in Unity.
        /// </summary>
        public static float realtimeSinceStartup
        {
            get { return (float)s_Clock.Elapsed.TotalSeconds; }
        }

        internal static void Advance(float delta)
        {
            deltaTime = delta;
            time += delta;
            frameCount++;
        }
    }

    // Device facts, read from this machine.
    public static class SystemInfo
    {
        public static string operatingSystem
        {
            get { return Environment.OSVersion.ToString(); }
        }

        public static string deviceModel
        {
            get { return ReadFirstLine("/sys/class/dmi/id/product_name") ?? (Environment.Is64BitOperatingSystem ? "x86_64" : "x86"); }
        }

        public static string deviceName
        {
            get { return Environment.MachineName; }
        }

        public static string deviceUniqueIdentifier
        {
            get { return ReadFirstLine("/etc/machine-id") ?? Environment.MachineName; }
        }

        // In megabytes, as Unity reports it.
        public static int systemMemorySize
        {
            // Gives 0 on a machine without /proc/meminfo, whereas Unity reports the installed
            // memory there too.
            get
            {
                string line = File.Exists("/proc/meminfo") ? File.ReadAllLines("/proc/meminfo").FirstOrDefault(l => l.StartsWith("MemTotal:")) : null;
                return line == null ? 0 : (int)(long.Parse(line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1]) / 1024);
            }
        }

        private static string ReadFirstLine(string path)
        {
            return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
        }
    }

    public static class GUILayout
    {
        public static void Label(string text)
        {
            EngineHost.DrawnLabels.Add(text);
        }
    }

    public class PropertyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : PropertyAttribute
    {
        public readonly float min;
        public readonly float max;

        public RangeAttribute(float min, float max)
        {
            this.min = min;
            this.max = max;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName)
        {
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    // Scenes are not written: loading one records its name.
    public static class SceneManager
    {
        private static Scene s_Active = new Scene { name = string.Empty };

        /// <summary>
        /// Unlike Unity, which loads the scene in the next frame and destroys the current scene's
        /// objects, the name changes at once and every object stays.
        /// </summary>
        public static void LoadScene(string sceneName)
        {
            s_Active = new Scene { name = sceneName };
        }

        public static Scene GetActiveScene()
        {
            return s_Active;
        }
    }
}

namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public string url { get; set; }
    }
}

namespace AOT
{
    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type)
        {
        }
    }
}
