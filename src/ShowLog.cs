using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows the latest console lines on screen (added in debug builds).
/// </summary>
public class ShowLog : MonoBehaviour
{
    private const int cMaxLines = 50;
    private readonly List<ConsoleLogData> mLogs = new List<ConsoleLogData>();

    // In Start, because the launcher adds this before it sets up LogUtils.
    private void Start()
    {
        LogUtils.SetAddLogInConsoleDelegate(AddLog);
    }

    private void AddLog(ConsoleLogData data)
    {
        lock (mLogs)
        {
            mLogs.Add(data);
            if (mLogs.Count > cMaxLines)
            {
                mLogs.RemoveAt(0);
            }
        }
    }

    private void OnGUI()
    {
        lock (mLogs)
        {
            foreach (ConsoleLogData data in mLogs)
            {
                GUILayout.Label(StringUtils.LinkText("[", data.type.ToString(), "] ", data.log));
            }
        }
    }
}
