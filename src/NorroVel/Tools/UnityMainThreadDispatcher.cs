using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs queued actions on the main thread, in the next Update. The host object is created on the
/// first Instance call and kept across scene loads; make that first call on the main thread.
/// </summary>
public class UnityMainThreadDispatcher : MonoBehaviour
{
    private static readonly Queue<Action> _executionQueue = new Queue<Action>();
    private static UnityMainThreadDispatcher _instance;

    public static UnityMainThreadDispatcher Instance()
    {
        if (_instance == null)
        {
            _instance = new GameObject(nameof(UnityMainThreadDispatcher)).AddComponent<UnityMainThreadDispatcher>();
            DontDestroyOnLoad(_instance.gameObject);
        }

        return _instance;
    }

    /// <summary>
    /// Safe to call from any thread.
    /// </summary>
    public void Enqueue(Action action)
    {
        lock (_executionQueue)
        {
            _executionQueue.Enqueue(action);
        }
    }

    /// <summary>
    /// Runs what was queued before this frame's pass; actions queued while it runs wait for the
    /// next frame.
    /// </summary>
    private void Update()
    {
        Action[] actions;
        lock (_executionQueue)
        {
            if (_executionQueue.Count == 0)
                return;

            actions = _executionQueue.ToArray();
            _executionQueue.Clear();
        }

        foreach (Action action in actions)
        {
            action.Invoke();
        }
    }
}
