/*
 * Exercises the platform-specific native plugin services on a headless engine: choosing each
 * service by platform, the file browser, media picking and upload, system dialog callbacks, the
 * speech engine, instant messaging on macOS and 64-bit Windows, and the radar image mesh. Dialogs
 * are answered by Answer, which arms a WinForms timer before each blocking call; the timer fires
 * inside that dialog's own message loop. Asynchronous results are collected in lists and checked
 * after EngineHost.Frame or Frames has advanced the engine. mMainThread, captured when the test
 * object is built, lets callbacks assert that they ran on the thread that pumps frames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Client;
using Client.NativePlugin;
using LitJson;
using SFB;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Application = UnityEngine.Application;

public class NativePluginTests : EngineTest
{
    /// <summary>
    /// Set when xunit constructs the test object, on the thread that later calls EngineHost.Frame,
    /// so callbacks can compare against it.
    /// </summary>
    private readonly int mMainThread = Thread.CurrentThread.ManagedThreadId;

    // Answers the next WinForms dialog from a timer of the dialog's own message loop: picks the
    // path that choose gives, or cancels for null. The folders the dialogs show hold no images,
    // because Mono's file view deadlocks when it closes while making thumbnails.
    private static void Answer(Func<CommonDialog, string> choose)
    {
        // The timer must be started before the blocking dialog call, because the test thread is
        // stuck inside the dialog until a button is clicked.
        var timer = new System.Windows.Forms.Timer { Interval = 50 };
        timer.Tick += (sender, e) =>
        {
            // Ticks that arrive before the dialog is visible return here and let the timer poll
            // again 50 ms later.
            Form form = System.Windows.Forms.Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible);
            if (form == null)
            {
                return;
            }
            // Disposing on the first hit means each Answer handles exactly one dialog, so every
            // dialog call needs its own Answer beforehand.
            timer.Dispose();
            // The visible form is the dialog's window, and its non-public "owner" field holds the
            // CommonDialog that the caller is waiting on.
            var dialog = (CommonDialog)Field(form, "owner");
            string path = choose(dialog);
            // Null picks the cancel button. A file dialog gets the path typed into its name box
            // and then its open/save button, while any other dialog, such as the folder browser,
            // just gets its OK button.
            if (path != null && dialog is FileDialog)
            {
                ((ComboBox)Field(dialog, "fileNameComboBox")).Text = path;
            }
            ((System.Windows.Forms.Button)Field(dialog, path == null ? "cancelButton" : dialog is FileDialog ? "openSaveButton" : "okButton")).PerformClick();
        };
        timer.Start();
    }

    /// <summary>
    /// Walks up from the runtime type because GetField with NonPublic does not return private
    /// fields declared on base classes. It gives null when no type in the chain declares the name.
    /// </summary>
    private static object Field(object target, string name)
    {
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo field = t.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
            if (field != null)
            {
                return field.GetValue(target);
            }
        }
        return null;
    }

    [Fact]
    public void ServicesUseThePlatformVariant_OrTheBaseWhereThereIsNone()
    {
        // Under the default LinuxPlayer platform set by EngineTest, the Windows variants are
        // expected.
        Assert.IsType<DeviceWindows>(NativePlugins.device);
        Assert.Equal("PC", NativePlugins.device.GetChannel());
        Assert.Equal(SystemInfo.deviceName, NativePlugins.device.GetDeviceName());
        Assert.Equal(SystemInfo.deviceUniqueIdentifier, NativePlugins.device.GetIdentifier());
        Assert.Equal(SystemInfo.systemMemorySize + "MB", NativePlugins.device.GetTotalMemory());
        Assert.IsType<MediaLibraryWindows>(NativePlugins.mediaLibrary);
        Assert.IsType<SystemDialogWindows>(NativePlugins.systemDialog);

        // The reset comes before the platform switch so that the next lookups return the macOS
        // set: base Device (channel "Android"), MediaLibraryOSX and the base SystemDialog.
        EngineHost.Reset();
        Application.platform = RuntimePlatform.OSXPlayer;
        Assert.IsType<Device>(NativePlugins.device);
        Assert.Equal("Android", NativePlugins.device.GetChannel());
        Assert.IsType<MediaLibraryOSX>(NativePlugins.mediaLibrary);
        Assert.IsType<SystemDialog>(NativePlugins.systemDialog);
        // The IM service answers on macOS by logging the call name with an SDK version string.
        NativePlugins.imsdk.TIMGetSDKVersion();
        Assert.True(Logged(LogType.Log, "TIMGetSDKVersion imsdk-stand-in-1.0"));
    }

    [Fact]
    public void FileBrowserShowsTheDialogsWithTheFilter_CancelGivesAnEmptyResult()
    {
        string dir = Path.Combine(DataRoot, "pick");
        string file = Path.Combine(dir, "a.raw");
        Directory.CreateDirectory(dir);
        // A .raw file, not an image, keeps the folder free of thumbnails.
        File.WriteAllText(file, "image");
        string filter = null;
        // The callback grabs the Filter the browser built, so that its exact text can be checked
        // after the dialog closes.
        Answer(d => { filter = ((FileDialog)d).Filter; return file; });
        Assert.Equal(new[] { file }, StandaloneFileBrowser.OpenFilePanel("Open", dir, new[] { new ExtensionFilter("Images", "png", "jpg") }, false));
        // The whole filter string is pinned, including the space before the bar and the trailing
        // "; ".
        Assert.Equal("Images(*.png,*.jpg) |*.png; *.jpg; ", filter);
        Answer(d => null);
        Assert.Empty(StandaloneFileBrowser.OpenFilePanel("Open", dir, "png", false));

        // An empty, non-null answer clicks OK on the folder browser without changing its
        // selection. The single path that comes back must exist.
        Answer(d => string.Empty);
        Assert.True(Directory.Exists(Assert.Single(StandaloneFileBrowser.OpenFolderPanel("Folder", dir, false))));
        Answer(d => null);
        Assert.Empty(StandaloneFileBrowser.OpenFolderPanel("Folder", dir, false));

        string defaultExt = null;
        // DefaultExt is captured to show that the first extension of the first filter becomes the
        // save default.
        Answer(d => { defaultExt = ((FileDialog)d).DefaultExt; return Path.Combine(dir, "out.png"); });
        Assert.Equal(Path.Combine(dir, "out.png"), StandaloneFileBrowser.SaveFilePanel("Save", dir, "out", new[] { new ExtensionFilter("Images", "png") }));
        Assert.Equal("png", defaultExt);
        Answer(d => null);
        // A cancelled save yields an empty string rather than an empty array.
        Assert.Equal(string.Empty, StandaloneFileBrowser.SaveFilePanel("Save", dir, "out", "png"));
    }

    [Fact]
    public void MediaLibraryPicksThroughTheDialog_UploadsWithKeyAndToken()
    {
        string file = Path.Combine(DataRoot, "photo.raw");
        Directory.CreateDirectory(DataRoot);
        File.WriteAllText(file, "image");
        var picks = new List<string>();
        MediaLibrary media = NativePlugins.mediaLibrary;
        Answer(d => file);
        // The callback gets the path and a reason. The expected list shows SELECTED with the file
        // for a pick, and FAILED with an empty path for a cancel.
        media.PickImage(eImageSource.ALBUM, 1f, (path, reason) => picks.Add(reason + " " + path));
        Answer(d => null);
        media.PickImage(eImageSource.ALBUM, 1f, (path, reason) => picks.Add(reason + " " + path));
        Assert.Equal(new[] { "SELECTED " + file, "FAILED " }, picks);

        using (var server = new LoopbackHttp())
        {
            string form = null;
            server.Routes["/upload"] = c => form = new StreamReader(c.Request.InputStream).ReadToEnd();
            // The settings must be written before GameConfig.Init("AIStudent") reads them, so that
            // the upload address points at this server's /upload route.
            UseSettings(server.Url, server.Url + "upload");
            SingleManager.Singleton.Init();
            GameConfig.Singleton.Init("AIStudent");
            var outcomes = new List<bool>();
            // The form is captured on the server thread, and Frames pumps until the callback
            // fires, so it is only read after the upload finishes.
            media.UploadImage(new byte[] { 0x4A, 0x50, 0x47 }, "img/1.jpg", "tok", (ok, response) => outcomes.Add(ok));
            Assert.True(Frames(() => outcomes.Count == 1));
            Assert.Contains("name=\"token\"", form);
            Assert.Contains("\r\n\r\ntok\r\n", form);
            // The file part carries the key as its filename, an octet-stream content type and the
            // raw bytes.
            Assert.Contains("name=\"file\"; filename=\"img/1.jpg\"\r\nContent-Type: application/octet-stream\r\n\r\nJPG\r\n", form);
            // Re-routing /upload to a 500 response makes the second upload report false.
            server.Serve("/upload", "no", 500);
            media.UploadImage(new byte[1], "k", "t", (ok, response) => outcomes.Add(ok));
            Assert.True(Frames(() => outcomes.Count == 2));
            Assert.Equal(new[] { true, false }, outcomes);
        }
    }

    [Fact]
    public void BaseDialogsKeepTheirCallbacks_ACallbackCodeCallsTheMatchingOneOnce()
    {
        SystemDialog dialog = new GameObject("dialog").AddComponent<SystemDialog>();
        var calls = new List<string>();
        Action<string> add = calls.Add;
        // The three callbacks are rate, remind and declined, in that order.
        dialog.ShowRateUsPopUP("t", "m", "rate", "remind", "no", new SystemDialog.MessageParams(() => add("rate"), () => add("remind"), () => add("declined")));
        // Code "1" reaches remind. The repeat reaches nothing, since the expected list holds
        // remind only once.
        dialog.OnSystemCallback("1");
        dialog.OnSystemCallback("1");
        dialog.ShowDialog("t", "m", "yes", "no", SystemDialog.MessageParams.Params.AddParam(() => add("yes")).AddParam(() => add("no")));
        // Code "4" reaches the dialog's second callback, "no".
        dialog.OnSystemCallback("4");
        dialog.ShowMessage("t", "m", "ok", new SystemDialog.MessageParams(() => add("ok")));
        // Neither "9" nor "5" calls the message's "ok" callback; only remind and no appear.
        dialog.OnSystemCallback("9");
        dialog.OnSystemCallback("5");
        Assert.Equal(new[] { "remind", "no" }, calls);
    }

    [Fact]
    public void SpeechEngineFeedsTheMicrophoneWhileRecording_TheResultComesOnTheMainThread()
    {
        SingleManager.Singleton.Init();
        ChivoxEngine engine = ChivoxEngine.Singleton;
        // Deleting first guarantees no engine exists, so start, stop and delete each return -1 and
        // log the nil-engine error.
        engine.ChivoxDelete();
        Assert.Equal(-1, engine.ChivoxStart("{}", r => { }));
        Assert.Equal(-1, engine.ChivoxStop());
        Assert.Equal(-1, engine.ChivoxDelete());
        Assert.True(Logged(LogType.Error, "chivox start error! engine is nil!") && Logged(LogType.Error, "chivox stop error! engine is nil!") && Logged(LogType.Error, "chivox delete error! engine is nil!"));

        engine.ChivoxNew("{\"appKey\":\"k\"}");
        string result = null;
        // 32 bytes: no padding follows them in memory, so only their terminating zero ends them.
        Assert.Equal(0, engine.ChivoxStart("{\"request\":{\"refText\":\"hello!\"}}", r =>
        {
            Assert.Equal(mMainThread, Thread.CurrentThread.ManagedThreadId);
            result = r;
        }));
        Assert.True(engine.IsRecording());
        // Two frames of 0.5 s and 0.25 s give 0.75 s of recording, which the result reports as
        // 12000 * 2 audio bytes.
        EngineHost.Frame(0.5f);
        EngineHost.Frame(0.25f);
        Assert.Equal(0, engine.ChivoxStop());
        Assert.False(engine.IsRecording());
        // Stop does not deliver the result itself. It arrives during the next frame, on the main
        // thread.
        Assert.Null(result);
        EngineHost.Frame();
        Assert.EndsWith("}", result);
        JsonData json = JsonMapper.ToObject(result);
        Assert.Equal(12000 * 2, (int)json["audioBytes"]);
        // The result echoes the start parameters, so refText shows that the request JSON was
        // passed through intact.
        Assert.Equal("hello!", (string)json["params"]["request"]["refText"]);
        Assert.Equal(0, engine.ChivoxDelete());
    }

    [Fact]
    public void IMOnMacOSLogsInAndSendsWrapped_TheEchoArrivesUnwrapped_SendingBeforeLoginFails()
    {
        Application.platform = RuntimePlatform.OSXPlayer;
        SingleManager.Singleton.Init();
        IMSDK im = NativePlugins.imsdk;
        var received = new List<string>();
        im.SetMessageCallback(received.Add);
        // Before TimInit the send fails with not-initialized, and after TimInit but before login
        // it fails with not-logged-in.
        im.SendMessage("group1", "{\"text\":\"early\"}");
        Assert.True(Logged(LogType.Error, "SendMessage Failed Code is TIM_ERR_SDK_NOT_INITIALIZED"));
        im.TimInit(1400000000, "{}");
        im.SendMessage("group1", "{\"text\":\"early\"}");
        Assert.True(Logged(LogType.Error, "SendMessage Failed Code is TIM_ERR_NOT_LOGINED"));

        bool loggedIn = false;
        // Login completion is deferred to the next frame and must run on the main thread, so
        // loggedIn stays false until EngineHost.Frame.
        im.TimLogin("user1", "sig", () => loggedIn = Thread.CurrentThread.ManagedThreadId == mMainThread);
        Assert.False(loggedIn);
        EngineHost.Frame();
        Assert.True(loggedIn);
        im.SendMessage("group1", "{\"text\":\"hi\"}");
        // The echo comes back on the following frame with only the original text, while the log
        // shows that the sent message embedded it as escaped custom_elem_data.
        EngineHost.Frame();
        Assert.Equal(new[] { "{\"text\":\"hi\"}" }, received);
        Assert.True(Logged(LogType.Log, "\"message_conv_type\":2,\"message_elem_array\":[{\"elem_type\":3,\"custom_elem_data\":\"{\\\"text\\\":\\\"hi\\\"}\"}]"));
    }

    [Fact]
    public void IMOn64BitWindowsPassesTheHelpersCopyDataOn_OtherMessagesAreNot()
    {
        var received = new List<string>();
        var recv = new IMWin64Recv();
        recv.SetMsgRecvAction(received.Add);
        // Hook is private, so it is called through reflection with the hook arguments (code,
        // wParam, lParam).
        MethodInfo hook = typeof(IMWin64Recv).GetMethod("Hook", BindingFlags.NonPublic | BindingFlags.Instance);
        // The 64-bit CWPSTRUCT (lParam, wParam, message, hwnd) and COPYDATASTRUCT the window hook gets.
        IntPtr text = Marshal.StringToHGlobalAnsi("{\"funName\":\"TIMLogin\"}");
        // 24 bytes cover the 64-bit COPYDATASTRUCT, whose data pointer sits at offset 16.
        IntPtr copyData = Marshal.AllocHGlobal(24);
        Marshal.WriteIntPtr(copyData, 16, text);
        // 32 bytes cover the 64-bit CWPSTRUCT: lParam at 0, wParam at 8, message at 16, hwnd at
        // 24.
        IntPtr message = Marshal.AllocHGlobal(32);
        // Item1 is written as the message and Item2 as the hwnd. The second entry has 74 only in
        // the hwnd slot under message 15, and the assertion shows it is not passed on.
        foreach (var sent in new[] { Tuple.Create(74, 0x10010L), Tuple.Create(15, 74L) })
        {
            Marshal.WriteIntPtr(message, 0, copyData);
            Marshal.WriteInt32(message, 16, sent.Item1);
            Marshal.WriteInt64(message, 24, sent.Item2);
            hook.Invoke(recv, new object[] { 0, new IntPtr(0x20020), message });
        }
        Assert.Equal(new[] { "{\"funName\":\"TIMLogin\"}" }, received);
    }

    /// <summary>
    /// Exposes the protected OnPopulateMesh so that the generated mesh can be inspected.
    /// </summary>
    private class RadarProbe : RadusImage
    {
        public Mesh Populate()
        {
            var vh = new VertexHelper();
            OnPopulateMesh(vh);
            var mesh = new Mesh();
            vh.FillMesh(mesh);
            return mesh;
        }
    }

    [Fact]
    public void RadarImageDrawsOneTriangleScaledByItsPercentages_UvAtTheSpriteCentre()
    {
        var go = new GameObject("radar", typeof(RectTransform));
        ((RectTransform)go.transform).sizeDelta = new Vector2(200, 100);
        RadarProbe image = go.AddComponent<RadarProbe>();
        image.secondePercent = 0.5f;
        image.thirdPercent = 0.25f;
        image.color = new Color(1, 0, 0);

        Mesh mesh = image.Populate();
        Assert.Equal(new[] { 0, 1, 2 }, mesh.triangles);
        // The first vertex has a radius of 100 and points straight up; the others sit at 210 and
        // 330 degrees. For example, the second has 0.5 * 100 = 50, giving 50 * cos 210 = -43.30
        // and 50 * sin 210 = -25.
        float[][] expected = { new[] { 0f, 100f }, new[] { -43.30127f, -25f }, new[] { 21.650635f, -12.5f } };
        for (int i = 0; i < 3; i++)
        {
            Assert.Equal(expected[i][0], mesh.vertices[i].x, 3);
            Assert.Equal(expected[i][1], mesh.vertices[i].y, 3);
            // With no sprite, every vertex gets UV (0,0).
            Assert.Equal(new Vector2(0, 0), mesh.uv[i]);
            Assert.Equal(new Color32(255, 0, 0, 255), mesh.colors32[i]);
        }
        // The sprite rect centre (25, 40) divided by (100, 100) gives UV (0.25, 0.4) on every
        // vertex.
        image.overrideSprite = new Sprite(new UnityEngine.Rect(10, 20, 30, 40), new Vector2(100, 100));
        Assert.All(image.Populate().uv, uv => Assert.Equal(new Vector2(0.25f, 0.4f), uv));
    }
}
