/*
 * Builds one-line records of download events and posts them to a remote log collector. Device and
 * version details are captured once in the static constructor. Each Log call prepends fixed
 * placeholder identity fields, the level, the type and those details. SendLogToServer then appends
 * the messages and sends the record URL-escaped in the query string of a POST.
 */
using System.Text;
using BestHTTP;
using UnityEngine;

public static class DownloaderManagerLog
{
    private static string msystem;
    private static string mversion;
    private static string mOSVersion;
    private static string manufacturer;
    private static string model;

    public enum LogType
    {
        download = 0,
    }

    public enum LogLevel
    {
        debug = 0,
        info = 1,
        warning = 2,
        error = 3,
    }

    /// <summary>
    /// Runs once before first use, so these values stay fixed for the life of the process.
    /// </summary>
    static DownloaderManagerLog()
    {
        msystem = Tools.GetPlatformDefines();
        mversion = ClientVersion.Singleton.GetViewVersion();
        mOSVersion = SystemInfo.operatingSystem;
        manufacturer = SystemInfo.deviceModel;
        model = SystemInfo.deviceModel;
    }
        
    public static void LogDownloadComplete(string url)
    {
        var sb = new StringBuilder();
        sb.Append("active: downloadComplete");
        sb.Append("|url:" + url);
        LogUtils.Log("LogDownloadComplete: " + url);
        LogInfo(LogType.download, sb.ToString());
    }

    public static void LogDownloadStarted(string url)
    {
        var sb = new StringBuilder();
        sb.Append("active: downloadStarted");
        sb.Append("|url:" + url);
        LogUtils.Log("LogDownloadStarted: " + url);
        LogInfo(LogType.download, sb.ToString());
    }

    public static void LogDownloadFail(string url)
    {
        var sb = new StringBuilder();
        sb.Append("active: downloadFail");
        sb.Append("|url:" + url);
        LogUtils.Log("LogDownloadFail: " + url);
        LogInfo(LogType.download, sb.ToString());
    }

    /// <summary>
    /// Shorthand for Log at the info level, which is the level all three download events use.
    /// </summary>
    public static void LogInfo(LogType type, params string[] log)
    {
        Log(type, LogLevel.info, log);
    }

    /// <summary>
    /// The record ends with "message: " and each message is appended after ", ". For example,
    /// LogDownloadStarted("u") yields a record ending in "message: , active:
    /// downloadStarted|url:u".
    /// </summary>
    public static void Log(LogType type, LogLevel level, params string[] log)
    {
        StringBuilder sb = new StringBuilder()
            .Append("role: student")
            .Append(", userId: 0")
            .Append(", mobile: 0")
            .Append(", classId: 0")
            .Append(", level: " + level.ToString())
            .Append(", type: " + type.ToString())
            .Append(", system: " + msystem)
            .Append(", version: " + mversion)
            .Append(", platform: " + msystem)
            .Append(", OSVersion: " + mOSVersion)
            .Append(", manufacturer: " + manufacturer)
            .Append(", model: " + model)
            .Append(", message: ");

        SendLogToServer(sb, log);
    }

    // 上报Log
    private static void SendLogToServer(StringBuilder log, params string[] logs)
    {
        if (logs != null)
        {
            for (var i = 0; i < logs.Length; i++)
            {
                log.Append(", ").Append(logs[i]);
            }
        }

        string webSite;
        string cdnUrl = GameConfig.Singleton.DownLoadCDNURL;
        // The collector host depends on whether the CDN URL configured in GameConfig contains
        // "_online"; any other value selects the second host.
        if (cdnUrl.Contains("_online"))
        {
            webSite = "https://logs.example/";
        }
        else
        {
            webSite = "https://qa-logs.example/";
        }

        // The server's reply is only written to the local log.
        System.Action<string> action = (string result)=>
        {
            LogUtils.Log(result);
            return;
        };

        HTTPRequest req = NetWorkManager.CreateMessage(BestHTTP.HTTPMethods.Post, webSite + "logger-api/collect/fe?message=" + System.Uri.EscapeDataString(log.ToString()), action, null);
        req.Send();
    }
}
