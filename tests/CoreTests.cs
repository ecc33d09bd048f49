using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using LitJson;
using UnityEngine;
using Xunit;

public class CoreTests : EngineTest
{
    [Fact]
    public void ATimelineTicksOncePerFrameCatchingUp_PausesResumesResets_AndEndsOnce()
    {
        SingleManager.Singleton.Init();
        var dates = new List<long>();
        TimeLine line = TimerManager.Register(10, t => dates.Add(t.CurrentDate));
        // The line is 10 seconds long and has CallbackInterval 2. Over frames of 5.5, 0.01 and
        // 0.01 s the callback is expected to see dates 0, 5 and 5, and Countdown and Clockwise to
        // be 5 each at date 5.
        line.CallbackInterval = 2;
        EngineHost.Frame(5.5f);
        EngineHost.Frame(0.01f);
        EngineHost.Frame(0.01f);
        Assert.Equal(new long[] { 0, 5, 5 }, dates);
        Assert.Equal(5, line.Countdown);
        Assert.Equal(5, line.Clockwise);

        // While the line is paused, a 3 s frame leaves the date at 5. After Resume, a 1 s frame
        // moves it only to 6, so paused time is not caught up.
        line.Pause();
        EngineHost.Frame(3f);
        Assert.Equal(5, line.CurrentDate);
        line.Resume();
        EngineHost.Frame(1f);
        Assert.Equal(6, line.CurrentDate);

        // After Reset the line runs past its end. Frames of 11.5 s and 1 s give one callback at
        // date 11, with Countdown 0 and Clockwise 10. So Countdown is what remains, Clockwise is
        // what has passed capped at the length, and the end fires once.
        line.Reset();
        Assert.Equal(0, line.CurrentDate);
        dates.Clear();
        EngineHost.Frame(11.5f);
        EngineHost.Frame(1f);
        Assert.Equal(new long[] { 11 }, dates);
        Assert.Equal(0, line.Countdown);
        Assert.Equal(10, line.Clockwise);

        // Reset after the end starts the clock again, and the end fires again.
        line.Reset();
        TimerManager.Register(line);
        dates.Clear();
        EngineHost.Frame(10.5f);
        Assert.Equal(new long[] { 10 }, dates);
    }

    [Fact]
    public void MillisecondTimelinesEnd_PermanentTimersFireUntilUnregistered_ClearDropsAll()
    {
        SingleManager.Singleton.Init();
        var ended = new List<long>();
        // For a 1500 ms line, nothing fires after 1 s. After another 0.6 s the end fires once,
        // with a date between 1599 and 1601 ms.
        TimerManager.RegisterMsec(1500, t => ended.Add(t.CurrentDate));
        EngineHost.Frame(1f);
        Assert.Empty(ended);
        EngineHost.Frame(0.6f);
        Assert.InRange(Assert.Single(ended), 1599, 1601);

        int beats = 0;
        // A 5 s permanent timer fires once on registration, and frames of 5.5 s and 5 s bring the
        // count to 3. After UnRegister by its id, a 10 s frame adds no beat.
        ulong id = TimerManager.RegisterPermanent(5, () => beats++);
        Assert.Equal(1, beats);
        EngineHost.Frame(5.5f);
        EngineHost.Frame(5f);
        Assert.Equal(3, beats);
        TimerManager.UnRegister(id);
        EngineHost.Frame(10f);
        Assert.Equal(3, beats);

        bool fired = false;
        TimerManager.Register(1, t => fired = true);
        // Clear drops a pending 1 s timer before it can fire.
        TimerManager.Clear();
        EngineHost.Frame(2f);
        Assert.False(fired);
        // A callback may clear every timer while the manager updates them.
        TimerManager.Register(1, t => fired = true);
        TimerManager.Register(1, t => TimerManager.Clear());
        EngineHost.Frame(2f);
        Assert.False(fired);
        Assert.DoesNotContain(Logs, l => l.Key == LogType.Exception);
    }

    [Fact]
    public void RegisteringATimelineIdAgainKeepsOneRunningTimeline_OrANewOneOnceUnregistered()
    {
        SingleManager.Singleton.Init();
        int ticks = 0;
        // Registering id 7 a second time, with its own callback, hands back the line already
        // running. One 5.5 s frame with CallbackInterval 1 then gives 2 ticks.
        TimeLine line = TimerManager.Register(7UL, 0L, 0L, 100L, t => ticks++);
        line.CallbackInterval = 1;
        Assert.Same(line, TimerManager.Register(7UL, 0L, 0L, 100L, t => ticks++));
        EngineHost.Frame(5.5f);
        Assert.Equal(2, ticks);

        // Once id 7 is unregistered, the same id gets a new line, and its length of 1 ends within
        // a 2 s frame.
        TimerManager.UnRegister(7UL);
        bool ended = false;
        TimeLine again = TimerManager.Register(7UL, 0L, 0L, 1L, t => ended = true);
        Assert.NotSame(line, again);
        EngineHost.Frame(2f);
        Assert.True(ended);
    }

    [Fact]
    public void AssetMapKeepsBundlesTypesAndDependencies()
    {
        var map = new RAssetMap();
        map.SetMethodName("AIStudent");
        Func<string, string, BundleType, RAssetMapData.AssetMapEntry> entry = (asset, bundle, type) => new RAssetMapData.AssetMapEntry { assetName = asset, bundleName = bundle, bundelType = type };
        // a.png is added twice. The name lookup gives the later bundle ui2, yet ui2 is expected
        // under Normal and not Scene, so the later entry replaces the bundle but keeps the first
        // type. Bundle lists come in entry order without duplicates: ui2, scene1, ui.
        map.AddAssetEntry(entry("a.png", "ui", BundleType.Normal));
        map.AddAssetEntry(entry("b.prefab", "scene1", BundleType.Scene));
        map.AddAssetEntry(entry("c.png", "ui", BundleType.Normal));
        map.AddAssetEntry(entry("a.png", "ui2", BundleType.Scene));
        Assert.Equal("ui2", map.GetBundelName("a.png"));
        Assert.Equal(string.Empty, map.GetBundelName("none"));
        Assert.Equal(new[] { "ui2", "ui" }, map.GetBundleByType(BundleType.Normal));
        Assert.Equal(new[] { "scene1" }, map.GetBundleByType(BundleType.Scene));
        Assert.Equal(new[] { "ui2", "scene1", "ui" }, map.GetAllBundleName());

        // scene1 needs ui, which needs common, so scene1's dependencies are expected as ui then
        // common. Unknown bundles give null dependencies and an empty build path.
        map.AddManiFestEntry(new AssetBundleManifest(new Dictionary<string, string[]> { { "ui", new[] { "common" } }, { "common", new string[0] }, { "scene1", new[] { "ui" } } }), "/build/a");
        Assert.Equal(new[] { "ui", "common" }, map.GetAllDependencies("scene1"));
        Assert.Equal("/build/a", map.GetBundleBuildPath("ui"));
        Assert.Null(map.GetAllDependencies("none"));
        Assert.Equal(string.Empty, map.GetBundleBuildPath("none"));
        // A second manifest that names ui replaces ui's dependencies and build path rather than
        // adding to them.
        map.AddManiFestEntry(new AssetBundleManifest(new Dictionary<string, string[]> { { "ui", new string[0] } }), "/build/b");
        Assert.Empty(map.GetAllDependencies("ui"));
        Assert.Equal("/build/b", map.GetBundleBuildPath("ui"));

        // The JSON form is expected to hold three manifest entries, one for each of ui, common and
        // scene1.
        JsonData json = JsonMapper.ToObject(map.ToString());
        Assert.Equal("AIStudent", (string)json["methodName"]);
        Assert.Equal("ui2", (string)json["assetEntryList"][0]["bundleName"]);
        Assert.Equal(3, json["maniFestList"].Count);
        map.Clear();
        Assert.Empty(map.GetAllBundleName());
        Assert.Null(map.GetAllDependencies("ui"));
    }

    [Fact]
    public void LogsAreWrittenPerTypeAndRotatedPastOneMiB_ConsoleGetsThem_ClearStopsBoth()
    {
        string dir = Path.Combine(Application.persistentDataPath, "log");
        var console = new List<ConsoleLogData>();
        LogUtils.Init(new DefaultLogAdapter());
        LogUtils.SetAddLogInConsoleDelegate(console.Add);
        // While showLogFlag is false, Log and LogWarning are dropped: no Warning.log is created
        // and the console list gets only the later Log and Error.
        LogUtils.showLogFlag = false;
        LogUtils.Log("dropped");
        LogUtils.LogWarning("dropped");
        LogUtils.showLogFlag = true;
        LogUtils.Log("hello");
        LogUtils.LogError("bad");

        Assert.False(File.Exists(Path.Combine(dir, "Warning.log")));
        // A Log.log entry is expected as a timestamp, [Log], the D/[ClientLog]: tag, another
        // field, the message and a newline, then a stack trace naming this test class.
        Assert.Matches(new Regex("^.+ \\[Log\\] D/\\[ClientLog\\]:.+:hello\n.*CoreTests", RegexOptions.Singleline), File.ReadAllText(Path.Combine(dir, "Log.log")));
        Assert.Contains(":bad\n", File.ReadAllText(Path.Combine(dir, "Error.log")));
        Assert.Equal(new[] { LogType.Log, LogType.Error }, console.Select(c => c.type).ToArray());
        Assert.StartsWith("E/[ClientLog]:", console[1].log);

        // Two 600,000-character errors together pass 1 MiB (1,048,576 bytes). By the time fresh is
        // logged there is exactly one rotated Error_*.log, and Error.log holds fresh but none of
        // the y's.
        LogUtils.LogError(new string('x', 600000));
        LogUtils.LogError(new string('y', 600000));
        LogUtils.LogError("fresh");
        Assert.Single(Directory.GetFiles(dir, "Error_*.log"));
        Assert.DoesNotContain("yyy", File.ReadAllText(Path.Combine(dir, "Error.log")));
        Assert.Contains(":fresh\n", File.ReadAllText(Path.Combine(dir, "Error.log")));

        // After Clear, errors reach neither Error.log nor the console delegate.
        LogUtils.Clear();
        console.Clear();
        LogUtils.LogError("after clear");
        Assert.DoesNotContain("after clear", File.ReadAllText(Path.Combine(dir, "Error.log")));
        Assert.Empty(console);

        // A log folder that cannot be written is reported once.
        Directory.Delete(dir, true);
        // A plain file now sits where the log folder was, so the folder cannot be written and
        // exactly one Exception is expected in the captured logs.
        File.WriteAllText(dir, string.Empty);
        LogUtils.Init(new DefaultLogAdapter());
        LogUtils.LogError("unwritable");
        Assert.Single(Logs, l => l.Key == LogType.Exception);
    }

    [Fact]
    public void BuglyAdapterHandsLogsToTheConsole_ShowLogShowsThemInDebugBuilds()
    {
        var console = new List<ConsoleLogData>();
        LogUtils.Init(new AIStudentLogAdapter());
        LogUtils.SetAddLogInConsoleDelegate(console.Add);
        // AIStudentLogAdapter also forwards errors to the console delegate.
        LogUtils.LogError("through bugly");
        Assert.Contains(console, c => c.type == LogType.Error && c.log.Contains("through bugly"));
        LogUtils.Clear();

        // The same run is checked for a debug and a release build. Empty settings make the
        // launcher report OnUnityInitFailed with reason url_error. ShowLog is attached, and the
        // error line drawn, only in the debug build.
        foreach (bool debugBuild in new[] { true, false })
        {
            EngineHost.Reset();
            Debug.isDebugBuild = debugBuild;
            UseSettings(string.Empty);
            Host.BuildLancherCanvas();
            new GameObject("Lancher").AddComponent<Lancher>();
            Frames(() => EngineHost.DrawnLabels.Exists(l => l.Contains("OnUnityInitFailed")), 3);
            Assert.Equal(debugBuild, ClientMessageDisPatcher.Singleton.GetComponent<ShowLog>() != null);
            Assert.Equal(debugBuild, EngineHost.DrawnLabels.Exists(l => l.StartsWith("[Error] E/[ClientLog]:") && l.Contains("OnUnityInitFailedAIStudentreason url_error")));
        }
    }

    [Fact]
    public void DefaultAdapterLogsTheClientUrl_NativeInterfaceHandsCallsToTheAdapterSet()
    {
        var adapter = new DefaultNativeCallAdapter();
        Assert.Equal(string.Empty, adapter.CallClientFunc("Open", "AIStudent", "a", 1, "b", 2));
        Assert.True(Logged(LogType.Log, "callClientFunc:unity://method/Open?methodName==AIStudent&&a==1&&b==2"));
        // A trailing key with no value adds nothing to the URL.
        adapter.CallClientFunc("Odd", "AIStudent", "a");
        Assert.True(Logs.Exists(l => l.Value.EndsWith("callClientFunc:unity://method/Odd?methodName==AIStudent")));

        // Running NativeInterface's static initializer again puts back the default adapter, which
        // logs the call URL as the next assertion shows.
        typeof(NativeInterface).TypeInitializer.Invoke(null, null);
        NativeInterface.CallClientFunc("Default", "M", "k", "v");
        Assert.True(Logged(LogType.Log, "unity://method/Default?methodName==M&&k==v"));
        var client = new EmbeddingClient();
        NativeInterface.SetAdapter(client);
        // After SetAdapter, calls go to the new adapter instead of being logged.
        NativeInterface.CallClientFunc("Shown", "M", "k", "v");
        Assert.Equal(new[] { "Shown M k v" }, client.Calls);
        NativeInterface.SetAdapter(new AIStudentNativeAdapter());
        Assert.Equal(string.Empty, NativeInterface.CallClientFunc("GetResourceUrl", "AIStudent"));
        Assert.False(Logged(LogType.Log, "Shown"));
    }

    [Fact]
    public void InitCreatesEachManagerOnce_FindsTheMethodAdapterByName_LoomRunsQueuedActionsOnTheMainThread()
    {
        // The adapter class is looked up as the given name plus MethodAdapter. An unknown name
        // logs an error and leaves no MethodManager.
        SingleManager.Singleton.Init("Nope");
        Assert.True(Logged(LogType.Error, "There is no class named NopeMethodAdapter"));
        Assert.Null(SingleManager.Singleton.GetMethodManager());

        SingleManager.Singleton.Init("AIStudent");
        MethodManager methods = SingleManager.Singleton.GetMethodManager();
        // mMethodAdapter is private, so reflection reads which adapter Init chose.
        Assert.IsType<AIStudentMethodAdapter>(typeof(MethodManager).GetField("mMethodAdapter", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(methods));
        object[] managers = { methods, SingleManager.Singleton.GetDownLoadManager(), SingleManager.Singleton.GetGameConfig(), SingleManager.Singleton.GetRAssetMap(),
            SingleManager.Singleton.GetTimeManager(), SingleManager.Singleton.GetSocketClient(), SingleManager.Singleton.GetNativeWebView(), SingleManager.Singleton.GetVersion() };
        Assert.DoesNotContain(null, managers);
        // A second Init must hand back the same eight manager instances rather than new ones.
        SingleManager.Singleton.Init("AIStudent");
        Assert.Equal(managers, new object[] { SingleManager.Singleton.GetMethodManager(), SingleManager.Singleton.GetDownLoadManager(), SingleManager.Singleton.GetGameConfig(), SingleManager.Singleton.GetRAssetMap(),
            SingleManager.Singleton.GetTimeManager(), SingleManager.Singleton.GetSocketClient(), SingleManager.Singleton.GetNativeWebView(), SingleManager.Singleton.GetVersion() });

        int mainThread = Thread.CurrentThread.ManagedThreadId;
        int ranOn = 0;
        // An action queued from a worker thread does not run at once; it runs on the test thread
        // during the next engine frame.
        var worker = new Thread(() => Loom.QueueOnMainThread(() => ranOn = Thread.CurrentThread.ManagedThreadId));
        worker.Start();
        worker.Join();
        Assert.Equal(0, ranOn);
        EngineHost.Frame();
        Assert.Equal(mainThread, ranOn);
    }
}
