using System;
using System.Collections.Generic;

/// <summary>
/// The native client sends its messages to this object by name.
/// </summary>
public class ClientMessageDisPatcher : SingletonMono<ClientMessageDisPatcher>
{
    public List<Action<string>> ClientCallBackAction = new List<Action<string>>();

    public void ClientCallBack(string param)
    {
        foreach (Action<string> action in ClientCallBackAction.ToArray())
        {
            action(param);
        }
    }
}
