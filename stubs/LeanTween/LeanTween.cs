// Working replacement for the LeanTween library: only the delayed calls this project uses, run
// by engine time from a frame of the player loop.
using System;
using System.Collections.Generic;
using UnityEngine;

public class LeanTween : MonoBehaviour
{
    private static readonly List<KeyValuePair<float, Action>> s_Delayed = new List<KeyValuePair<float, Action>>();
    private static LeanTween s_Instance;

    public static void init(int maxSimultaneousTweens)
    {
        if (s_Instance == null)
        {
            var go = new GameObject("~LeanTween");
            DontDestroyOnLoad(go);
            s_Instance = go.AddComponent<LeanTween>();
        }
    }

    public static void delayedCall(float delayTime, Action callback)
    {
        init(0);
        s_Delayed.Add(new KeyValuePair<float, Action>(Time.time + delayTime, callback));
    }

    public static void cancelAll()
    {
        s_Delayed.Clear();
    }

    private void Update()
    {
        foreach (var call in s_Delayed.FindAll(c => c.Key <= Time.time))
        {
            s_Delayed.Remove(call);
            call.Value();
        }
    }
}
