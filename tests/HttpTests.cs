/*
 * Tests NetWorkManager and DownLoadManager against a LoopbackHttp server on localhost. This covers
 * form and multipart posts, status handling, abort, proxy settings, streamed downloads with
 * progress, resumed downloads under PathUtils.TempPath and download event reports. The constructor
 * points the settings at the server and initialises SingleManager and GameConfig before any
 * request. Dispose stops the server and clears mNet, which also drops a proxy set by a test. Waits
 * go frame by frame through Frames until a callback fires.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using BestHTTP;
using UnityEngine;
using Xunit;

public class HttpTests : EngineTest
{
    private readonly LoopbackHttp mServer = new LoopbackHttp();
    private readonly NetWorkManager mNet = new NetWorkManager();

    public HttpTests()
    {
        UseSettings(mServer.Url);
        SingleManager.Singleton.Init();
        GameConfig.Singleton.Init("AIStudent");
        PathUtils.DirectoryCreate(PathUtils.TempPath, true);
    }

    public override void Dispose()
    {
        mServer.Dispose();
        mNet.Clear();
        base.Dispose();
    }

    /// <summary>
    /// The reply is the request's content type and body separated by a newline, so a test sees
    /// exactly what was posted. status lets a route answer with something other than 200.
    /// </summary>
    private void Echo(string path, int status = 200)
    {
        mServer.Routes[path] = c =>
        {
            string body = new StreamReader(c.Request.InputStream, Encoding.UTF8).ReadToEnd();
            byte[] answer = Encoding.UTF8.GetBytes(c.Request.ContentType + "\n" + body);
            c.Response.StatusCode = status;
            c.Response.OutputStream.Write(answer, 0, answer.Length);
        };
    }

    private string Send(string url, Dictionary<string, string> form, Dictionary<string, KeyValuePair<byte[], string>> files = null)
    {
        string result = null;
        // Success stores the body and failure stores "failed", so a non-null result ends the wait
        // either way.
        mNet.SendMessage(HTTPMethods.Post, url, form, files, r => result = r, () => result = "failed");
        Assert.True(Frames(() => result != null));
        return result;
    }

    [Fact]
    public void SendMessagePostsFieldsAndFiles_OnlyA200ReachesTheCallback()
    {
        Echo("/form");
        Echo("/created", 201);
        // Without files the form is url-encoded, and the space in "x y" becomes %20.
        Assert.Equal("application/x-www-form-urlencoded\na=1&b=x%20y", Send(mServer.Url + "form", new Dictionary<string, string> { { "a", "1" }, { "b", "x y" } }));
        string multipart = Send(mServer.Url + "form", new Dictionary<string, string> { { "key", "k1" } },
            new Dictionary<string, KeyValuePair<byte[], string>> { { "file", new KeyValuePair<byte[], string>(Encoding.ASCII.GetBytes("PNGDATA"), "photo.png") } });
        Assert.StartsWith("multipart/form-data; boundary=", multipart);
        Assert.Contains("name=\"key\"", multipart);
        Assert.Contains("name=\"file\"; filename=\"photo.png\"\r\nContent-Type: application/octet-stream\r\n\r\nPNGDATA\r\n", multipart);

        // 201 is an HTTP success status, yet only 200 reaches the success callback. Here the
        // failure callback runs and an error is logged.
        Assert.Equal("failed", Send(mServer.Url + "created", null));
        Assert.True(Logged(LogType.Error, "Req Error, StatusCode : 201 req is " + mServer.Url + "created"), string.Join("\n", Logs.Select(l => l.Value)));
        // A free port with nothing listening on it produces a connection error.
        Assert.Equal("failed", Send("http://127.0.0.1:" + LoopbackHttp.FreePort() + "/x", null));
        Assert.True(Logged(LogType.Error, "Request Finished with Error!"));

        mServer.Routes["/slow"] = c => Thread.Sleep(3000);
        bool failed = false;
        // CreateMessage builds the request without sending it. After Abort the success callback
        // must not run, so it fails the test if it is reached.
        HTTPRequest request = NetWorkManager.CreateMessage(HTTPMethods.Get, mServer.Url + "slow", r => Assert.Fail("aborted"), () => failed = true);
        request.Send();
        request.Abort();
        Assert.True(Frames(() => failed));
        Assert.Equal(HTTPRequestStates.Aborted, request.State);
        Assert.True(Logged(LogType.Warning, "Request Aborted! req is " + mServer.Url + "slow"));
    }

    [Fact]
    public void SetProxySendsLaterRequestsThroughIt_EmptyClearOrTheDeviceAnswerRemoveIt()
    {
        // A raw TCP listener on an ephemeral port acts as the proxy. It reads the first request
        // line and answers with the 7-byte body "proxied".
        var proxy = new TcpListener(IPAddress.Loopback, 0);
        proxy.Start();
        string requestLine = null;
        new Thread(() =>
        {
            using (TcpClient client = proxy.AcceptTcpClient())
            {
                var stream = client.GetStream();
                requestLine = new StreamReader(stream).ReadLine();
                byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 7\r\nConnection: close\r\n\r\nproxied");
                stream.Write(answer, 0, answer.Length);
            }
        }) { IsBackground = true }.Start();

        mNet.SetProxy("http://127.0.0.1:" + ((IPEndPoint)proxy.LocalEndpoint).Port + "/");
        Assert.Equal("proxied", Send("http://service.invalid/ask", null));
        // Through a proxy the request line carries the absolute URL. The .invalid host never
        // resolves, so the answer can only come from the listener.
        Assert.StartsWith("POST http://service.invalid/ask HTTP/1.1", requestLine);
        proxy.Stop();

        HTTPProxy set = HTTPManager.Proxy;
        // An invalid URL throws and leaves the previous proxy in place.
        Assert.Throws<UriFormatException>(() => mNet.SetProxy("not a url"));
        Assert.Same(set, HTTPManager.Proxy);
        // An empty string, Clear and SetSystemProxy each leave HTTPManager.Proxy null in this
        // setup.
        mNet.SetProxy(string.Empty);
        Assert.Null(HTTPManager.Proxy);
        mNet.SetProxy(mServer.Url);
        mNet.Clear();
        Assert.Null(HTTPManager.Proxy);
        mNet.SetProxy(mServer.Url);
        mNet.SetSystemProxy();
        Assert.Null(HTTPManager.Proxy);
    }

    [Fact]
    public void DownloadArrivesWholeFromStreamedFragmentsWithProgress_AFailingStatusCallsOnFiled()
    {
        // 200000 bytes, enough to arrive in several fragments, so progress is reported more than
        // once and ends at the full length.
        byte[] file = Enumerable.Range(0, 200000).Select(i => (byte)(i * 7)).ToArray();
        mServer.Serve("/big.bin", file);
        mServer.Serve("/gone.bin", string.Empty, 500);
        byte[] received = null;
        string failedUrl = null;
        var progress = new List<long>();
        DownLoadManager.Singleton.HttpDownLoad(mServer.Url + "big.bin", (u, b) => received = b, u => failedUrl = u, (d, t) => progress.Add(d), "md5");
        DownLoadManager.Singleton.HttpDownLoad(mServer.Url + "gone.bin", (u, b) => Assert.Fail("gone"), u => failedUrl = u, null, "md5");

        Assert.True(Frames(() => received != null && failedUrl != null));
        Assert.Equal(file, received);
        Assert.True(progress.Count > 1);
        Assert.Equal(file.Length, progress.Last());
        Assert.Equal(mServer.Url + "gone.bin", failedUrl);
        // A finished download leaves no file of its own under TempPath.
        Assert.False(File.Exists(PathUtils.CombinePath(PathUtils.TempPath, "big.bin")));
    }

    [Fact]
    public void ResumeAsksForTheRestWhenTheMd5Matches_ElseStartsOver_ACutConnectionFailsAndResumes_AbortStopsADownload()
    {
        byte[] file = Enumerable.Range(0, 286797).Select(i => (byte)(i * 13)).ToArray();
        int cut = 0;
        var ranges = new List<string>();
        mServer.Routes["/part.bin"] = c =>
        {
            ranges.Add(c.Request.Headers["Range"]);
            // Parses bytes=N- into N. It answers 206 for a range and 200 for the whole file. When
            // cut is set, the body stops at byte cut and the connection is aborted.
            int from = c.Request.Headers["Range"] == null ? 0 : int.Parse(c.Request.Headers["Range"].Substring(6).TrimEnd('-'));
            c.Response.StatusCode = from == 0 ? 200 : 206;
            c.Response.ContentLength64 = file.Length - from;
            c.Response.OutputStream.Write(file, from, (cut > 0 ? cut : file.Length) - from);
            if (cut > 0)
            {
                c.Response.Abort();
            }
        };
        string url = mServer.Url + "part.bin";
        string tmp = PathUtils.CombinePath(PathUtils.TempPath, "part.bin");
        // Each pass seeds a 400-byte partial file along with its DownloadedLen and TottleLen
        // files. ABC matches the stored abc, so the range bytes=400- is requested, while other
        // starts over. Progress is packed as d*1000000+t, so a final value of file.Length*1000001
        // means both d and t equal the full length.
        foreach (string md5 in new[] { "ABC", "other" })
        {
            File.WriteAllBytes(tmp, file.Take(400).ToArray());
            File.WriteAllText(tmp + "DownloadedLen", "400");
            File.WriteAllText(tmp + "TottleLen", "abc\n" + file.Length);
            byte[] received = null;
            var progress = new List<long>();
            DownLoadManager.Singleton.HttpDownLoad(url, (u, b) => received = b, u => Assert.Fail(u), (d, t) => progress.Add(d * 1000000 + t), md5, true);
            Assert.True(Frames(() => received != null));
            Assert.Equal(file, received);
            Assert.Equal(file.Length * 1000001L, progress.Last());
        }
        Assert.Equal(new[] { "bytes=400-", null }, ranges);

        // After the cut, the kept part must be a prefix of the file between 65536 and 150000 bytes
        // long. The next call with the same md5 asks for the rest starting at part.Length.
        cut = 150000;
        string failed = null;
        DownLoadManager.Singleton.HttpDownLoad(url, (u, b) => Assert.Fail(u), u => failed = u, null, "abc", true);
        Assert.True(Frames(() => failed != null));
        byte[] part = File.ReadAllBytes(tmp);
        Assert.InRange(part.Length, 65536, 150000);
        Assert.Equal(file.Take(part.Length), part);
        cut = 0;
        byte[] rest = null;
        DownLoadManager.Singleton.HttpDownLoad(url, (u, b) => rest = b, u => Assert.Fail(u), null, "abc", true);
        Assert.True(Frames(() => rest != null));
        Assert.Equal(file, rest);
        Assert.Equal(new[] { null, "bytes=" + part.Length + "-" }, ranges.Skip(2));

        // A chunked response that never ends, so only AbortDownLoad can stop it.
        mServer.Routes["/endless.bin"] = c =>
        {
            c.Response.SendChunked = true;
            while (true)
            {
                c.Response.OutputStream.Write(file, 0, 16384);
                c.Response.OutputStream.Flush();
                Thread.Sleep(20);
            }
        };
        failed = null;
        DownLoadManager.Singleton.HttpDownLoad(mServer.Url + "endless.bin", (u, b) => Assert.Fail(u), u => failed = u, null, "md5");
        Assert.True(Frames(() => File.Exists(PathUtils.CombinePath(PathUtils.TempPath, "endless.bin"))));
        // Returns true for a running download and false on the second call after the download has
        // ended.
        Assert.True(DownLoadManager.Singleton.AbortDownLoad(mServer.Url + "endless.bin"));
        Assert.True(Frames(() => failed != null));
        Assert.False(DownLoadManager.Singleton.AbortDownLoad(mServer.Url + "endless.bin"));
    }

    [Fact]
    public void DownloadEventsAreReportedToTheQaLogSite_OrTheOnlineSiteForAnOnlineCdn()
    {
        // This failure is reported under the first settings. After switching to an online CDN URL,
        // the completion report goes to the online site instead.
        DownloaderManagerLog.LogDownloadFail("http://cdn/a.bin");
        UseSettings("http://cdn_online.example/");
        GameConfig.Singleton.Init("AIStudent");
        DownloaderManagerLog.LogDownloadComplete("http://cdn/b.bin");

        // Finds a logged request to the site's collect endpoint and unescapes it so report fields
        // match as plain text.
        Func<string, string> sent = site => Logs.Select(l => Uri.UnescapeDataString(l.Value)).FirstOrDefault(v => v.Contains("req is " + site + "logger-api/collect/fe?message="));
        Assert.True(Frames(() => sent("https://qa-logs.example/") != null && sent("https://logs.example/") != null, 60));
        string report = sent("https://qa-logs.example/");
        Assert.Contains("role: student", report);
        Assert.Contains("level: info, type: download, system: Windows, version: 1.0.0, platform: Windows", report);
        Assert.Contains("OSVersion: " + SystemInfo.operatingSystem + ", manufacturer: " + SystemInfo.deviceModel + ", model: " + SystemInfo.deviceModel, report);
        Assert.Contains("active: downloadFail|url:http://cdn/a.bin", report);
        Assert.Contains("active: downloadComplete|url:http://cdn/b.bin", sent("https://logs.example/"));
    }
}
