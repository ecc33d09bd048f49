/*
 * Implements INative with placeholder behavior: CallClientFunc always returns an empty string, and
 * SetVideo creates a VideoPlayer whose url is empty.
 */
using UnityEngine;
using UnityEngine.Video;

public class AIStudentNativeAdapter : INative
{
    public string CallClientFunc(string funNmae, string methodName, params object[] args)
    {
        return string.Empty;
    }

    public void SetVideo()
    {
        var v = new VideoPlayer();
        v.url = string.Empty;
    }
}
