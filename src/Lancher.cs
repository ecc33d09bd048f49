/*
 * Runs the launcher's startup update check for the "AIStudent" method data and then loads the
 * Start scene. Awake sets up services and singletons and prepares the launcher panels. Update then
 * starts the UpdateMethod coroutine whenever mUpdateStatus is Notyet. UpdateMethod fetches the
 * remote methodversion.xml and, depending on its contents, opens the force-update panel, keeps the
 * local copy, or downloads the versioned .bytes file and stores both files under the archive path.
 * Failures go through OnUpdateFailed, which quietly re-arms Update until the retry limit and then
 * shows a retry panel whose Confirm button calls ReTry.
 */
using System;
using System.IO;
using System.Collections;
using System.Security;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public class Lancher : MonoBehaviour
{
    /// <summary>
    /// Only Notyet lets Update start an attempt; the other three values keep it idle. The field's
    /// default is Notyet, so the first frame after Awake starts an attempt.
    /// </summary>
    private enum UpdateStatus
    {
        Notyet,
        Updating,
        Updated,
        UpdateFailed
    }

    private enum UpdateFaildType
    {
        url_error,
        versionfile_error,
        methodfile_error,
        exception_error,
        retry_error,
    }

    /// <summary>
    /// Used as the remote and local folder name, as the data file's base name, and as the key
    /// passed to the singletons' Init calls.
    /// </summary>
    static string mMethodName = "AIStudent";

    const int mMaxRetryCount = 5;           //设置最大失败重试次数
    /// <summary>
    /// Counts consecutive failed attempts since Awake or the last ReTry.
    /// </summary>
    private int mReryCount;                 //失败重试计数
    private UpdateStatus mUpdateStatus;

    private void Awake()
    {
        LeanTween.init(256);
        SingleManager.Singleton.Init(mMethodName);
        ClientMessageDisPatcher.Singleton.ClientCallBackAction.Clear();

        if (Debug.isDebugBuild)
        {
            ClientMessageDisPatcher.Singleton.gameObject.AddComponent<ShowLog>();
        }

        //unity 封装的 native 工具
        NativeInterface.SetAdapter(new AIStudentNativeAdapter());
        LogUtils.Init(new AIStudentLogAdapter());
        SingleManager.Singleton.GetNativeWebView().SetAdapter(new StandaloneWebViewAdapter());

        // Runs on every launch.
        PathUtils.DirectoryCreate(PathUtils.TempPath, true);
        PathUtils.DirectoryDelete(PathUtils.CombinePath(PathUtils.PersistentDataPath, "HTTPCache"), true);

        GameConfig.Singleton.Init(mMethodName);

        GameObject canvas = GameObject.Find("LancherCanvas");
        if (canvas == null)
        {
            LogUtils.LogError("find canvas root error!");
        }
        else
        {
            // The loading panel shows the "checking for updates" text, while the force-update and
            // retry panels stay hidden until a result needs them.
            GameObject goLoadingPanel = GameObject.Find("LancherCanvas/mUIWindowRoot/LoadingPanel");
            if (goLoadingPanel != null)
            {
                goLoadingPanel.SetActive(true);
                goLoadingPanel.transform.Find("background/Text").GetComponent<Text>().text = "正在检查更新...";
            }

            UnityEngine.GameObject goForceUpdatePanel = GameObject.Find("LancherCanvas/mUIWindowRoot/ForceUpdatePanel");
            if (goForceUpdatePanel != null)
            {
                goForceUpdatePanel.SetActive(false);
            }

            UnityEngine.GameObject goReTryPanel = GameObject.Find("LancherCanvas/mUIWindowRoot/HotUpdatePanel");
            if (goReTryPanel != null)
            {
                goReTryPanel.SetActive(false);
            }
            // Keeps the canvas alive across the load of the Start scene.
            DontDestroyOnLoad(canvas);
        }

        mReryCount = 0;
    }

    static void OpenSystemSetting()
    {
        Client.NativePlugins.device.OpenSystemSetting();
    }

    private void Update()
    {
        if (mUpdateStatus != UpdateStatus.Notyet) return;
        if (mReryCount >= mMaxRetryCount) return;
        // StartCoroutine runs UpdateMethod synchronously up to its first yield, and the
        // coroutine's first statement sets Updating. Because of that, only one attempt starts per
        // Notyet state even though Update runs every frame.
        StartCoroutine(UpdateMethod());
    }

    /// <summary>
    /// Bound to the retry panel's Confirm button. It hides the panel and grants a fresh budget of
    /// mMaxRetryCount attempts, and Update starts the first one on the next frame.
    /// </summary>
    private void ReTry()
    {
        GameObject goReTryPanel = GameObject.Find("LancherCanvas/mUIWindowRoot/HotUpdatePanel");
        if (goReTryPanel != null)
        {
            goReTryPanel.SetActive(false);
        }
        mReryCount = 0;
        mUpdateStatus = UpdateStatus.Notyet;
    }

    private IEnumerator UpdateMethod()
    {
        mUpdateStatus = UpdateStatus.Updating;

        DownLoadManager manager = DownLoadManager.Singleton;

        //下载版本文件
        string strBaseUrl = GameConfig.Singleton.DownLoadCDNURL;

        if (string.IsNullOrEmpty(strBaseUrl))
        {
            OnUpdateFailed(UpdateFaildType.url_error);
            yield break;
        }

        // The remote layout is base/AIStudent/<client version>/method/<platform
        // defines>/methodversion.xml.
        string url = PathUtils.CombinePath(strBaseUrl, mMethodName, ClientVersion.Singleton.GetClientVersion(), "method", Tools.GetPlatformDefines(), "methodversion.xml");
        UnityWebRequest versionWebRequest = UnityWebRequest.Get(url);
        versionWebRequest.timeout = 30;
        yield return versionWebRequest.SendWebRequest();

        if (versionWebRequest.isNetworkError || versionWebRequest.isHttpError)
        {
            OnUpdateFailed(UpdateFaildType.url_error);
            yield break;
        }
        // A body that does not parse as XML counts as a version file error rather than a URL
        // error.
        SecurityElement xml = FileUtils.ReadXMLFile(versionWebRequest.downloadHandler.data);
        if (xml == null)
        {
            OnUpdateFailed(UpdateFaildType.versionfile_error, url);
            yield break;
        }
        SecurityElement versionSE = xml.SearchForChildByTag("version");

        // A non-empty forceUrl ends the attempt at the force-update panel. The status is left at
        // Updating, so Update never starts another attempt.
        string forceURL = versionSE.Attribute("forceUrl");
        if (!string.IsNullOrEmpty(forceURL))
        {
            var contentSe = xml.SearchForChildByTag("content");
            OnForceUpdate(forceURL, contentSe.Attribute("text"));
            yield break;
        }

        string serverVersion = versionSE.Attribute("methodVersion");

        string methodDir = PathUtils.CombinePath(PathUtils.ArchivePath, ClientVersion.Singleton.GetClientVersion(), mMethodName, "method");
        // The server-supplied version becomes a folder name, so it must resolve to a subfolder
        // strictly inside methodDir. Values such as "../x" or "." fail this check.
        if (!string.IsNullOrEmpty(serverVersion) && !IsInsideFolder(methodDir, PathUtils.CombinePath(methodDir, serverVersion)))
        {
            OnUpdateFailed(UpdateFaildType.versionfile_error, url);
            yield break;
        }

        // An empty methodVersion skips the download and reports success with an empty version. A
        // version equal to the stored one does the same.
        if (!IsNeedUpdate(serverVersion))
        {
            OnUpdateSuccessed(serverVersion);
            yield break;
        }

        // The data file sits one folder deeper, under the server version. For example, version 1.2
        // fetches .../method/<platform>/1.2/AIStudent.bytes.
        string strUrl = PathUtils.CombinePath(strBaseUrl, mMethodName, ClientVersion.Singleton.GetClientVersion(), "method", Tools.GetPlatformDefines(), serverVersion, StringUtils.LinkText(mMethodName, ".bytes"));
        UnityWebRequest webRequest = UnityWebRequest.Get(strUrl);
        webRequest.timeout = 30;
        yield return webRequest.SendWebRequest();

        if (webRequest.isNetworkError || webRequest.isHttpError)
        {
            OnUpdateFailed(UpdateFaildType.methodfile_error, strUrl);
            yield break;
        }

        // The local layout puts the client version before the method name, the reverse of the
        // remote URL. The version file stays one level above the version folders, where
        // IsNeedUpdate reads it.
        string path_bytes = PathUtils.CombinePath(PathUtils.ArchivePath, ClientVersion.Singleton.GetClientVersion(), mMethodName, "method", serverVersion, StringUtils.LinkText(mMethodName, ".bytes"));
        string path_xml = PathUtils.CombinePath(PathUtils.ArchivePath, ClientVersion.Singleton.GetClientVersion(), mMethodName, "method", "methodversion.xml");

        FileUtils.WriteAllBytes(path_bytes, webRequest.downloadHandler.data);
        // Saving the downloaded version file records serverVersion locally, so on the next launch
        // IsNeedUpdate finds a match and skips the download.
        FileUtils.WriteAllBytes(path_xml, versionWebRequest.downloadHandler.data);

        OnUpdateSuccessed(serverVersion);
    }

    private static bool IsInsideFolder(string baseDir, string path)
    {
        // Appending exactly one separator to the trimmed root stops a sibling folder such as
        // "method2" from passing as a prefix match for "method".
        string root = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        string full = Path.GetFullPath(path);
        // The length test rejects baseDir itself. With baseDir /a/method, "/a/method/1.2" passes,
        // while "/a/method/." and "/a/x" fail.
        return full.Length > root.Length && full.StartsWith(root, StringComparison.Ordinal);
    }

    /// <summary>
    /// Compares by exact string equality with the stored methodversion.xml, so any difference,
    /// whether newer or older, triggers a download.
    /// </summary>
    private bool IsNeedUpdate(string strServerVersion)
    {
        if (string.IsNullOrEmpty(strServerVersion)) return false;

        string path = PathUtils.CombinePath(PathUtils.ArchivePath, ClientVersion.Singleton.GetClientVersion(), mMethodName, "method", "methodversion.xml");

        // A missing or unparsable local version file forces a download.
        if (!File.Exists(path))
        {
            return true;
        }

        SecurityElement se = FileUtils.ReadXMLFile(path);
        if (se == null)
        {
            LogUtils.LogError("IsNeedUpdate xml is null");
            return true;
        }
        SecurityElement versionSE = se.SearchForChildByTag("version");
        string methodVersion = versionSE.Attribute("methodVersion");

        return methodVersion != strServerVersion;
    }

    private void OnUpdateSuccessed(string serverVersion)
    {
        // Set before initializing, so if MethodManager.Init or the scene load throws,
        // OnUpdateFailed can reset the status to Notyet and Update repeats the whole attempt.
        mUpdateStatus = UpdateStatus.Updated;
        LogUtils.Log(StringUtils.LinkText("OnUpdateSuccessed", serverVersion));

        try
        {
            MethodManager.Singleton.Init(mMethodName, serverVersion);
            SceneManager.LoadScene("Start");
        }
        catch (Exception)
        {
            OnUpdateFailed(UpdateFaildType.exception_error);
        }
    }

    private void OnUpdateFailed(UpdateFaildType type, string param = "")
    {
        // The first four failures in a row only re-arm Update for another attempt. On the fifth,
        // mReryCount reaches 5, the update is marked failed and the retry panel appears.
        if (++mReryCount < mMaxRetryCount)
        {
            mUpdateStatus = UpdateStatus.Notyet;
            return;
        }

        mUpdateStatus = UpdateStatus.UpdateFailed;
        string strContent = string.Empty;
        switch (type)
        {
            case UpdateFaildType.url_error:
                strContent = "下载文件失败，请点击重试！\r\n\r\n<color=#FD3E58FF><size=22>请检查网络，或是否对应用开启了网络权限</size></color>";
                break;
            case UpdateFaildType.versionfile_error:
                strContent = "下载版本文件失败，请点击重试！\r\n\r\n<color=#FD3E58FF><size=22>请检查网络，或是否对应用开启了网络权限</size></color>";
                LogUtils.LogError(StringUtils.LinkText("OnUnityInitFailed", mMethodName, "reason ", type.ToString(), " ", param));
                break;
            case UpdateFaildType.methodfile_error:
                strContent = "下载数据文件失败，请点击重试！\r\n\r\n<color=#FD3E58FF><size=22>请检查网络，或是否对应用开启了网络权限</size></color>";
                LogUtils.LogError(StringUtils.LinkText("OnUnityInitFailed", mMethodName, "reason ", type.ToString(), " ", param));
                break;
            case UpdateFaildType.exception_error:
                strContent = "下载文件遇到异常，请点击重试！\r\n\r\n<color=#FD3E58FF><size=22>请检查网络，或是否对应用开启了网络权限</size></color>";
                break;
        }

        // Transform.Find is used under the canvas because Awake deactivated this panel, and
        // GameObject.Find does not return inactive objects.
        var goReTryPanel = GameObject.Find("LancherCanvas").transform.Find("mUIWindowRoot/HotUpdatePanel").gameObject;
        var reTryPanel = goReTryPanel.transform;
        reTryPanel.gameObject.SetActive(true);
        reTryPanel.Find("bg/Text").GetComponent<Text>().text = strContent;
        reTryPanel.Find("bg/Confirm/Text").GetComponent<Text>().text = "重试";

        UIButtonExtension bt_Confirm = reTryPanel.Find("bg/Confirm").GetComponent<UIButtonExtension>();
        // Listeners are cleared first because this panel can be shown again after every ReTry
        // cycle.
        bt_Confirm.onClick.RemoveAllListeners();
        bt_Confirm.onClick.AddListener(ReTry);

        UIButtonExtension bt_Cancel = reTryPanel.Find("bg/Cancel").GetComponent<UIButtonExtension>();
        bt_Cancel.onClick.RemoveAllListeners();
        // Cancel quits the application instead of retrying.
        bt_Cancel.onClick.AddListener(() =>
        {
            Application.Quit();
        });

        LogUtils.LogError(StringUtils.LinkText("OnUnityInitFailed", mMethodName, "reason ", type.ToString(), " ", param));
    }

    /// <summary>
    /// Shows the server's content text. Quit closes the app and Update opens forceUrl in the system
    /// handler, while the launcher stays idle at Updating.
    /// </summary>
    private void OnForceUpdate(string url, string text)
    {
        var goForceUpdatePanel = GameObject.Find("LancherCanvas").transform.Find("mUIWindowRoot/ForceUpdatePanel").gameObject;
        var forceUpdatePanel = goForceUpdatePanel.transform;
        forceUpdatePanel.gameObject.SetActive(true);
        forceUpdatePanel.Find("bg/Scroll View/Viewport/Content").GetComponent<Text>().text = text;
        forceUpdatePanel.Find("bg/Quit").GetComponent<UIButtonExtension>().onClick.AddListener(Application.Quit);
        forceUpdatePanel.Find("bg/Update").GetComponent<UIButtonExtension>().onClick.AddListener(() =>
        {
            Application.OpenURL(url);
        });
    }
}
