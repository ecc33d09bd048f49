/*
 * Runs the embedded start path and checks its outcomes against a loopback CDN. Each test sets a
 * native adapter, creates a GamePrepare component and sends a ForceInit message through
 * ClientMessageDisPatcher, which starts the hot-fix update. A served version is archived and
 * loaded into the Start scene. Failures reach the client as OnUnityInitFailed calls that carry a
 * reason, and a later ForceInit falls back to the archived copy. A ForceInit sent during an update
 * is refused. mClient records the client calls and mCdn serves files and records requests.
 */
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class GamePrepareTests : EngineTest
{
    /// <summary>
    /// Loopback HTTP server that the settings point at as the CDN. Dispose releases it before the
    /// base teardown.
    /// </summary>
    private readonly LoopbackHttp mCdn = new LoopbackHttp();
    /// <summary>
    /// Records each client call as a string; InitFailed searches these.
    /// </summary>
    private readonly EmbeddingClient mClient = new EmbeddingClient();

    public override void Dispose()
    {
        mCdn.Dispose();
        base.Dispose();
    }

    /// <summary>
    /// The adapter is set first, so calls made while GamePrepare starts go to the given client. The
    /// ForceInit that follows begins the update.
    /// </summary>
    private void StartEmbedded(INative client)
    {
        NativeInterface.SetAdapter(client);
        new GameObject("GamePrepare").AddComponent<GamePrepare>();
        ForceInit();
    }

    private static void ForceInit()
    {
        // funName selects the ForceInit handler and methodName gives the game name that appears in
        // failure reports, as in the AIStudent matched by InitFailed.
        ClientMessageDisPatcher.Singleton.ClientCallBack("{\"funName\":\"ForceInit\",\"methodName\":\"AIStudent\"}");
    }

    private bool InitFailed(string reason)
    {
        // Matches by prefix. For example, reason versionfile_error matches any call beginning with
        // "OnUnityInitFailed AIStudent reason versionfile_error".
        return mClient.Calls.Exists(c => c.StartsWith("OnUnityInitFailed AIStudent reason " + reason));
    }

    [Fact]
    public void ForceInitArchivesAndLoadsTheHotFixThenStarts()
    {
        UseSettings(mCdn.Url);
        mCdn.Serve(LancherTests.MethodDir + "methodversion.xml", "<methodversion><version methodVersion=\"2\"/></methodversion>");
        mCdn.Serve(LancherTests.MethodDir + "2/AIStudent.bytes", LancherTests.HotFixBytes);
        StartEmbedded(mClient);

        Assert.True(Frames(() => SceneManager.GetActiveScene().name == "Start"));
        Assert.True(File.Exists(Path.Combine(LancherTests.ArchivedMethodDir, "2", "AIStudent.bytes")));
        Assert.True(File.Exists(Path.Combine(LancherTests.ArchivedMethodDir, "methodversion.xml")));
        Assert.NotNull(MethodManager.Singleton.AppDomain);
        // A successful start makes no client call, so any failure report breaks this assertion.
        Assert.Empty(mClient.Calls);
    }

    [Fact]
    public void WithoutAResourceUrlTheDefaultAdapterReportsUrlError()
    {
        UseSettings(mCdn.Url);
        StartEmbedded(new DefaultNativeCallAdapter());

        Assert.True(Frames(() => Logged(LogType.Log, "callClientFunc:unity://method/OnUnityInitFailed?methodName==AIStudent&&reason==url_error ")));
        Assert.Empty(mCdn.Requests);
    }

    [Theory]
    [InlineData("unreachable", "versionfile_error")]
    [InlineData("malformed", "versionfile_error")]
    [InlineData("no assembly", "methodfile_error")]
    public void AFailedDownloadFallsBackToTheLocalCopy_WithoutOneTheClientIsTold(string fault, string reason)
    {
        UseSettings(mCdn.Url);
        // unreachable serves nothing. malformed serves truncated XML. no assembly serves version 9
        // with no 9/AIStudent.bytes, which yields methodfile_error.
        if (fault != "unreachable")
        {
            mCdn.Serve(LancherTests.MethodDir + "methodversion.xml", fault == "malformed" ? "<methodversion><version" : "<methodversion><version methodVersion=\"9\"/></methodversion>");
        }
        StartEmbedded(mClient);
        Assert.True(Frames(() => InitFailed(reason)));

        // Archives version 3 with its assembly so the next ForceInit has a local copy.
        // GetCodeVersion then reports 3, and the reason appears as a warning instead.
        FileUtils.WriteAllBytes(Path.Combine(LancherTests.ArchivedMethodDir, "methodversion.xml"), System.Text.Encoding.UTF8.GetBytes("<methodversion><version methodVersion=\"3\"/></methodversion>"));
        FileUtils.WriteAllBytes(Path.Combine(LancherTests.ArchivedMethodDir, "3", "AIStudent.bytes"), LancherTests.HotFixBytes);
        ForceInit();
        Assert.True(Frames(() => SceneManager.GetActiveScene().name == "Start"));
        Assert.Equal("3", MethodManager.Singleton.GetCodeVersion());
        Assert.True(Logged(LogType.Warning, reason));
    }

    [Fact]
    public void ASecondForceInitWhileUpdatingIsRefused_AMessageWithoutFunNameIsIgnored()
    {
        UseSettings(mCdn.Url);
        // The route sleeps for a second, which keeps the first update busy when the second
        // ForceInit arrives.
        mCdn.Routes[LancherTests.MethodDir + "methodversion.xml"] = c => Thread.Sleep(1000);
        StartEmbedded(mClient);
        ForceInit();
        Assert.True(Logged(LogType.Error, "ForceInit Error! Updateing!"));

        ClientMessageDisPatcher.Singleton.ClientCallBack("{\"methodName\":\"AIStudent\"}");
        Assert.True(Logged(LogType.Log, "ClientCallBack Failed:{\"methodName\":\"AIStudent\"}"));
        // Only one refusal is logged, so the message without funName did not run ForceInit again.
        Assert.Single(Logs, l => l.Value.Contains("ForceInit Error"));
    }
}
