/*
 * Runs Lancher on a built canvas against a LoopbackHttp CDN and checks its outcomes. A served
 * method version is archived and loaded into the Start scene, and a forceUrl in the version file
 * opens the force-update panel. Five failed tries show the retry panel, an empty CDN setting fails
 * without a request, and a version pointing outside the method folder is refused. MethodDir,
 * HotFixBytes and ArchivedMethodDir are also used by GamePrepareTests and HotFixTests, which share
 * the same CDN and archive layout.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class LancherTests : EngineTest
{
    /// <summary>
    /// CDN path for the AIStudent method files; version folders and methodversion.xml sit below it.
    /// </summary>
    public const string MethodDir = "/AIStudent/1.0.0/method/Windows/";
    /// <summary>
    /// Read once from the test output folder and served as the assembly for whichever method
    /// version a test uses.
    /// </summary>
    public static readonly byte[] HotFixBytes = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AIStudent.dll"));
    private readonly LoopbackHttp mCdn = new LoopbackHttp();

    public override void Dispose()
    {
        mCdn.Dispose();
        base.Dispose();
    }

    public static string ArchivedMethodDir
    {
        // Archive folder that holds one subfolder per method version, with methodversion.xml
        // beside them.
        get { return Path.Combine(PathUtils.ArchivePath, "1.0.0", "AIStudent", "method"); }
    }

    private static GameObject StartLancher()
    {
        GameObject canvas = Host.BuildLancherCanvas();
        new GameObject("Lancher").AddComponent<Lancher>();
        return canvas;
    }

    private static string RetryText(GameObject canvas)
    {
        return Host.PanelText(canvas, "HotUpdatePanel", "bg/Text");
    }

    private static void Click(GameObject canvas, string button)
    {
        // Invokes onClick directly, with no simulated input.
        canvas.transform.Find("mUIWindowRoot/" + button).GetComponent<UIButtonExtension>().onClick.Invoke();
    }

    [Fact]
    public void NewVersionIsArchivedAndLoaded_ASecondStartDownloadsNoAssembly()
    {
        UseSettings(mCdn.Url);
        mCdn.Serve(MethodDir + "methodversion.xml", "<methodversion><version methodVersion=\"7\"/></methodversion>");
        mCdn.Serve(MethodDir + "7/AIStudent.bytes", HotFixBytes);
        StartLancher();

        Assert.True(Frames(() => SceneManager.GetActiveScene().name == "Start"));
        Assert.Equal(HotFixBytes, File.ReadAllBytes(Path.Combine(ArchivedMethodDir, "7", "AIStudent.bytes")));
        Assert.True(File.Exists(Path.Combine(ArchivedMethodDir, "methodversion.xml")));
        Assert.IsType<HotFixAbsClassAdapter.Adaptor>(MethodManager.Singleton.AppDomain.Instantiate<HotFixAbsClass>("AIStudent.StartScene"));

        // A reset and an empty scene give a fresh start. The counts of 2 and 1 show that the
        // version file is fetched again while the archived version 7 assembly is reused.
        EngineHost.Reset();
        SceneManager.LoadScene(string.Empty);
        StartLancher();
        Assert.True(Frames(() => SceneManager.GetActiveScene().name == "Start"));
        Assert.Equal(2, mCdn.Count(MethodDir + "methodversion.xml"));
        Assert.Equal(1, mCdn.Count(MethodDir + "7/AIStudent.bytes"));
    }

    [Fact]
    public void ForceUrlShowsTheForceUpdatePanel_UpdateOpensTheUrl_QuitQuits()
    {
        UseSettings(mCdn.Url);
        // forceUrl takes the place of methodVersion, and the content text fills the panel.
        mCdn.Serve(MethodDir + "methodversion.xml", "<methodversion><version forceUrl=\"https://store.example/app\"/><content text=\"Please update\"/></methodversion>");
        GameObject canvas = StartLancher();

        Assert.True(Frames(() => Host.PanelText(canvas, "ForceUpdatePanel", "bg/Scroll View/Viewport/Content") == "Please update"));
        Click(canvas, "ForceUpdatePanel/bg/Update");
        Assert.Equal(new[] { "https://store.example/app" }, EngineHost.OpenedURLs);
        Assert.False(EngineHost.QuitRequested);
        Click(canvas, "ForceUpdatePanel/bg/Quit");
        Assert.True(EngineHost.QuitRequested);
        // No scene was loaded on this path, so the active scene name stays empty.
        Assert.Equal(string.Empty, SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void FailingCdnShowsRetryAfterFiveTries_ConfirmStartsAgain_CancelQuits()
    {
        UseSettings(mCdn.Url);
        GameObject canvas = StartLancher();

        // With nothing served, methodversion.xml is requested five times before the retry panel
        // shows, and the failure is logged as an error.
        Assert.True(Frames(() => RetryText(canvas) != null));
        Assert.StartsWith("下载文件失败", RetryText(canvas));
        Assert.Equal(5, mCdn.Count(MethodDir + "methodversion.xml"));
        Assert.True(Logged(LogType.Error, "OnUnityInitFailedAIStudentreason url_error"));

        // Confirm hides the panel and starts over, and a second round of five tries brings the
        // count to 10.
        Click(canvas, "HotUpdatePanel/bg/Confirm");
        Assert.Null(RetryText(canvas));
        Assert.True(Frames(() => RetryText(canvas) != null));
        Assert.Equal(10, mCdn.Count(MethodDir + "methodversion.xml"));
        Assert.False(EngineHost.QuitRequested);
        Click(canvas, "HotUpdatePanel/bg/Cancel");
        Assert.True(EngineHost.QuitRequested);
    }

    [Fact]
    public void NoCdnUrlFailsWithoutARequest()
    {
        UseSettings(string.Empty);
        GameObject canvas = StartLancher();

        Assert.True(Frames(() => RetryText(canvas) != null));
        Assert.StartsWith("下载文件失败", RetryText(canvas));
        Assert.Empty(mCdn.Requests);
    }

    [Fact]
    public void MethodVersionClimbingOutOfTheMethodFolderIsAVersionFileError()
    {
        UseSettings(mCdn.Url);
        // ../x would place the version outside the method folder. It is refused once the version
        // file is read, so no other path is requested and nothing is archived.
        mCdn.Serve(MethodDir + "methodversion.xml", "<methodversion><version methodVersion=\"../x\"/></methodversion>");
        mCdn.Serve(MethodDir + "../x/AIStudent.bytes", HotFixBytes);
        GameObject canvas = StartLancher();

        Assert.True(Frames(() => RetryText(canvas) != null));
        Assert.StartsWith("下载版本文件失败", RetryText(canvas));
        Assert.All(mCdn.Requests, r => Assert.Equal(MethodDir + "methodversion.xml", r));
        Assert.False(Directory.Exists(Path.Combine(ArchivedMethodDir, "..", "x")));
    }
}
