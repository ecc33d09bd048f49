/*
 * Loads a hot-fix assembly for a method module into an ILRuntime AppDomain and keeps the module's
 * name and version. Init decrypts the archived "<method>.bytes" for the given version and loads
 * it. It then registers CLR redirections, generated bindings, delegates and cross-binding
 * adaptors, and starts NetWorkManager on the new domain. Clear and OnExitMethod tear this down.
 * Coroutine calls are forwarded to ClientApp, the MonoBehaviour that runs them.
 */
using ILRuntime.Runtime.Intepreter;
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using UnityEngine;

public class MethodManager{
    public ILRuntime.Runtime.Enviorment.AppDomain AppDomain { get; private set; }

    private string methodName = string.Empty;
    private string serverVersion = string.Empty;

    private IMethodAdapter mMethodAdapter;
    NetWorkManager mNetWorkManager = new NetWorkManager();

    /// <summary>
    /// A null adapter is replaced by DefaultMethodAdapter, so the registration calls always have an
    /// adapter to call.
    /// </summary>
    public MethodManager(IMethodAdapter adapter)//传入Unity工程具体的项目适配器
    {
        if (adapter == null)
        {
            mMethodAdapter =  new DefaultMethodAdapter();
        }
        else
        {
            mMethodAdapter = adapter;
        }
    }

    public static MethodManager Singleton { get { return SingleManager.Singleton.GetMethodManager(); } }

    /// <summary>
    /// Repeating Init with the same non-empty name and version does nothing; any other call builds
    /// a fresh AppDomain and reloads. Clear resets both names, so Init after Clear always reloads.
    /// </summary>
    public void Init(string methodName, string serverVersion)
    {
        if(!string.IsNullOrEmpty(methodName) && !string.IsNullOrEmpty(serverVersion)
            && this.methodName == methodName && this.serverVersion == serverVersion)
        {
            return;
        }
        this.methodName = methodName;
        this.serverVersion = serverVersion;
        AppDomain = new ILRuntime.Runtime.Enviorment.AppDomain();
        LoadHotFixAssembly();
        mNetWorkManager.Init(AppDomain, methodName);
    }

    /// <summary>
    /// 获取模块名称
    /// </summary>
    /// <returns></returns>
    public string GetMethodName()
    {
        return methodName;
    }

    public string GetCodeVersion()
    {
        return serverVersion;
    }
    
    /// <summary>
    /// Returns null until an AppDomain has been loaded, and again after Clear.
    /// </summary>
    public NetWorkManager GetNetWrokManager()
    {
        if (AppDomain == null)
        {
            return null;
        }
        return mNetWorkManager;
    }

    public Coroutine DoCoroutine(IEnumerator coroutine)
    {
        return ClientApp.Singleton.StartCoroutine(coroutine);
    }


    public Coroutine DoCoroutine(string coroutine)
    {
        return ClientApp.Singleton.StartCoroutine(coroutine);
    }

    public void StopCoroutine(IEnumerator coroutine)
    {
        ClientApp.Singleton.StopCoroutine(coroutine);
    }

    public void StopCoroutine(Coroutine coroutine)
    {
        ClientApp.Singleton.StopCoroutine(coroutine);
    }

    public void StopCoroutine(string coroutine)
    {
        ClientApp.Singleton.StopCoroutine(coroutine);
    }

    /// <summary>
    /// Stops the debug service while the domain is still present, then resets the names and drops
    /// the domain. GC.Collect then asks for the dropped domain's objects to be collected.
    /// </summary>
    public void Clear()
    {
        if (AppDomain != null)
        {
            AppDomain.DebugService.StopDebugService();
        }
        mNetWorkManager.Clear();

        this.methodName = string.Empty;
        this.serverVersion = string.Empty;

        ClearAppDomain();
        System.GC.Collect();
    }

    public void ClearAppDomain()
    {
        AppDomain = null;
    }

    /// <summary>
    /// Besides Clear, cancels all tweens and destroys the dispatcher's and ClientApp's GameObjects.
    /// </summary>
    public void OnExitMethod()
    {
        Clear();
        LeanTween.cancelAll();
        GameObject.Destroy(ClientMessageDisPatcher.Singleton.gameObject);
        GameObject.Destroy(ClientApp.Singleton.gameObject);
    }

    void LoadHotFixAssembly()
    {
        // This is the same path GamePrepare writes to: ArchivePath/client
        // version/method/"method"/version/"<method>.bytes".
        string path = PathUtils.CombinePath(PathUtils.ArchivePath, ClientVersion.Singleton.GetClientVersion(), methodName, "method", serverVersion, StringUtils.LinkText(methodName, ".bytes"));
        MemoryStream fs = ILRuntime.Runtime.Enviorment.AppDomain.AesDecrypt(path, "<AES_KEY_PLACEHOLDER>", "<AES_IV_PLACEHOLDER>");
        AppDomain.LoadAssembly(fs);

        InitializeILRuntime();
        OnHotFixLoaded();
    }

    /// <summary>
    /// Redirections are registered before the generated bindings run. The bindings class is found
    /// by name in this assembly, and its Initialize is called through reflection. The project
    /// adapter's delegates and adaptors are registered after the built-in ones.
    /// </summary>
    void InitializeILRuntime()
    {
        CLRRedirection();

        Type type = Assembly.GetExecutingAssembly().GetType("ILRuntime.Runtime.Generated.CLRBindings");
        object clrBindingsObj = Activator.CreateInstance(type);

        MethodInfo method = type.GetMethod("Initialize");
        method.Invoke(clrBindingsObj, new object[] { AppDomain });

        mMethodAdapter.DelegaterRegister(AppDomain);
        CrossBindingAdaptorRegister();

    }

    void CrossBindingAdaptorRegister()
    {
        AppDomain.RegisterCrossBindingAdaptor(new HotFixAbsClassAdapter());
        AppDomain.RegisterCrossBindingAdaptor(new CoroutineAdapter());
        AppDomain.RegisterCrossBindingAdaptor(new EqualityComparerAdapter<ILTypeInstance>());
        AppDomain.RegisterCrossBindingAdaptor(new IComparerAdapter<ILTypeInstance>());
        AppDomain.RegisterCrossBindingAdaptor(new IComparableAdapter<ILTypeInstance>());

        mMethodAdapter.CrossBindingAdaptorRegister(AppDomain);
    }

    void CLRRedirection()
    {
        LitJson.JsonMapper.RegisterILRuntimeCLRRedirection(AppDomain);
        LogUtils.LogCLRRedirection(AppDomain);
    }

    void OnHotFixLoaded()
    {
        if (Debug.isDebugBuild)
        {
            // In debug builds, ILRuntime's debug service listens on port 56000; Clear stops it.
            AppDomain.DebugService.StartDebugService(56000);
        }
        LogUtils.Log("Appdomain Loaded!");
    }
}
