/*
 * Lets background threads run code on Unity's main thread. The first access to Instance creates
 * the cross-scene object and records the calling thread as the main thread, so that first access
 * has to happen on the main thread. Invoke runs an action at once when called on that thread. From
 * any other thread, it queues the action and blocks until Update, which drains the queue under a
 * lock each frame, has run it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Assets.Scripts.UnityHelpers.Internal.Behaviors
{
    /// <summary>
    /// Runs work handed over from other threads on the main thread, in Update. Lives across scenes.
    /// </summary>
    public class ThreadController : MonoBehaviour
    {
        private static ThreadController _instance;
        private readonly Queue<Action> _actions = new Queue<Action>();
        private int _mainThreadId;

        public static ThreadController Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("ThreadController");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<ThreadController>();
                    // This recorded id is the one CheckAccess compares against.
                    _instance._mainThreadId = Thread.CurrentThread.ManagedThreadId;
                }
                return _instance;
            }
        }

        public bool CheckAccess()
        {
            return Thread.CurrentThread.ManagedThreadId == _mainThreadId;
        }

        /// <summary>
        /// On the main thread the action runs at once; another thread waits until the next Update
        /// has run it.
        /// </summary>
        public void Invoke(Action action)
        {
            if (CheckAccess())
            {
                action();
                return;
            }

            // The event lets the calling thread sleep until the main thread signals; using
            // disposes it only after Wait returns.
            using (var done = new ManualResetEventSlim())
            {
                lock (_actions)
                    _actions.Enqueue(() =>
                    {
                        try
                        {
                            action();
                        }
                        finally
                        {
                            // Signalling in finally releases the waiting thread even when the
                            // action throws. The exception is logged by Update and is not passed
                            // back to the caller.
                            done.Set();
                        }
                    });
                done.Wait();
            }
        }

        private void Update()
        {
            while (true)
            {
                Action action;
                lock (_actions)
                {
                    // The lock is held only while dequeuing, so other threads can keep enqueuing
                    // while an action runs. The loop also drains actions that were added during
                    // this same Update.
                    if (_actions.Count == 0)
                        return;
                    action = _actions.Dequeue();
                }

                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    // A failing action is logged, and the loop continues with the next one.
                    LogHelper.LogError(ex);
                }
            }
        }
    }
}
