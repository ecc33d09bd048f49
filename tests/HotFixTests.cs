/*
 * Loads this test assembly into the ILRuntime domain through MethodManager and checks what the
 * loaded domain provides. This covers the debugger service, registered adapters, coroutines,
 * HotFixedObject hosting, script comparers and iterators, CLR bindings, script logging and LitJson
 * mapping to script types. LoadScripts initialises SingleManager, archives the assembly under
 * version t and then calls MethodManager.Init. Call wraps a reflected method in CLRMethod, so the
 * domain's Invoke runs it the way interpreted code would.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ILRuntime.CLR.Method;
using ILRuntime.Runtime.Intepreter;
using UnityEngine;
using Xunit;
using AppDomain = ILRuntime.Runtime.Enviorment.AppDomain;

public class HotFixTests : EngineTest
{
    // Archives this test assembly as the hot-fix of version "t" and loads it, as the launcher does.
    private static AppDomain LoadScripts()
    {
        SingleManager.Singleton.Init("AIStudent");
        FileUtils.WriteAllBytes(Path.Combine(LancherTests.ArchivedMethodDir, "t", "AIStudent.bytes"), File.ReadAllBytes(typeof(HotFixTests).Assembly.Location));
        MethodManager.Singleton.Init("AIStudent", "t");
        return MethodManager.Singleton.AppDomain;
    }

    /// <summary>
    /// Wrapping the method in CLRMethod makes Invoke go through the domain's own method handling,
    /// so registered redirections and bindings take part in the call.
    /// </summary>
    private static object Call(AppDomain domain, MethodBase method, object instance, params object[] args)
    {
        return domain.Invoke(new CLRMethod(method), instance, args);
    }

    /// <summary>
    /// Counts exact matches only, so a message with a stack suffix is not counted.
    /// </summary>
    private int Count(string message)
    {
        return Logs.Count(l => l.Value == message);
    }

    [Fact]
    public void InitLoadsAndRegistersOnce_ClearAndExitDropTheDomain()
    {
        AppDomain domain = LoadScripts();
        Assert.True(domain.DebugService.IsStarted);
        Assert.Equal(56000, domain.DebugService.Port);
        // Instantiating a script class that implements IComparer gives the registered adaptor
        // type, which shows the adapter was registered during Init.
        Assert.IsType<IComparerAdapter<ILTypeInstance>.Adaptor>(domain.Instantiate<IComparer<ILTypeInstance>>("Scripts.Descending"));
        Call(domain, typeof(LogUtils).GetMethod("LogError"), null, "registered");
        // LogError output carries the message followed by the separator line.
        Assert.True(Logged(LogType.Error, "registered\n-----"));
        Call(domain, typeof(Debug).GetMethod("LogWarning", new[] { typeof(object) }), null, new object[] { null });
        // A null message still logs, leaving the text after the colon empty.
        Assert.True(Logged(LogType.Warning, ":\n-----"));
        // A second Init with the same name and version keeps the existing domain.
        MethodManager.Singleton.Init("AIStudent", "t");
        Assert.Same(domain, MethodManager.Singleton.AppDomain);

        var steps = new List<int>();
        // An endless iterator that records each step, so it can only end through StopCoroutine.
        IEnumerator<object> Steps() { for (int i = 0; ; i++) { steps.Add(i); yield return null; } }
        IEnumerator<object> routine = Steps();
        MethodManager.Singleton.DoCoroutine(routine);
        Frames(() => steps.Count == 3);
        MethodManager.Singleton.StopCoroutine(routine);
        // One more frame runs after the stop, and steps staying at 0, 1, 2 shows no step ran after
        // StopCoroutine.
        EngineHost.Frame();
        Assert.Equal(new[] { 0, 1, 2 }, steps);

        // These singletons are captured before exit, so the null check after OnExitMethod tests
        // these very instances.
        ClientApp app = ClientApp.Singleton;
        ClientMessageDisPatcher dispatcher = ClientMessageDisPatcher.Singleton;
        MethodManager.Singleton.OnExitMethod();
        EngineHost.Frame();
        Assert.False(domain.DebugService.IsStarted);
        Assert.Null(MethodManager.Singleton.AppDomain);
        Assert.Equal(string.Empty, MethodManager.Singleton.GetMethodName());
        Assert.True(app == null && dispatcher == null);

        // Release builds open no debugger port.
        Debug.isDebugBuild = false;
        Assert.False(LoadScripts().DebugService.IsStarted);
    }

    [Fact]
    public void HostedScriptGetsItsHostAndLifecycle_DefaultsWhereItHasNone()
    {
        LoadScripts();
        GameObject go = new GameObject("host");
        // The object is inactive while its components are added, so both hotFixClassName values
        // are set before Awake runs on activation.
        go.SetActive(false);
        HotFixedObject hosted = go.AddComponent<HotFixedObject>();
        hosted.hotFixClassName = "Scripts.Hosted";
        HotFixedObject bare = go.AddComponent<HotFixedObject>();
        bare.hotFixClassName = "Scripts.Bare";
        go.SetActive(true);
        EngineHost.Frame();
        // Destroy takes effect at the end of the frame, so the next Frame delivers the destroy
        // callback.
        UnityEngine.Object.Destroy(go);
        EngineHost.Frame();

        // Two frames give two FixedUpdate, Update and LateUpdate rounds. The Instantiate and Awake
        // lines name the host object.
        Assert.Equal(new[] { "script Instantiate host", "script Awake host", "script Start", "script FixedUpdate", "script Update", "script LateUpdate",
            "script FixedUpdate", "script Update", "script LateUpdate", "script OnDestory" },
            Logs.Select(l => l.Value).Where(v => v.StartsWith("script")).ToArray());
        Assert.Equal("hosted by host", hosted.HotFix.ToString());
        // A script class without its own text falls back to its class name.
        Assert.Equal("Scripts.Bare", bare.HotFix.ToString());
        Assert.DoesNotContain(Logs, l => l.Key == LogType.Exception || l.Key == LogType.Error);
    }

    [Fact]
    public void ScriptComparersSortAndMatch_ScriptIteratorRunsAsACoroutine()
    {
        AppDomain domain = LoadScripts();
        // Each Item is built with one constructor argument, and i[0] below reads that value back.
        List<ILTypeInstance> items = new[] { 2, 5, 1 }.Select(v => domain.Instantiate<ILTypeInstance>("Scripts.Item", new object[] { v })).ToList();

        items.Sort(domain.Instantiate<IComparer<ILTypeInstance>>("Scripts.Descending"));
        // Descending sorts 2, 5, 1 into 5, 2, 1.
        Assert.Equal(new object[] { 5, 2, 1 }, items.Select(i => i[0]).ToArray());

        IComparable<ILTypeInstance> two = domain.Instantiate<IComparable<ILTypeInstance>>("Scripts.Item", new object[] { 2 });
        // Comparing 2 with 5, 2 and 1 gives signs -1, 0 and 1. CompareTo therefore orders
        // ascending, while Descending reverses it.
        Assert.Equal(new[] { -1, 0, 1 }, items.Select(i => Math.Sign(two.CompareTo(i))).ToArray());

        // Keys go through the script equality comparer, so they group by parity. 5 and 1 are one
        // key and 2 is another, which leaves two entries.
        var byParity = new Dictionary<ILTypeInstance, string>(domain.Instantiate<IEqualityComparer<ILTypeInstance>>("Scripts.SameParity"));
        byParity[items[0]] = "odd";
        byParity[items[1]] = "even";
        Assert.Equal("odd", byParity[items[2]]);
        Assert.Equal(2, byParity.Count);

        // The first step runs at once, logging countdown 3 but not yet countdown 2. Later steps
        // follow frame by frame down to countdown 0, four lines in all.
        MethodManager.Singleton.DoCoroutine(domain.Instantiate<IEnumerator<object>>("Scripts.Countdown"));
        Assert.Equal(1, Count("countdown 3"));
        Assert.Equal(0, Count("countdown 2"));
        Frames(() => Count("countdown 0") == 1, 5);
        Assert.Equal(4, Logs.Count(l => l.Value.StartsWith("countdown")));
    }

    [Fact]
    public void GeneratedBindingsRunOnTheInterpreterStack()
    {
        AppDomain domain = LoadScripts();
        // Picks the Mathf overload that matches the runtime types of args, so int arguments select
        // int overloads: Abs(-4) returns the int 4.
        Func<string, object[], object> mathf = (name, args) => Call(domain, typeof(Mathf).GetMethod(name, args.Select(a => a.GetType()).ToArray()), null, args);
        Assert.Equal(Mathf.Cos(1f), mathf("Cos", new object[] { 1f }));
        Assert.Equal(Mathf.Sin(1f), mathf("Sin", new object[] { 1f }));
        Assert.Equal(3, mathf("RoundToInt", new object[] { 2.6f }));
        Assert.Equal(1f, mathf("Clamp01", new object[] { 1.5f }));
        Assert.Equal(2f, mathf("Floor", new object[] { 2.7f }));
        Assert.Equal(2.5f, mathf("Abs", new object[] { -2.5f }));
        Assert.Equal(4, mathf("Abs", new object[] { -4 }));
        Assert.Equal(7, mathf("Max", new object[] { 3, 7 }));
        Assert.Equal(3, mathf("Min", new object[] { 3, 7 }));
        Assert.Equal(2.5f, mathf("Max", new object[] { 2.5f, 1.5f }));
        Assert.Equal(1.5f, mathf("Min", new object[] { 2.5f, 1.5f }));
        Assert.Equal(2.5f, mathf("Lerp", new object[] { 0f, 10f, 0.25f }));
        Assert.Equal(2f, mathf("Round", new object[] { 2.4f }));
        Assert.Equal(3f, mathf("Clamp", new object[] { 5f, 0f, 3f }));

        var mesh = (Mesh)Call(domain, typeof(Mesh).GetConstructor(Type.EmptyTypes), null);
        // Setters are called by their set_ names. The array is cast to object so it passes as one
        // argument instead of being spread into params.
        Call(domain, typeof(Mesh).GetMethod("set_vertices"), mesh, (object)new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0) });
        Call(domain, typeof(Mesh).GetMethod("set_triangles"), mesh, new[] { 0, 1, 2 });
        Call(domain, typeof(Mesh).GetMethod("set_uv"), mesh, (object)new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1) });
        Call(domain, typeof(Mesh).GetMethod("set_colors32"), mesh, (object)new[] { new Color32(1, 2, 3, 4), new Color32(), new Color32() });
        Call(domain, typeof(Mesh).GetMethod("RecalculateNormals"), mesh);
        Call(domain, typeof(Mesh).GetMethod("RecalculateTangents"), mesh);
        Assert.Equal(3, mesh.triangles.Length);
        Assert.Equal(new Vector2(1, 0), mesh.uv[1]);
        Assert.Equal(3, mesh.colors32[0].b);
        // For this flat triangle in the XY plane, every normal is expected to be (0,0,1) and every
        // tangent (1,0,0,1).
        Assert.All(mesh.normals, n => Assert.Equal(new Vector3(0, 0, 1), n));
        Assert.All(mesh.tangents, t => Assert.Equal(new Vector4(1, 0, 0, 1), t));
        // Index 5 is out of range for three vertices. Unity logs an error and the previous
        // triangles remain.
        Call(domain, typeof(Mesh).GetMethod("set_triangles"), mesh, new[] { 0, 1, 5 });
        Assert.True(Logged(LogType.Error, "Failed setting triangles"));
        Assert.Equal(new[] { 0, 1, 2 }, mesh.triangles);

        string dir = Path.Combine(DataRoot, "made-by-script");
        MethodInfo exists = typeof(Directory).GetMethod("Exists", new[] { typeof(string) });
        // Results come back boxed, so bools are compared as objects.
        Assert.Equal(false, Call(domain, exists, null, dir));
        Assert.IsType<DirectoryInfo>(Call(domain, typeof(Directory).GetMethod("CreateDirectory", new[] { typeof(string) }), null, dir));
        Assert.Equal(true, Call(domain, exists, null, dir));
        Assert.Null(Call(domain, typeof(GC).GetMethod("Collect", Type.EmptyTypes), null));

        ILTypeInstance score = domain.Instantiate<ILTypeInstance>("Scripts.Score");
        // Delegates run through their Invoke binding, with the delegate passed as the instance.
        Assert.Same(score, Call(domain, typeof(Func<ILTypeInstance>).GetMethod("Invoke"), (Func<ILTypeInstance>)(() => score)));
        Func<ILTypeInstance, bool> isScore = i => i == score;
        Assert.Equal(true, Call(domain, typeof(Func<ILTypeInstance, bool>).GetMethod("Invoke"), isScore, score));
        Assert.Equal(false, Call(domain, typeof(Func<ILTypeInstance, bool>).GetMethod("Invoke"), isScore, domain.Instantiate<ILTypeInstance>("Scripts.Score")));
        var stream = new MemoryStream();
        // The interface call dispatches to MemoryStream, which is no longer readable once
        // disposed.
        Call(domain, typeof(IDisposable).GetMethod("Dispose"), stream);
        Assert.False(stream.CanRead);
        Assert.Equal("boom", Call(domain, typeof(Exception).GetMethod("get_Message"), new InvalidOperationException("boom")));
    }

    [Fact]
    public void ScriptLogsCarryTheScriptStack_LogAndWarningAreDroppedOutsideDebugBuilds()
    {
        AppDomain domain = LoadScripts();
        // Each lookup takes the single-argument object overload of the named log method.
        Action<Type, string, string> log = (type, name, text) => Call(domain, type.GetMethod(name, new[] { typeof(object) }), null, text);
        log(typeof(LogUtils), "Log", "a");
        log(typeof(LogUtils), "LogWarning", "b");
        log(typeof(LogUtils), "LogError", "c");
        log(typeof(LogUtils), "LogException", "d");
        log(typeof(Debug), "Log", "e");
        log(typeof(Debug), "LogWarning", "f");
        log(typeof(Debug), "LogError", "g");
        // Each level gets its own prefix before [ClientLog]:, followed by the text, the separator
        // and a stack that names HotFixTests. Debug calls come out in the same form as LogUtils
        // calls.
        foreach (var expected in new[] { Tuple.Create(LogType.Log, "D/", "a"), Tuple.Create(LogType.Warning, "W/", "b"), Tuple.Create(LogType.Error, "E/", "c"),
            Tuple.Create(LogType.Exception, "FAULT/", "d"), Tuple.Create(LogType.Log, "D/", "e"), Tuple.Create(LogType.Warning, "W/", "f"), Tuple.Create(LogType.Error, "E/", "g") })
        {
            Assert.Contains(Logs, l => l.Key == expected.Item1 && l.Value.Contains(expected.Item2 + "[ClientLog]:") && l.Value.Contains(":" + expected.Item3 + "\n-----") && l.Value.Contains("HotFixTests"));
        }

        // Outside debug builds only errors remain: h and i are dropped and j is logged.
        Debug.isDebugBuild = false;
        Logs.Clear();
        log(typeof(LogUtils), "Log", "h");
        log(typeof(Debug), "LogWarning", "i");
        log(typeof(Debug), "LogError", "j");
        Assert.Equal(new[] { LogType.Error }, Logs.Select(l => l.Key).ToArray());
    }

    [Fact]
    public void ScriptJsonToObjectGivesTheScriptType()
    {
        AppDomain domain = LoadScripts();
        Type score = domain.Instantiate<ILTypeInstance>("Scripts.Score").Type.TypeForCLR;
        // Selects the generic ToObject<T>(string) overload from JsonMapper's methods.
        MethodInfo toObject = typeof(LitJson.JsonMapper).GetMethods().First(m => m.Name == "ToObject" && m.IsGenericMethodDefinition && m.GetParameters()[0].ParameterType == typeof(string));

        // Closing ToObject over the script type's TypeForCLR makes the mapper build a script
        // instance, whose fields are then read through that type.
        object result = Call(domain, toObject.MakeGenericMethod(score), null, "{\"name\":\"ann\",\"points\":3}");
        Assert.IsType(score, result);
        Assert.Equal("ann", score.GetField("name").GetValue(result));
        Assert.Equal(3, score.GetField("points").GetValue(result));
    }
}
