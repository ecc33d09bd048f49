/*
 * Both getters return Application.version; the instance itself comes from SingleManager.
 */
using UnityEngine;

public class ClientVersion
{
    public static ClientVersion Singleton { get { return SingleManager.Singleton.GetVersion(); } }

    public string GetClientVersion()
    {
        return Application.version;
    }

    public string GetViewVersion()
    {
        return Application.version;
    }
}
