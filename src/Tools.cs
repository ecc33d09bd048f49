using System;
using UnityEngine;

public static class Tools
{
    /// <summary>
    /// The platform folder on the CDN: "OSX" on macOS, "Windows" everywhere else.
    /// </summary>
    public static string GetPlatformDefines()
    {
        if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor)
        {
            return "OSX";
        }
        return "Windows";
    }

    public static ulong GetGuidUI64()
    {
        ulong id = 0;
        while (id == 0 || id == UInt64.MaxValue)
        {
            id = BitConverter.ToUInt64(Guid.NewGuid().ToByteArray(), 0);
        }
        return id;
    }
}
