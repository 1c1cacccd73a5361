using System;
using System.Threading;
using DalsaNia.CommonTypes.CpdrDependencies;

namespace Assets.Scripts.UnityHelpers.UnityCpdrDependencies
{
    class Threading : IThreading
    {
        public void CreateThread(Action action)
        {
            // Uses a new dedicated thread for each call. It is a background thread, so it does not
            // keep the process alive once the game quits.
            var thread = new Thread((s) => action()) { IsBackground = true };
            thread.Start();
        }

        public int GetCurrentThreadId()
        {
            return Thread.CurrentThread.ManagedThreadId;
        }

        public void QueueWorkItem(Action action)
        {
            // Runs on the thread pool. Exceptions from action are not caught here.
            ThreadPool.QueueUserWorkItem((o) => action());
        }

        public void Sleep(int milliseconds)
        {
        	Thread.Sleep(milliseconds);
        }
    }
}
