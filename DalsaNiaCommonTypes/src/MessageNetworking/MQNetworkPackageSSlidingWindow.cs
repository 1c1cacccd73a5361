/*
 * Controls the outgoing packages of one channel. Add numbers each package and queues it, the send
 * loop pulls packages from GetNPSend, and NPSentCompleted reports each finished write. Packages
 * that need an ack are limited to windowSize on the wire at once. They are tracked by id and by
 * send time until a received-ack message removes them. Ids the peer reports as not received are
 * resent through the fire-and-forget queue, and a client pings every two seconds to measure
 * latency.
 */
namespace DalsaNia.CommonTypes.MessageNetworking {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using ConcurrentCollections;
    using ControlMessages;

    internal class MQNetworkPackageSSlidingWindow {
        /// <summary>
        /// Because this is a struct, a copy comes out of the dictionary, so every change to
        /// IsSending must be written back to the map.
        /// </summary>
        private struct OnWireNPData {
            public DateTime SentAt;
            public NetworkPackage NP;
            public bool IsSending;

            public OnWireNPData(DateTime sentAt, NetworkPackage np, bool isSending) {
                SentAt = sentAt;
                NP = np;
                IsSending = isSending;
            }
        }

        /// <summary>
        /// Shared by all instances and started once in the static constructor, so ping timing does
        /// not depend on wall-clock changes.
        /// </summary>
        private static Stopwatch _swPing;
        /// <summary>
        /// Minimum age a package must reach on the wire before GetAckReqest asks the peer about it.
        /// </summary>
        private static TimeSpan _ackRequestFrom;

        private object _addLock = new object();
        private readonly object _onWireLock = new object();
        private readonly Queue<NetworkPackage> _pendingFireAndForgetPackages = new Queue<NetworkPackage>();
        private readonly QueueSwsr<NetworkPackage> _pendingToSendPackages = new QueueSwsr<NetworkPackage>();
        /// <summary>
        /// Ack-requiring packages from their first send until they are acknowledged, keyed by
        /// package id; its count is what the window limit checks.
        /// </summary>
        private readonly Dictionary<int, OnWireNPData> _onWirePackageId2Data = new Dictionary<int, OnWireNPData>();
        /// <summary>
        /// The same packages grouped by send time. The sorted keys let the ack scan stop at the
        /// first group that is still too young, and a set is needed because several packages can
        /// share one UtcNow value.
        /// </summary>
        private readonly SortedDictionary<DateTime, HashSet<NetworkPackage>> _onWireDate2NP = new SortedDictionary<DateTime, HashSet<NetworkPackage>>();
        private readonly HashSet<NetworkPackage> _onWireSending = new HashSet<NetworkPackage>();

        private int _windowSize;
        private int _networkPackageId;
        private int _networkPackageIdFireAndForget;
        /// <summary>
        /// Reused buffer for ack-request ids, sized to the window.
        /// </summary>
        private List<int> _tempAckList;
        private DateTime _nextAckCheckAt;
        private DateTime _nextPingAt;
        private MQChannel _channel;
        private int _lastSentPingId;
        private long _lastPingSentAt;

        public int SendQueueSize {
            get { return _onWirePackageId2Data.Count + _pendingToSendPackages.Count; }
        }

        public TimeSpan Latency { get; private set; }
        public int PackagesInQueue { get { return _pendingToSendPackages.Count; } }
        /// <summary>
        /// Returns the current time when nothing is outstanding, so a caller computing the age of
        /// the oldest package gets zero.
        /// </summary>
        public DateTime LongestNonAckedMessageFrom {
            get {
                if (_onWireDate2NP.Count == 0) {
                    return DateTime.UtcNow;
                }

                return _onWireDate2NP.Keys.First();
            }
        }

        static MQNetworkPackageSSlidingWindow() {
            _swPing = new Stopwatch();
            _ackRequestFrom = TimeSpan.FromMilliseconds(300);

            _swPing.Start();
        }
        public MQNetworkPackageSSlidingWindow(MQChannel channel, int windowSize) {
            if (windowSize > 128) {
                throw new NotSupportedException("Given windows size not supported due to ack message logic.");
            }
            _windowSize = windowSize;
            _tempAckList = new List<int>(windowSize);
            _channel = channel;
        }

        /// <summary>
        /// Lazy iterator: each step runs only as the caller enumerates it. Each call yields an
        /// optional ping, then an optional ack request, then at most one fire-and-forget package,
        /// then ack-requiring packages until the window is full. For example, with window 4 and 3
        /// packages on the wire, only one more is taken.
        /// </summary>
        public IEnumerable<NetworkPackage> GetNPSend() {
            var pingMessage = GetPingMessage();
            if (pingMessage != null) {
                yield return pingMessage;
            }

            var sendingToFireAndForget = false;
            foreach (var ackReqestNp in GetAckReqest()) {
                sendingToFireAndForget = true;
                yield return ackReqestNp;
            }

            if (!sendingToFireAndForget) {
                sendingToFireAndForget = _pendingFireAndForgetPackages.Count > 0 || _onWireDate2NP.Count > 0;
            }

            //manage fireAndForget messages
            NetworkPackage fireAndForgetNP = null;
            lock (_pendingFireAndForgetPackages) {
                if (_pendingFireAndForgetPackages.Count > 0) {
                    fireAndForgetNP = _pendingFireAndForgetPackages.Dequeue();
                }
            }
            if (fireAndForgetNP != null) {
                yield return fireAndForgetNP;
            }
            
            // mange the rest
            NetworkPackage np;
            // Each package is recorded as on the wire and sending before it is yielded, so an ack
            // that arrives during the write finds it and leaves disposal to NPSentCompleted.
            while (_onWirePackageId2Data.Count < _windowSize && _pendingToSendPackages.TryDequeue(out np)) {
                AddOnWire(np, DateTime.UtcNow, true);
                yield return np;
            }
        }

        /// <summary>
        /// Each kind of package draws ids from its own counter, so two packages can carry the same
        /// id; only ack-requiring ids are looked up in the on-wire map.
        /// </summary>
        public void Add(NetworkPackage networkPackage) {
            if (networkPackage.RequiresAck) {
                networkPackage.Sign(GetNextNetworkPackageId(false), _channel);
                lock (_pendingToSendPackages) {
                    _pendingToSendPackages.Enqueue(networkPackage);
                }
            }
            else {
                networkPackage.Sign(GetNextNetworkPackageId(true), _channel);
                lock (_pendingFireAndForgetPackages) {
                    _pendingFireAndForgetPackages.Enqueue(networkPackage);
                }
            }
        }
        /// <summary>
        /// Runs under the on-wire lock so both indexes change together. A package that is
        /// acknowledged while still being written is not disposed here; NPSentCompleted then misses
        /// it in the map and disposes it. Ids reported missing keep their original send time, so
        /// later ack requests include them again.
        /// </summary>
        public void ProcessMessageReceivedAck(PackageReceivedAckMessage messageAck) {
            lock(_onWireLock) {
                foreach (var package in messageAck.ReceivedPackageIds) {
                    if (_onWirePackageId2Data.ContainsKey(package)) {
                        var npData = _onWirePackageId2Data[package];
                        _onWireDate2NP[npData.SentAt].Remove(npData.NP);
                        if (_onWireDate2NP[npData.SentAt].Count == 0) {
                            _onWireDate2NP.Remove(npData.SentAt);
                        }
                        _onWirePackageId2Data.Remove(package);
                        _onWireSending.Remove(npData.NP);

                        // don't dispose np when it is still sending ...
                        if (!npData.IsSending) {
                            npData.NP.Dispose();
                        }
                    }
                }

                foreach (var package in messageAck.NotReceivedPackageIds) {
                    OnWireNPData npData;
                    if (_onWirePackageId2Data.TryGetValue(package, out npData)) {
                        // only requeue packages that are not currently sending
                        if (!npData.IsSending) { 
                            // Marking the package as sending before requeuing it stops a repeated
                            // not-received report from queuing it twice, and stops an ack from
                            // disposing it during the resend.
                            npData.IsSending = true;
                            _onWirePackageId2Data[package] = npData;
                            lock (_pendingFireAndForgetPackages) {
                                _pendingFireAndForgetPackages.Enqueue(npData.NP);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Only the server answers ping requests, with a reply that echoes the ping id and is
        /// signed with package id 0.
        /// </summary>
        public void ProcessPingMessage(PingMessage ping) {
            if (ping.ReplyRequired) {
                if (!_channel.IsServer) {
                    return;
                }

                var np = PingMessage.GetNetworkPackage(false, ping.PingId);
                np.Sign(0, _channel);
                lock (_pendingFireAndForgetPackages) {
                    _pendingFireAndForgetPackages.Enqueue(np);
                }
            }
            else {
                // Only the client handles replies. Latency is the stopwatch ticks since the
                // request, scaled by the stopwatch frequency. For example, at 3,000,000 ticks per
                // second, 150,000 ticks give 150,000 × 10,000,000 / 3,000,000 = 500,000 TimeSpan
                // ticks, which is 50 ms.
                if (_channel.IsServer) {
                    return;
                }
                // A reply to an older ping adds one second to the current estimate instead of
                // measuring it.
                if (ping.PingId != _lastSentPingId) {
                    Latency = Latency.Add(TimeSpan.FromSeconds(1)); 
                    return;
                }

                // Stopwatch ticks are converted by Stopwatch.Frequency, which is not always 10 MHz.
                Latency = new TimeSpan((_swPing.ElapsedTicks - _lastPingSentAt) * TimeSpan.TicksPerSecond / Stopwatch.Frequency);
            }
        }

        /// <summary>
        /// Returns null unless the channel is a connected client and the two-second interval has
        /// passed. Ping ids start at 1 because of the pre-increment.
        /// </summary>
        private NetworkPackage GetPingMessage() {
            if (_channel.State != MQChannelState.Connected || _channel.IsServer) {
                return null;
            }

            if (_nextPingAt > DateTime.UtcNow) {
                return null;
            } 
            AdjustNextPingAt();

            var next = PingMessage.GetNetworkPackage(true, ++_lastSentPingId);
            next.Sign(0, _channel);
            _lastPingSentAt = _swPing.ElapsedTicks;
            return next;
        }

        /// <summary>
        /// Interlocked.Increment lets Add run on several threads at once. Each counter's first id
        /// is 1, and after int.MaxValue it wraps to int.MinValue.
        /// </summary>
        private int GetNextNetworkPackageId(bool fireAnfForget) {
#pragma warning disable 420
            if (fireAnfForget) {
                return Interlocked.Increment(ref _networkPackageIdFireAndForget) ;
            }
            return Interlocked.Increment(ref _networkPackageId);
#pragma warning restore 420
        }

        /// <summary>
        /// Packages that are not being written are disposed and removed from the id map. Packages
        /// still marked as sending stay in the id map, while the date index and the sending set are
        /// emptied.
        /// </summary>
        public void Close() {
            lock (_pendingFireAndForgetPackages) {
                while (_pendingFireAndForgetPackages.Count > 0) {
                    _pendingFireAndForgetPackages.Dequeue().Dispose();
                }
            }
            NetworkPackage np;
            lock (_pendingToSendPackages) {
                while (_pendingToSendPackages.TryDequeue(out np)) {
                    np.Dispose();
                }
            }
            lock (_onWireLock) {
                // dispose should to through sending object, so skip them.
                foreach (var onWireNP in _onWirePackageId2Data.Values.Where(v => !v.IsSending).ToArray()) {
                    _onWirePackageId2Data.Remove(onWireNP.NP.PackageId);
                    onWireNP.NP.Dispose();
                }
                _onWireDate2NP.Clear();
                _onWireSending.Clear();
            }
        }

        /// <summary>
        /// Fire-and-forget packages are disposed at once. An ack-requiring package missing from the
        /// map was removed while it was being written and is disposed here; otherwise it is only
        /// marked idle, so a later ack or resend can handle it.
        /// </summary>
        internal void NPSentCompleted(NetworkPackage networkPackage) {
            if (!networkPackage.RequiresAck) {
                networkPackage.Dispose();
                return;
            }

            lock (_onWireLock) {
                OnWireNPData npData;
                if (!_onWirePackageId2Data.TryGetValue(networkPackage.PackageId, out npData)) {
                    networkPackage.Dispose();
                    return;
                }
                npData.IsSending = false;
                _onWirePackageId2Data[networkPackage.PackageId] = npData;
            }
        }

        private void AdjustNextPingAt() {
            _nextPingAt = DateTime.UtcNow.AddSeconds(2);
        }

        private void AddOnWire(NetworkPackage np, DateTime onWireFrom, bool isSending) {
            lock (_onWireLock) {
                _onWirePackageId2Data.Add(np.PackageId, new OnWireNPData(onWireFrom, np, isSending));
                HashSet<NetworkPackage> list;
                if (!_onWireDate2NP.TryGetValue(onWireFrom, out list)) {
                    list = new HashSet<NetworkPackage>();
                    _onWireDate2NP.Add(onWireFrom, list);
                }
                _onWireSending.Add(np);
                list.Add(np);
            }
        }

        /// <summary>
        /// Yields nothing when nothing is on the wire, when less than a second has passed since the
        /// last check, or when the channel is not connected. Otherwise it collects the ids of
        /// packages sent more than 300 ms ago: of packages sent 500 ms and 100 ms ago, only the
        /// first is requested. The request itself is signed as fire-and-forget.
        /// </summary>
        private IEnumerable<NetworkPackage> GetAckReqest() {
            if (_onWireDate2NP.Count == 0) {
                yield break;
            }

            if (_nextAckCheckAt >= DateTime.UtcNow || _channel.State != MQChannelState.Connected) {
                yield break;
            }
            _nextAckCheckAt = DateTime.UtcNow.AddMilliseconds(1000);

            // Under the lock, as the receive thread changes the map when acks arrive.
            lock (_onWireLock) {
                foreach (var onWireList in _onWireDate2NP) {
                    // Keys are sorted ascending, so the first group younger than 300 ms ends the
                    // scan.
                    if (onWireList.Key.Add(_ackRequestFrom) >= DateTime.UtcNow) {
                        break;
                    }

                    foreach (var networkPackage in onWireList.Value) {
                        _tempAckList.Add(networkPackage.PackageId);
                    }
                }
            }

            if (_tempAckList.Count == 0) {
                yield break;
            }

            var ackRequestNp = RequestAckMessage.GetNetworkPackage(_tempAckList);
            ackRequestNp.Sign(GetNextNetworkPackageId(true), _channel);
            _tempAckList.Clear();
            yield return ackRequestNp;
        }
    }
}
