/*
 * Implements the threading abstraction with plain .NET primitives: a new Thread per CreateThread
 * call, thread-pool work items, managed thread ids, and blocking sleep.
 */
using System;
using System.Threading;
using DalsaNia.CommonTypes.CpdrDependencies;

namespace Assets.Scripts.UnityHelpers.UnityCpdrDependencies
{
    class Threading : IThreading
    {
        public void CreateThread(Action action)
        {
            // Each call starts its own thread, and no reference to it is kept.
            var thread = new Thread((s) => action());
            thread.Start();
        }

        public int GetCurrentThreadId()
        {
            return Thread.CurrentThread.ManagedThreadId;
        }

        public void QueueWorkItem(Action action)
        {
            ThreadPool.QueueUserWorkItem((o) => action());
        }

        public void Sleep(int milliseconds)
        {
        	Thread.Sleep(milliseconds);
        }
    }
}
