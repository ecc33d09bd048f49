/*
 * Forwards Unity's log messages, as ConsoleLogData, to a delegate set through
 * SetAddLogInConsoleDelegate. Init subscribes to Application.logMessageReceived and Clear
 * unsubscribes.
 */
using UnityEngine;

public class DefaultLogAdapter : ILogAdapter
{
    private System.Action<ConsoleLogData> mAddLogInConsoleDelegate_ = null;

    public DefaultLogAdapter()
    {
    }

    public virtual void Clear()
    {
        Application.logMessageReceived -= AddLogInConsole;
    }

    public virtual void Init()
    {
        Application.logMessageReceived += AddLogInConsole;
    }

    public void SetAddLogInConsoleDelegate(System.Action<ConsoleLogData> dele)
    {
        mAddLogInConsoleDelegate_ = dele;
    }

    /// <summary>
    /// Messages are dropped while no delegate is set. Otherwise the message and its stack trace are
    /// joined with a newline into one log string.
    /// </summary>
    protected void AddLogInConsole(string condition, string stackTrace, LogType type)
    {
        if (mAddLogInConsoleDelegate_ == null)
        {
            return;
        }

        ConsoleLogData logData;
        logData.type = type;
        logData.log = StringUtils.LinkText(condition, "\n", stackTrace);
        mAddLogInConsoleDelegate_(logData);
    }
}
