/*
 * Startup component that prepares shared services and then, when the native client sends a
 * ForceInit message, fetches and caches the hot-update assembly for a named method module. The
 * update coroutine compares the server's methodversion.xml with the archived copy and downloads
 * the assembly only when the versions differ. It stores both files under the archive path, then
 * hands the version to MethodManager before loading the Start scene. mIsUpdateing blocks a second
 * ForceInit until success or a final failure clears it. A failed download falls back to an
 * archived version when one is usable; otherwise the native client is told that initialization
 * failed.
 */
using LitJson;
using System;
using System.Collections;
using System.Security;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public class GamePrepare : MonoBehaviour
{
    private bool mIsUpdateing = false;
    private string mStrMethodName = string.Empty;

    void Awake()
    {
        // Sets LeanTween's maximum number of simultaneous tweens to 256.
        LeanTween.init(256);

        // Logging is set up first so that the initialization steps after it can log.
        // SingleManager.Init without a name gives MethodManager the default adapter.
        LogUtils.Init(new DefaultLogAdapter());

        SingleManager.Singleton.Init();

        // The callback list is cleared first, so this component's handler is the only one
        // registered.
        ClientMessageDisPatcher.Singleton.ClientCallBackAction.Clear();
        ClientMessageDisPatcher.Singleton.ClientCallBackAction.Add(ClientCallBack);

        // DownLoadManager writes its partial files into this temp directory.
        PathUtils.DirectoryCreate(PathUtils.TempPath, true);
    }

    private void OnDestroy()
    {
        if (ClientMessageDisPatcher.Singleton != null)
        {
            ClientMessageDisPatcher.Singleton.ClientCallBackAction.Remove(ClientCallBack);
        }
    }

    /// <summary>
    /// Expects a JSON object with "funName"; messages without it are logged and ignored. Only
    /// "ForceInit" is acted on, and that message must also carry "methodName".
    /// </summary>
    public void ClientCallBack(string param)
    {
        JsonData data = JsonMapper.ToObject(param);
        if (!data.Keys.Contains("funName"))
        {
            LogUtils.Log("ClientCallBack Failed:" + param);
            return;
        }
        switch (data["funName"].ToString())
        {
            case "ForceInit":
                if (!mIsUpdateing)
                {
                    mIsUpdateing = true;
                    mStrMethodName = data["methodName"].ToString();
                    // The HTTP file cache folder is removed before each update.
                    PathUtils.DirectoryDelete(PathUtils.CombinePath(PathUtils.PersistentDataPath, "HTTPCache"), true); //清Http文件缓存
                    GameConfig.Singleton.Init(mStrMethodName);
                    // Started by name, so the coroutine runs on this component.
                    StartCoroutine("UpdateMethod");
                }
                else
                {
                    LogUtils.LogError("ForceInit Error! Updateing!");
                }
                break;
        }
    }

    private enum UpdateFaildType
    {
        url_error = 0,
        versionfile_error = 1,
        methodfile_error = 2,
        exception_error = 3
    }

    private IEnumerator UpdateMethod()
    {
        DownLoadManager downLoadManager = DownLoadManager.Singleton;
        // The base URL comes from the native client; if it is empty, no update can be attempted.
        string strBaseUrl = NativeInterface.CallClientFunc("GetResourceUrl", mStrMethodName);

        if (string.IsNullOrEmpty(strBaseUrl))
        {
            OnUpdateFailed(UpdateFaildType.url_error);
            yield break;
        }
        else
        {
            // The version file URL is base/method/client
            // version/"method"/platform/methodversion.xml, fetched with a 30 second timeout.
            string versionUrl = PathUtils.CombinePath(strBaseUrl, mStrMethodName, ClientVersion.Singleton.GetClientVersion(), "method", Tools.GetPlatformDefines(), "methodversion.xml");
            UnityWebRequest versionWebRequest = UnityWebRequest.Get(versionUrl);
            versionWebRequest.timeout = 30;
            yield return versionWebRequest.SendWebRequest();
            if (versionWebRequest.isNetworkError || versionWebRequest.isHttpError)
            {
                OnUpdateFailed(UpdateFaildType.versionfile_error, versionUrl);
                yield break;
            }
            else
            {
                byte[] bytes = versionWebRequest.downloadHandler.data;
                SecurityElement securityElement = FileUtils.ReadXMLFile(bytes);
                if (securityElement == null)
                {
                    OnUpdateFailed(UpdateFaildType.versionfile_error, versionUrl);
                    yield break;
                }
                else
                {
                    SecurityElement versionSE = securityElement.SearchForChildByTag("version");
                    string serverVersion = versionSE.Attribute("methodVersion");

                    // If the server version is empty or equals the archived one, the download is
                    // skipped and the module starts with the server's version string.
                    if (NeedUpdate(serverVersion) == false)
                    {
                        OnUpdateSuccessed(serverVersion);
                        yield break;
                    }
                    else
                    {
                        // The assembly sits in a folder named by the server version, as
                        // "<method>.bytes".
                        string strUrl = PathUtils.CombinePath(strBaseUrl, mStrMethodName, ClientVersion.Singleton.GetClientVersion(), "method", Tools.GetPlatformDefines(), serverVersion, StringUtils.LinkText(mStrMethodName, ".bytes"));
                        UnityWebRequest webRequest = UnityWebRequest.Get(strUrl);
                        webRequest.timeout = 30;
                        yield return webRequest.SendWebRequest();
                        if (webRequest.isNetworkError || webRequest.isHttpError)
                        {
                            OnUpdateFailed(UpdateFaildType.methodfile_error, strUrl);
                            yield break;
                        }
                        else
                        {
                            // The archive path puts the client version before the method name,
                            // unlike the URL. The assembly is written before the version file, so
                            // the archived methodversion.xml is replaced only after its matching
                            // assembly has been stored.
                            FileUtils.WriteAllBytes(PathUtils.CombinePath(PathUtils.ArchivePath, ClientVersion.Singleton.GetClientVersion(), mStrMethodName, "method", serverVersion, StringUtils.LinkText(mStrMethodName, ".bytes")), webRequest.downloadHandler.data);
                            FileUtils.WriteAllBytes(PathUtils.CombinePath(PathUtils.ArchivePath, ClientVersion.Singleton.GetClientVersion(), mStrMethodName, "method", "methodversion.xml"), bytes);
                            OnUpdateSuccessed(serverVersion);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns true when the archive has no readable version file or its methodVersion differs. For
    /// example, local "3" against server "4" gives true.
    /// </summary>
    private bool NeedUpdate(string strServerVersion)
    {
        if (string.IsNullOrEmpty(strServerVersion))
        {
            return false;
        }
        string localVersionFile = PathUtils.CombinePath(PathUtils.ArchivePath, ClientVersion.Singleton.GetClientVersion(), mStrMethodName, "method", "methodversion.xml");
        SecurityElement securityElement = FileUtils.ReadXMLFile(localVersionFile);
        if (securityElement == null)
        {
            return true;
        }
        else
        {
            SecurityElement versionSE = securityElement.SearchForChildByTag("version");
            string strLocalVersion = versionSE.Attribute("methodVersion");
            if (strLocalVersion == strServerVersion)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// An exception from loading the assembly or the scene becomes exception_error and is reported
    /// to the native client.
    /// </summary>
    private void OnUpdateSuccessed(string serverVersion)
    {
        try
        {
            mIsUpdateing = false;
            MethodManager.Singleton.Init(mStrMethodName, serverVersion);
            SceneManager.LoadScene("Start");
        }
        catch (Exception)
        {
            OnUpdateFailed(UpdateFaildType.exception_error);
        }
    }

    /// <summary>
    /// url_error and exception_error always end the update and notify the native client, and
    /// exception_error skips the LogError line. The two download errors first try the archived copy
    /// through localHasFile. If it qualifies, they log a warning and continue with the archived
    /// version.
    /// </summary>
    private void OnUpdateFailed(UpdateFaildType type, string param = "")
    {
        switch (type)
        {
            case UpdateFaildType.url_error:
                mIsUpdateing = false;
                NativeInterface.CallClientFunc("OnUnityInitFailed", mStrMethodName, "reason", StringUtils.LinkText(type.ToString(), " ", param));
                LogUtils.LogError(StringUtils.LinkText("OnUnityInitFailed", mStrMethodName, "reason ",StringUtils.LinkText(type.ToString(), " ", param)));
                break;
            case UpdateFaildType.versionfile_error:
                string version;
                if (localHasFile((int)UpdateFaildType.versionfile_error, out version))
                {
                    LogUtils.LogWarning(StringUtils.LinkText(type.ToString(), " ", param));
                    OnUpdateSuccessed(version);
                }
                else
                {
                    mIsUpdateing = false;
                    NativeInterface.CallClientFunc("OnUnityInitFailed", mStrMethodName, "reason", StringUtils.LinkText(type.ToString(), " ", param));
                    LogUtils.LogError(StringUtils.LinkText("OnUnityInitFailed", mStrMethodName, "reason ",StringUtils.LinkText(type.ToString(), " ", param)));
                }
                break;
            case UpdateFaildType.methodfile_error:
                string serverVersion;
                // When the assembly download fails, the archived version is used, not the one the
                // server announced.
                if (localHasFile((int)UpdateFaildType.methodfile_error, out serverVersion))
                {
                    LogUtils.LogWarning(StringUtils.LinkText(type.ToString(), " ", param));
                    OnUpdateSuccessed(serverVersion);
                }
                else
                {
                    mIsUpdateing = false;
                    NativeInterface.CallClientFunc("OnUnityInitFailed", mStrMethodName, "reason", StringUtils.LinkText(type.ToString(), " ", param));
                    LogUtils.LogError(StringUtils.LinkText("OnUnityInitFailed", mStrMethodName, "reason ",StringUtils.LinkText(type.ToString(), " ", param)));
                }
                break;
            case UpdateFaildType.exception_error:
                mIsUpdateing = false;
                NativeInterface.CallClientFunc("OnUnityInitFailed", mStrMethodName, "reason", StringUtils.LinkText(type.ToString(), " ", param));
                break;
        }
    }

    /// <summary>
    /// For versionfile_error, a readable local version file is enough. For methodfile_error, the
    /// assembly file for that version must also read back non-null. version is empty when the
    /// version file is missing.
    /// </summary>
    private bool localHasFile(int type, out string version)
    {
        string versionfile = PathUtils.CombinePath(PathUtils.ArchivePath, ClientVersion.Singleton.GetClientVersion(), mStrMethodName, "method", "methodversion.xml");
        SecurityElement securityElement = FileUtils.ReadXMLFile(versionfile);
        if (securityElement == null)
        {
            version = string.Empty;
            return false;
        }
        SecurityElement versionSE = securityElement.SearchForChildByTag("version");
        version = versionSE.Attribute("methodVersion");

        if (type == (int)UpdateFaildType.versionfile_error)
        {
            return true;
        }

        if (securityElement == null)
        {
            return false;
        }

        string assemblyFile = PathUtils.CombinePath(
           PathUtils.ArchivePath, ClientVersion.Singleton.GetClientVersion(), mStrMethodName, "method", version, StringUtils.LinkText(mStrMethodName, ".bytes"));
        if (FileUtils.ReadFileByBytes(assemblyFile) == null)
        {
            return false;
        }
        return true;
    }
}
