/*
 * Any thread can queue an action under a lock. Each Update on the main thread takes the whole
 * queue and runs it. Initialize must be called once to create the single persistent object that
 * receives Update.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs actions queued from any thread on the main thread, in the next frame.
/// </summary>
public class Loom : MonoBehaviour
{
    private static Loom mCurrent;
    private static readonly List<Action> mActions = new List<Action>();

    public static void Initialize()
    {
        // Later calls reuse the existing object, and DontDestroyOnLoad keeps it across scene
        // loads.
        if (mCurrent == null)
        {
            GameObject go = new GameObject("Loom");
            DontDestroyOnLoad(go);
            mCurrent = go.AddComponent<Loom>();
        }
    }

    public static void QueueOnMainThread(Action action)
    {
        lock (mActions)
        {
            mActions.Add(action);
        }
    }

    private void Update()
    {
        Action[] actions;
        lock (mActions)
        {
            // The queue is copied and cleared inside the lock, so actions run outside it. Anything
            // queued while they run waits for the next frame.
            actions = mActions.ToArray();
            mActions.Clear();
        }
        foreach (Action action in actions)
        {
            action();
        }
    }
}
