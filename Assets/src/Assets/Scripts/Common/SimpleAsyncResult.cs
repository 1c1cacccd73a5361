/*
 * An IAsyncResult that completes when a countdown reaches zero, used to wait on several pieces of
 * work. Create starts the count at 1, each IncreaseCounter adds one pending part, and each
 * MarkCompleted removes one.
 */
using System;
using System.Threading;

namespace Assets.Scripts.Common
{
    public class SimpleAsyncResult : IAsyncResult
    {
        private ManualResetEvent _mre;
        private int _counter;

        private SimpleAsyncResult() { }

        public object AsyncState
        {
            get { return null; }
        }

        public WaitHandle AsyncWaitHandle { get { return _mre; } }

        public bool CompletedSynchronously { get; private set; }

        public bool IsCompleted { get; private set; }

        public static SimpleAsyncResult Create()
        {
            SimpleAsyncResult result = new SimpleAsyncResult();
            result._mre = new ManualResetEvent(false);
            result._counter = 1;
            return result;
        }

        /// <summary>
        /// Already completed and signalled, so any later IncreaseCounter or MarkCompleted throws.
        /// </summary>
        public static SimpleAsyncResult CreateCompleted()
        {
            var result = new SimpleAsyncResult { IsCompleted = true, CompletedSynchronously = true };
            result._mre = new ManualResetEvent(true);
            result._counter = 1;
            return result;
        }

        public void IncreaseCounter()
        {
            if (IsCompleted)
                throw new InvalidOperationException("Already completed.");

            _counter++;
        }

        public void MarkCompleted()
        {
            if (IsCompleted)
                throw new InvalidOperationException("Already completed.");

            // Example: Create followed by two IncreaseCounter calls gives 3, so only the third
            // MarkCompleted sets IsCompleted and signals the wait handle.
            _counter--;
            if (_counter > 0)
                return;

            CompletedSynchronously = false;
            IsCompleted = true;
            _mre.Set();
        }
    }
}
