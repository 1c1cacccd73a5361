/*
 * Runs one worker loop that owns a group of channels. Other threads hand it new connections and
 * mark channels that need work. The loop processes those channels, sends their outgoing packages
 * through each channel's socket, and removes closed channels after a delay. New connections and
 * marks arrive through lock-guarded queues, while the channel table and the close list are touched
 * only from the loop. Each pass takes new connections, then marked channels, then a sweep of idle
 * channels every 300 ms, then expired closes. If no step reports leftover work and no mark arrived
 * during the pass, the loop sleeps on an event that marking can set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalsaNia.CommonTypes.MessageNetworking
{
    class ChannelWorkerData
    {
        /// <summary>
        /// Guards the mark set and queue, and also the idle handshake between MarkForProcessing and
        /// WorkerMethod through _workerRunning and _wakeUpEvent.
        /// </summary>
        object _markLock = new object();
        volatile bool _workerRunning = true;
        System.Threading.AutoResetEvent _wakeUpEvent = new System.Threading.AutoResetEvent(true);

        Queue<MQChannelInfo> _newConnections = new Queue<MQChannelInfo>();

        Dictionary<MQChannel, MQChannelInfo> _channels = new Dictionary<MQChannel, MQChannelInfo>();

        /// <summary>
        /// The dictionary is used as a set so duplicate marks are dropped, and the queue keeps
        /// marks in arrival order. A channel stays in the set from the time it is marked until the
        /// loop dequeues it or it is retired.
        /// </summary>
        Dictionary<MQChannel, object> _toProcessDic = new Dictionary<MQChannel, object>();
        Queue<MQChannel> _toProcessQueue = new Queue<MQChannel>();

        /// <summary>
        /// Channels waiting out PendingClosingDuration before removal. The dictionary blocks a
        /// second close. The queue stays in deadline order because every entry gets the current
        /// time plus the same fixed delay.
        /// </summary>
        Dictionary<MQChannel, object> _closePendingDic = new Dictionary<MQChannel, object>();
        Queue<KeyValuePair<MQChannel, DateTime>> _closePendingQueue = new Queue<KeyValuePair<MQChannel, DateTime>>();


        /// <summary>
        /// Reused batch buffer. It is filled under _markLock and processed outside the lock, so
        /// ProcessChannel never runs while that lock is held.
        /// </summary>
        List<MQChannel> toProcessTemp = new List<MQChannel>(ToProcessMarkedPackSize);

        const int MaximumMarkedToProcessChannelsProcessAtOnce = 10000;
        const int ToProcessMarkedPackSize = 16;


        /// <summary>
        /// Earliest time the next idle sweep may run. Its default value lets the first pass sweep
        /// at once.
        /// </summary>
        DateTime _nextProcessCallAt;

        static TimeSpan PendingClosingDuration = TimeSpan.FromSeconds(3);

        /// <summary>
        /// Incremented on each accepted mark. The loop compares it with a snapshot to notice marks
        /// that arrived during a pass and to skip sleeping.
        /// </summary>
        volatile int _changeMarker;

        /// <summary>
        /// Callable from any thread. The connection only enters _channels when the loop drains this
        /// queue in ProcessNewConnections.
        /// </summary>
        public void AddNewConenction(MQChannelInfo newConnection)
        {
            lock (_newConnections)
            {
                _newConnections.Enqueue(newConnection);
            }
        }

        public void MarkForProcessing(MQChannel channel)
        {
            lock(_markLock)
            {
                // The channel is already queued, so the pending entry covers this mark.
                if (_toProcessDic.ContainsKey(channel)) return;

                _toProcessDic.Add(channel, null);
                _toProcessQueue.Enqueue(channel);
                _changeMarker++;

                // The event is only set while the loop is idle or about to wait. A mark that lands
                // before the loop's Reset is picked up no later than when the 100 ms wait times
                // out.
                if (!_workerRunning)
                {
                    _wakeUpEvent.Set();
                }
            }
        }

        public void WorkerMethod()
        {
            bool hadProcessStar = false;
            CpdrDependencies.IThreading threading = Cpdr.Get<CpdrDependencies.IThreading>();
            while (true)
            {
                try
                {
                    // Snapshot taken before the steps run. The barrier keeps this read from moving
                    // past the work below.
                    int changeMarker = _changeMarker;
                    System.Threading.Thread.MemoryBarrier();


                    // The non-short-circuit | makes every step run on each pass, even after an
                    // earlier step reports more work. The loop sleeps only if all steps report
                    // nothing left and no mark came in since the snapshot.
                    if (!(hadProcessStar |
                        ProcessNewConnections() |
                        ProcessMarkedForProcessing() |
                        ProcessRegular() |
                        ProcessPendingCloseList())
                        && changeMarker == _changeMarker)
                    {
                        lock (_markLock)
                        {
                            _workerRunning = false;
                            _wakeUpEvent.Reset();
                        }

                        // Returns on a mark or after 100 ms. The timeout also lets the idle sweep
                        // and the close list run on schedule.
                        _wakeUpEvent.WaitOne(100);

                        lock (_markLock)
                        {
                            _workerRunning = true;
                        }
                    }
                }
                catch (System.Threading.ThreadAbortException)
                {
                }
                catch (Exception exc)
                {
                    // Any other exception is logged, and the loop goes on after a 100 ms pause.
                    Cpdr.Logger.LogError(exc);
                    threading.Sleep(100);
                }
            }
        }

        private bool ProcessRegular()
        {
            // The sweep runs at most once every 300 ms.
            if (_nextProcessCallAt > DateTime.UtcNow) return false;
            _nextProcessCallAt = DateTime.UtcNow.AddMilliseconds(300);

            // Only channels not processed in the last 300 ms are swept. Example: a sweep at 1.0 s
            // has a cutoff of 0.7 s, so a channel last processed at 0.9 s is skipped.
            var expireTime = DateTime.UtcNow.AddMilliseconds(-300);

            // ProcessChannel never adds or removes _channels entries, so this enumeration stays
            // valid. Removal happens only in ProcessPendingCloseList.
            foreach (var channelInfo in _channels.Values)
            {
                if (channelInfo.LastProcessCalledAt >= expireTime) continue;//junp to another connection
                ProcessChannel(channelInfo.MQChannel);
            }

            // Always false, because the sweep never asks for an immediate rerun.
            return false;
        }

        private bool ProcessPendingCloseList()
        {
            while (_closePendingQueue.Count > 0)
            {
                // The queue is in deadline order, so the loop stops at the first entry that is not
                // yet due.
                if (_closePendingQueue.Peek().Value > DateTime.UtcNow) break;

                var pair = _closePendingQueue.Dequeue();
                _closePendingDic.Remove(pair.Key);
                var channelInfo = _channels[pair.Key];

                // Server channels share the listener's socket, so only a client channel's own
                // socket is disposed here.
                if (channelInfo.IsServer == false)
                {
                    channelInfo.IsDisposed = true;
                    channelInfo.Socket.Dispose();
                }

                _channels.Remove(pair.Key);
                // Drops any leftover mark. A stale queue entry is then skipped in
                // ProcessMarkedForProcessing because removing it from the set fails.
                _toProcessDic.Remove(pair.Key);
            }
            return false;
        }

        private bool ProcessMarkedForProcessing()
        {
            // Caps the pass at the queue size seen at the start, at most 10000. Channels re-marked
            // during processing therefore wait for a later pass instead of looping here.
            var runForCount = Math.Min(_toProcessQueue.Count,
                MaximumMarkedToProcessChannelsProcessAtOnce);//limit runs for protection, in unexpected cases
            while (runForCount > 0)
            {
                lock (_markLock)
                {
                    // Takes up to 16 channels per lock. Queue entries whose set key is already
                    // gone are discarded.
                    while (toProcessTemp.Count < ToProcessMarkedPackSize && _toProcessQueue.Count > 0)
                    {
                        var channel = _toProcessQueue.Dequeue();
                        if (_toProcessDic.Remove(channel))
                        {
                            toProcessTemp.Add(channel);
                        }
                    }
                }

                if (toProcessTemp.Count == 0) break;
                foreach (var channel in toProcessTemp)
                {
                    runForCount--;
                    ProcessChannel(channel);
                }
                toProcessTemp.Clear();
            }

            // True tells WorkerMethod that marks remain and the loop should run again without
            // sleeping.
            return _toProcessQueue.Count > 0;
        }

        private void ProcessChannel(MQChannel channel)
        {
            // The channel is retired when Process throws, when it ends Closed, when it has no
            // usable socket, or when a send finds the socket disposed.
            bool add2Close = false;
            try
            {
                channel.Process();
                if (channel.State == MQChannelState.Closed)
                {
                    add2Close = true;
                }
            }
            catch (Exception exc)
            {
                Cpdr.Logger.LogError(exc);
                add2Close = true;
            }
            

            System.Net.Sockets.Socket socket = null;
            MQChannelInfo info = null;
            if (_channels.TryGetValue(channel, out info))
            {
                socket = info.Socket;
            }

            if (info != null)
            {
                info.LastProcessCalledAt = DateTime.UtcNow;
            }


            // Packages are sent only if there is a socket, it is not flagged disposed, and, for a
            // server channel, its listener is still open.
            if (socket != null && !info.IsDisposed
                && (!info.IsServer || !info.Listener.Closed))
            {
                foreach (var np in channel.GetNPToSend())
                {
                    // The handler is attached for each send and detached in SaeaSend_Completed,
                    // because the same args object is reused later.
                    np.Saea.Completed += SaeaSend_Completed;
                    np.Saea.RemoteEndPoint = info.RemoteEndpoint;
                    np.Saea.UserToken = np;
                    try
                    {
                        // A false return means the send finished synchronously and Completed will
                        // not fire, so the handler is called directly.
                        if (!socket.SendToAsync(np.Saea))
                        {
                            SaeaSend_Completed(socket, np.Saea);
                        }
                    }
                    catch (ObjectDisposedException)
                    {
                        // The socket is gone, so the package is reported done, the info is flagged
                        // disposed, and the remaining packages are not sent.
                        SaeaSend_Completed(socket, np.Saea);
                        info.IsDisposed = true;
                        add2Close = true;
                        break;
                    }
                }
            }
            else
            {
                add2Close = true;
            }
            if (add2Close)
            {
                // A channel already waiting to close is not disposed or queued a second time.
                if(!_closePendingDic.ContainsKey(channel))
                {
                    channel.Dispose();
                    AddToClosingList(channel);
                }
            }
        }

        private void SaeaSend_Completed(object sender, System.Net.Sockets.SocketAsyncEventArgs e)
        {
            // Detaches itself and clears the token before giving the package back to its channel.
            var np = (NetworkPackage)e.UserToken;
            e.Completed -= SaeaSend_Completed;
            e.UserToken = null;

            np.Channel.NPSentCompleted(np);
        }

        /// <summary>
        /// Server channels leave the listener's endpoint table at once, so a later connect request
        /// from that endpoint is no longer blocked. Their _channels entry stays until the delay
        /// passes.
        /// </summary>
        private void AddToClosingList(MQChannel toAdd)
        {
            MQChannelInfo info;
            if (_channels.TryGetValue(toAdd, out info))
            {
                if (info.IsServer)
                {
                    info.Listener.RemoveChannel(info.RemoteEndpoint);
                }
            }
            // Add throws on a duplicate key, so ProcessChannel checks _closePendingDic before
            // calling this.
            _closePendingDic.Add(toAdd, null);
            var toClosePair = new KeyValuePair<MQChannel, DateTime>(toAdd,
                DateTime.UtcNow.Add(PendingClosingDuration));
            _closePendingQueue.Enqueue(toClosePair);
        }

        private bool ProcessNewConnections()
        {
            // At most 200 connections are taken per pass, and any remainder is reported as
            // leftover work.
            int runCount = 200;
            while (true)
            {
                MQChannelInfo toAdd;
                lock (_newConnections)
                {
                    if (runCount <= 0 || _newConnections.Count == 0) break;
                    toAdd = _newConnections.Dequeue();
                }
                runCount--;

                // Adding the same channel twice throws, and WorkerMethod's handler logs the
                // exception.
                _channels.Add(toAdd.MQChannel, toAdd);
                // The new channel is marked at once, so ProcessMarkedForProcessing handles it
                // later in this same pass.
                MarkForProcessing(toAdd.MQChannel);
            }
            return _newConnections.Count > 0;
        }
    }

}
