using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs work handed over from other threads on the main thread, once a frame, in order.
/// </summary>
public class MainThreadTask : MonoBehaviour
{
    private static readonly Queue<Action> s_queue = new Queue<Action>();
    private static MainThreadTask s_runner = null;

    public static void Init()
    {
        if (s_runner == null)
        {
            GameObject go = new GameObject("MainThreadTask");
            DontDestroyOnLoad(go);
            s_runner = go.AddComponent<MainThreadTask>();
        }
    }

    public static void Run(Action action)
    {
        lock (s_queue)
        {
            s_queue.Enqueue(action);
        }
    }

    // Work queued while this runs waits for the next frame.
    void Update()
    {
        int count;
        lock (s_queue)
        {
            count = s_queue.Count;
        }
        for (int i = 0; i < count; ++i)
        {
            Action action;
            lock (s_queue)
            {
                action = s_queue.Dequeue();
            }
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
