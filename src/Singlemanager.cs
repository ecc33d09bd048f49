/*
 * Process-wide holder for the client's shared managers. Singleton is created on first access,
 * under a lock, through the private parameterless constructor found by reflection. Init creates
 * each manager the first time and resets some on later calls. Most Get methods only return what
 * Init stored, so they return null before Init has run.
 */
using System;
using System.Reflection;

public class SingleManager
{
    private static SingleManager s_Instance = null;

    private static readonly object SyncRoot = new Object();
    public static readonly Type[] EmptyTypes = new Type[0];

    private MethodManager mMethodManager;
    private DownLoadManager mDownLoadManager;
    private GameConfig mGameConfig;
    private RAssetMap mRassetMap;
    private TimerManager mTimerManager;
    private SocketClient mSocketClient;
    private NativeWebView mNativeWebView;
    private ClientVersion mClientVersion;

    private SingleManager()
    {
    }

    public static SingleManager Singleton
    {
        get
        {
			// Double-checked: the lock is taken only while the instance is missing, and the second
			// check stops two threads from both creating it.
			if (s_Instance == null)
			{
				lock (SyncRoot)
				{
					if (s_Instance == null)
					{
						var constructor = typeof(SingleManager).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, EmptyTypes, null);
						if (constructor == null)
						{
							throw new InvalidOperationException("class must contain a private constructor");
						}
						s_Instance = (SingleManager)constructor.Invoke(null);
					}
				}
			}

			return s_Instance;
        }
    }
    /// <summary>
    /// The MethodManager is created only once. With no name it gets the default adapter; otherwise
    /// the type "&lt;methodName&gt;MethodAdapter" is looked up by name. If that type is not found,
    /// the method logs and returns at once, skipping the rest of this call's setup.
    /// </summary>
    public void Init(string methodName = "")
    {
        if (mMethodManager == null)
        {
            if (string.IsNullOrEmpty(methodName))
            {
                mMethodManager = new MethodManager(null);
            }
            else
            {
                Type type = Type.GetType(StringUtils.LinkText(methodName, "MethodAdapter"));
                if (type == null)
                {
                    LogUtils.LogError(StringUtils.LinkText("There is no class named ", methodName, "MethodAdapter"));
                    return;
                }
                mMethodManager = new MethodManager(Activator.CreateInstance(type) as IMethodAdapter);
            }
        }
        if (mDownLoadManager == null)
        {
            // The first call shares DownLoadManager's own singleton; later calls only drop its
            // tracked requests.
            mDownLoadManager = DownLoadManager.Singleton;
        }
        else
        {
            mDownLoadManager.Clear();
        }
        if (mGameConfig == null)
        {
            mGameConfig = new GameConfig();
        }
        if (mRassetMap == null)
        {
            mRassetMap = new RAssetMap();
        }
        if (mTimerManager == null)
        {
            mTimerManager = new TimerManager();
        }
        else
        {
            // Repeat calls reset the timers through the static Clear instead of creating a new
            // TimerManager.
            TimerManager.Clear();
        }
        if (mSocketClient == null)
        {
            mSocketClient = new SocketClient();
        }
        if (mNativeWebView == null)
        {
            mNativeWebView = new NativeWebView();
        }
        if (mClientVersion == null)
        {
            mClientVersion = new ClientVersion();
        }
        // Loom.Initialize and the ClientApp enable run on every Init call, not only the first.
        Loom.Initialize();
        ClientApp.Singleton.enabled = true; // drives the timers and the socket every frame
    }

    public NativeWebView GetNativeWebView()
    {
        return mNativeWebView;
    }

    public TimerManager GetTimeManager()
    {
        return mTimerManager;
    }

    //获取热更模块的管理类
    public MethodManager GetMethodManager()
    {
        return mMethodManager;
    }

    public DownLoadManager GetDownLoadManager()
    {
        return mDownLoadManager;
    }

    public SocketClient GetSocketClient()
    {
        return mSocketClient;
    }

    public GameConfig GetGameConfig()
    {
        return mGameConfig;
    }

    /// <summary>
    /// Unlike the other getters, this one creates the map on demand.
    /// </summary>
    public RAssetMap GetRAssetMap()
    {
        if(mRassetMap == null)
        {
            mRassetMap = new RAssetMap();
        }
        return mRassetMap;
    }

    public ClientVersion GetVersion()
    {
        return mClientVersion;
    }
}
