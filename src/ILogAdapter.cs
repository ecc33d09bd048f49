/*
 * A log backend's contract: setup, clearing, and a delegate that receives each ConsoleLogData
 * entry.
 */
using UnityEngine;

public interface ILogAdapter
{
    void Init();

    void Clear();

    void SetAddLogInConsoleDelegate(System.Action<ConsoleLogData> dele);
}

public struct ConsoleLogData
{
    public LogType type;
    public string log;
}
