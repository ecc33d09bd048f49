/*
 * Routes logging through BuglyAgent. Init turns its debug mode on only in debug builds, registers
 * AddLogInConsole and enables exception capture, and Clear unregisters that callback.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class AIStudentLogAdapter : DefaultLogAdapter
{
    public override void Init()
    {
        if (Debug.isDebugBuild)
        {
            BuglyAgent.ConfigDebugMode(true);
        }
        else
        {
            BuglyAgent.ConfigDebugMode(false);
        }
        BuglyAgent.RegisterLogCallback(AddLogInConsole);
        BuglyAgent.EnableExceptionHandler();
    }
    public override void Clear()
    {
        BuglyAgent.UnregisterLogCallback(AddLogInConsole);
    }
}
