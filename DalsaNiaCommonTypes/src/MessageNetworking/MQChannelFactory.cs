/*
 * Creates UDP message channels and spreads them over a fixed set of worker loops, choosing a loop
 * by channel id modulo the worker count. Initialize must run first: it starts the worker threads,
 * a thread for connect requests, and the socket event args pool. Listening sockets are dual-mode
 * IPv6 and always keep one receive posted. Each datagram goes either to the connect-request queue
 * or to the channel registered for the sender's endpoint. Client sockets from Connect post
 * receives the same way for their single channel. Connect requests are accepted on a separate
 * thread, which asks the accept callback for a secret, builds the server channel, and registers it
 * with its listener and a worker.
 */
using System;
using DalsaNia.CommonTypes.CpdrDependencies;
using DalsaNia.CommonTypes.ConcurrentCollections;
using DalsaNia.CommonTypes.MessageNetworking.ControlMessages;
using System.Net.Sockets;
using System.Net;

namespace DalsaNia.CommonTypes.MessageNetworking
{
    public class MQChannelFactory
    {
        /// <summary>
        /// Receive completions enqueue under a lock, so only one enqueue runs at a time, and only
        /// Worker_PendingConnectionRequests dequeues. The receive handler keeps the queue at 128
        /// entries or fewer.
        /// </summary>
        private static readonly QueueSwsr<PendingConnectionRequest> _pendingConnectionRequests =
            new QueueSwsr<PendingConnectionRequest>(256);

        private static readonly object _channelIdLock = new object();

        private static int _channelId;
        /// <summary>
        /// Indexed directly by port number, so every valid port from 0 to MaxPort has a slot.
        /// </summary>
        private static ListenerInfo[] _listeners = new ListenerInfo[IPEndPoint.MaxPort + 1];

        /// <summary>
        /// Fixed by Initialize. Every lookup uses channel.Id % length, so a channel always reaches
        /// the same worker.
        /// </summary>
        private static ChannelWorkerData[] _workerDatas;

        public static bool Initialized { get; private set; }

        /// <summary>
        /// Throws on a second call or a non-positive worker count. Initialized becomes true only
        /// after all threads and the args pool have been started.
        /// </summary>
        public static void Initialize(int workerThreadCount, int saeaStartPool)
        {
            if (Initialized)
            {
                throw new InvalidOperationException("Workers already started");
            }

            if (workerThreadCount <= 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            _workerDatas = new ChannelWorkerData[workerThreadCount];
            for (var count = 0; count < workerThreadCount; ++count)
            {
                _workerDatas[count] = new ChannelWorkerData();
                Cpdr.Get<IThreading>().CreateThread(_workerDatas[count].WorkerMethod);
            }

            Cpdr.Get<IThreading>().CreateThread(Worker_PendingConnectionRequests);

            MQSocketAsyncEventArgsPool.Initialize(saeaStartPool);

            Initialized = true;
        }

        public static void StartListening(int port, MQChannelFactoryAcceptChannel acceptCallback, MQChannelFactoryConnected connectedCallback)
        {
            CheckInitialized();
            if (port > IPEndPoint.MaxPort || port < IPEndPoint.MinPort)
            {
                throw new ArgumentException("Incorrect port.");
            }

            if (acceptCallback == null)
            {
                throw new ArgumentNullException(nameof(acceptCallback));
            }

            if (connectedCallback == null)
            {
                throw new ArgumentNullException(nameof(connectedCallback));
            }

            // A closed listener's slot can be reused, but an open one makes the call throw.
            var listener = _listeners[port];
            if (_listeners[port] != null && !listener.Closed)
            {
                throw new InvalidOperationException("Already listening port.");
            }

            var socket = new Socket(AddressFamily.InterNetworkV6, SocketType.Dgram, ProtocolType.Udp);
            try
            {
                // Setting IPv6Only to 0 makes the socket dual-mode, so IPv4 senders show up as
                // IPv4-mapped IPv6 endpoints.
                socket.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, 0);
                socket.Bind(new IPEndPoint(IPAddress.IPv6Any, port));
            }
            catch (Exception ex)
            {
                Cpdr.Logger.LogError(ex);
                // A failed setup disposes the socket before rethrowing, so the port slot is left
                // unchanged.
                socket.Dispose();
                throw;
            }

            _listeners[port] = new ListenerInfo(acceptCallback, connectedCallback, socket);
            StartReceivingListener(_listeners[port]);
        }

        /// <summary>
        /// Disposing the socket ends the posted receive, which then stops reposting once it sees
        /// OperationAborted or Closed. Channels on this listener get a null socket from their info
        /// and are retired on their next processing.
        /// </summary>
        public static void StopListener(int port)
        {
            var info = _listeners[port];
            if (info == null)
            {
                throw new InvalidOperationException("Was not listening.");
            }

            info.Socket.Dispose();
            info.Close();
        }

        public static MQChannel Connect(IPEndPoint ipEndpoint, long userId, IMQChannelToken token)
        {
            // Client sockets are dual-mode IPv6 like the listener: a pooled args keeps the address
            // size of the socket it last served, and an IPv4-sized one garbles the listener's senders.
            ipEndpoint = new IPEndPoint(ipEndpoint.Address.MapToIPv6(), ipEndpoint.Port);
            var socket = new Socket(ipEndpoint.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
            try
            {
                // DualMode lets the IPv6 socket reach IPv4-mapped endpoints. Binding to port 0
                // takes any free local port.
                socket.DualMode = true;
                if (ipEndpoint.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    socket.Bind(new IPEndPoint(IPAddress.IPv6Any, 0));
                }
                else
                {
                    socket.Bind(new IPEndPoint(IPAddress.Any, 0));
                }
            }
            catch (Exception ex)
            {
                Cpdr.Logger.LogError(ex);
                socket.Dispose();
                throw;
            }

            // The channel id selects the worker. MarkForProcessing and the accept path use the
            // same id-to-worker mapping.
            var channel = MQChannel.Connect(GetNextChannelId(), MQChannelSettings.CreateClientOutbound(),
                userId, token);
            var mInfo = MQChannelInfo.CreateClient(channel, socket, ipEndpoint);
            _workerDatas[channel.Id % _workerDatas.Length].AddNewConenction(mInfo);

            // The receive is posted after the channel is queued to its worker, so incoming data is
            // marked on that same worker.
            StartClientReceving(socket, mInfo);
            return channel;
        }

        private static void StartClientReceving(Socket socket, MQChannelInfo mInfo)
        {
            // The pooled args get the remote endpoint as the address template for ReceiveFrom, and
            // the channel info as the token for the completion.
            var args = MQSocketAsyncEventArgsPool.GetFromPool();
            args.RemoteEndPoint = mInfo.RemoteEndpoint;
            args.Completed += ClientArgsReceived_Completed;
            args.UserToken = mInfo;
            // A false return means the receive completed synchronously, so the completion handler
            // is called directly.
            if (!socket.ReceiveFromAsync(args))
            {
                ClientArgsReceived_Completed(socket, args);
            }
        }

        internal static void MarkForProcessing(MQChannel channel)
        {
            _workerDatas[channel.Id % _workerDatas.Length].MarkForProcessing(channel);
        }

        private static void ClientArgsReceived_Completed(object sender, SocketAsyncEventArgs e)
        {
            // The handler is detached first because the args object may be handed to the channel
            // or reused from the pool.
            e.Completed -= ClientArgsReceived_Completed;

            var channelInfo = (MQChannelInfo)e.UserToken;
            e.UserToken = null;

            // Decided before the args are handed off. Reposting stops when the socket was aborted
            // or the channel info is flagged disposed.
            var shouldCancel = e.SocketError == SocketError.OperationAborted || channelInfo.IsDisposed;
            // Datagrams shorter than 20 bytes, failed receives, and data for a closed channel are
            // dropped and their args returned to the pool. Otherwise the channel takes the args
            // and is marked for processing.
            if (e.SocketError == SocketError.Success
                && e.BytesTransferred >= 20
                && channelInfo.MQChannel.State != MQChannelState.Closed)
            {
                channelInfo.MQChannel.AddReceivedSaea(e);
                MarkForProcessing(channelInfo.MQChannel);
            }
            else
            {
                MQSocketAsyncEventArgsPool.ReturnToPool(e);
            }

            if (!shouldCancel)
            {
                StartClientReceving(channelInfo.Socket, channelInfo);
            }
        }

        private static int GetNextChannelId()
        {
            // Ids start at 1 and increase under the lock, so concurrent Connect and accept calls
            // get distinct ids.
            lock(_channelIdLock)
                return ++_channelId;
        }

        private static void StartReceivingListener(ListenerInfo listener)
        {
            if (listener == null || listener.Closed)
            {
                return;
            }

            var socket = listener.Socket;
            if (socket == null)
            {
                return;
            }

            var args = MQSocketAsyncEventArgsPool.GetFromPool();
            args.Completed += ListenerSocketEventArgs_ReceiveCompleted;
            // The local endpoint serves as the address template. On completion, RemoteEndPoint
            // holds the actual sender.
            args.RemoteEndPoint = listener.LocalEndpoint;
            args.UserToken = listener;
            if (!socket.ReceiveFromAsync(args))
            {
                ListenerSocketEventArgs_ReceiveCompleted(socket, args);
            }
        }

        private static void ListenerSocketEventArgs_ReceiveCompleted(object sender, SocketAsyncEventArgs args)
        {
            args.Completed -= ListenerSocketEventArgs_ReceiveCompleted;

            var socket = (Socket)sender;
            var listener = (ListenerInfo)args.UserToken;
            args.UserToken = null;

            var shouldCancel = args.SocketError == SocketError.OperationAborted || listener.Closed;
            // Failed receives and datagrams under 6 bytes are dropped. Connect requests are queued
            // unless 128 are already waiting, in which case they are dropped too. Other datagrams
            // go to the channel registered for the sender's endpoint, or are dropped if none is
            // registered.
            if (listener != null && args.SocketError == SocketError.Success
                && args.BytesTransferred >= 6)
            {
                if (ConnectMessage.IsConnectionRequest(args))
                {
                    if (_pendingConnectionRequests.Count < 128)
                    {
                        lock (_pendingConnectionRequests)
                        {
                            _pendingConnectionRequests.Enqueue(new PendingConnectionRequest(listener, args));
                        }
                    }
                    else
                    {
                        MQSocketAsyncEventArgsPool.ReturnToPool(args);
                    }
                }
                else
                {
                    var channelInfo = listener.GetChannel((IPEndPoint)args.RemoteEndPoint);
                    if (channelInfo != null)
                    {
                        channelInfo.MQChannel.AddReceivedSaea(args);
                        MarkForProcessing(channelInfo.MQChannel);
                    }
                    else
                    {
                        MQSocketAsyncEventArgsPool.ReturnToPool(args);
                    }
                }
            }
            else
            {
                MQSocketAsyncEventArgsPool.ReturnToPool(args);
            }

            // The listener keeps one receive outstanding until it is aborted or closed.
            if (!shouldCancel)
            {
                StartReceivingListener(listener);
            }
        }

        private static void CheckInitialized()
        {
            if (!Initialized)
            {
                throw new InvalidOperationException("Not initialized.");
            }
        }

        private static void Worker_PendingConnectionRequests()
        {
            while (true)
            {
                try
                {
                    // Polls every 100 ms while the queue is empty.
                    if (!_pendingConnectionRequests.TryDequeue(out var connectionRequest))
                    {
                        Cpdr.Get<IThreading>().Sleep(100);
                    }
                    else
                    {
                        Worker_PendingConnectionRequestsCore(connectionRequest);
                    }
                }
                catch (System.Threading.ThreadAbortException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    // After any exception other than an abort, the loop logs it and continues with
                    // the next request a second later.
                    Cpdr.Get<Logger>().LogError(ex);
                    // After any exception other than an abort, the loop goes on with the next
                    // request a second later.
                    Cpdr.Get<IThreading>().Sleep(1000);
                }
            }
        }

        private static void Worker_PendingConnectionRequestsCore(PendingConnectionRequest connectionRequest)
        {
            // Returns the args to the pool if the listener is closed, if both callbacks are gone,
            // if the user id is long.MinValue, if the endpoint already has a channel, or if the
            // secret is refused.
            if (!connectionRequest.Listener.Closed)
            {
                // The callbacks are read as a pair under the listener's lock, so Close cannot
                // clear one of them partway through.
                connectionRequest.Listener.GetAcceptAndConnectedCallbacks(out var acceptCallback, out var connectedCallback);
                if (acceptCallback != null || connectedCallback != null)
                {
                    var userId = ConnectMessage.GetUserId(connectionRequest.Args);
                    var tokenId = ConnectMessage.GetTokenId(connectionRequest.Args);

                    if (userId != long.MinValue)
                    {
                        var endpoint = (IPEndPoint)connectionRequest.Args.RemoteEndPoint;
                        var channelInfo = connectionRequest.Listener.GetChannel(endpoint);
                        // An endpoint that already has a channel does not get a second one.
                        if (channelInfo == null)
                        {
                            var secret = GetSecret(acceptCallback, userId, tokenId);
                            // A channel is built only if the secret is non-null and the listener
                            // still holds the callbacks read earlier. A listener closed while the
                            // accept callback ran clears its callbacks and fails this check.
                            if (secret != null 
                                && connectionRequest.Listener.AcceptCallback == acceptCallback
                                && connectionRequest.Listener.ConnectedCallback == connectedCallback)
                            {
                                MQChannel channel = MQChannel.Accept(
                                    GetNextChannelId(), 
                                    MQChannelSettings.CreateServerInbound(),
                                    connectionRequest.Args, secret);
                                if(channel == null)
                                {
                                    return;
                                }

                                if (channelInfo != null)
                                {
                                    connectionRequest.Listener.RemoveChannel(endpoint);
                                    channelInfo.MQChannel.Dispose();
                                }

                                // The connected callback runs before the channel is registered
                                // with the listener and its worker.
                                InvokeConnectedCallback(connectedCallback, channel);

                                // Registering with the listener sends later datagrams from this
                                // endpoint to the new channel, and AddNewConenction puts it on its
                                // worker.
                                var cInfo = MQChannelInfo.CreateServer(channel, connectionRequest.Listener, endpoint);
                                connectionRequest.Listener.AddChannel(endpoint, cInfo);

                                _workerDatas[channel.Id % _workerDatas.Length].AddNewConenction(cInfo);
                                return;
                            }
                        }
                    }
                }
            }
            MQSocketAsyncEventArgsPool.ReturnToPool(connectionRequest.Args);
        }

        private static byte[] GetSecret(MQChannelFactoryAcceptChannel acceptCallback, long userId, long tokenId)
        {
            try
            {
                // An accept callback that throws counts as a refusal, so null is returned.
                return acceptCallback(userId, tokenId);
            }
            catch (Exception ex)
            {
                Cpdr.Logger.LogError(ex);
            }

            return null;
        }

        private static void InvokeConnectedCallback(MQChannelFactoryConnected connectedCallback, MQChannel channel)
        {
            try
            {
                // A connected callback that throws is logged and the channel is disposed.
                connectedCallback(channel);
            }
            catch (Exception ex)
            {
                Cpdr.Logger.LogError(ex);
                channel.Dispose();
            }
        }
    }
}
