// Plain stand-in for the Bugly crash-report agent: once its exception handler is enabled, it
// hands the engine's log messages to the registered callbacks. Nothing is reported anywhere.
using UnityEngine;

public static class BuglyAgent
{
    public delegate void LogCallbackDelegate(string condition, string stackTrace, LogType type);

    private static LogCallbackDelegate s_LogCallbacks;
    private static bool s_HandlerEnabled;

    public static bool DebugMode { get; private set; }

    public static void ConfigDebugMode(bool enable)
    {
        DebugMode = enable;
    }

    public static void RegisterLogCallback(LogCallbackDelegate handler)
    {
        s_LogCallbacks += handler;
    }

    public static void UnregisterLogCallback(LogCallbackDelegate handler)
    {
        s_LogCallbacks -= handler;
    }

    public static void EnableExceptionHandler()
    {
        if (!s_HandlerEnabled)
        {
            s_HandlerEnabled = true;
            Application.logMessageReceived += (condition, stackTrace, type) => s_LogCallbacks?.Invoke(condition, stackTrace, type);
        }
    }
}
