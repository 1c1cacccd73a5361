/*
 * Holds the bookkeeping types shared by the channel factory and the worker loops. These are
 * listener state with an endpoint-to-channel table, per-channel socket and endpoint info, channel
 * rate and queue limits, and a helper that disposes while swallowing exceptions. A server
 * channel's info has no socket of its own and reads it through its listener, so closing a listener
 * cuts off every channel on it at once. ListenerInfo guards its callbacks and its channel table
 * with separate locks, because receive completions, the connect-request thread and the worker
 * loops all use them.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace DalsaNia.CommonTypes.MessageNetworking
{
    internal class DisposableHelper
    {
        /// <summary>
        /// Returns true for null or a dispose that completes, and false if Dispose throws.
        /// </summary>
        public static bool SafeDispose(IDisposable disposable)
        {
            if (disposable == null) return true;
            try
            {
                disposable.Dispose();
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }

        }
    }

    class ListenerInfo
    {
        /// <summary>
        /// Guards the callbacks and Socket together, so GetAcceptAndConnectedCallbacks always
        /// returns a matching pair.
        /// </summary>
        object _lock = new object();

        public MQChannelFactoryAcceptChannel AcceptCallback
        {
            get;
            private set;
        }
        public MQChannelFactoryConnected ConnectedCallback
        {
            get;
            private set;
        }

        public Socket Socket
        {
            get;
            private set;
        }

        public IPEndPoint LocalEndpoint
        {
            get;
            private set;
        }

        public int ChannelCount { get { return _channels.Count; } }

        public bool Closed
        {
            get;
            private set;
        }

        Dictionary<IPEndPoint, MQChannelInfo> _channels = new Dictionary<IPEndPoint, MQChannelInfo>();

        public ListenerInfo(MQChannelFactoryAcceptChannel acceptCallback, MQChannelFactoryConnected connectedCallback, Socket socketAccept)
        {
            this.AcceptCallback = acceptCallback;
            this.ConnectedCallback = connectedCallback;
            this.Socket = socketAccept;
            // Read once here, so the socket must already be bound. Receives use it as their
            // address template.
            this.LocalEndpoint = (IPEndPoint)socketAccept.LocalEndPoint;
        }

        public void GetAcceptAndConnectedCallbacks(out MQChannelFactoryAcceptChannel acceptCallback,
            out MQChannelFactoryConnected connectedCallback)
        {
            lock (_lock)
            {
                acceptCallback = this.AcceptCallback;
                connectedCallback = this.ConnectedCallback;
            }
        }

        public void Close()
        {
            // Closed is set before the lock so readers checking it back off early. This method
            // does not dispose the socket.
            this.Closed = true;
            lock (_lock)
            {
                this.Socket = null;
                this.AcceptCallback = null;
                this.ConnectedCallback = null;
            }
        }

        /// <summary>
        /// Returns null for an endpoint with no registered channel.
        /// </summary>
        public MQChannelInfo GetChannel(IPEndPoint remoteEndpoint)
        {
            MQChannelInfo toReturn;
            lock (_channels)
            {
                _channels.TryGetValue(remoteEndpoint, out toReturn);
            }
            return toReturn;
        }

        public void RemoveChannel(IPEndPoint remoteEndpoint)
        {
            lock (_channels)
            {
                _channels.Remove(remoteEndpoint);
            }
        }

        /// <summary>
        /// Add throws on a duplicate endpoint. The connect-request path checks GetChannel first.
        /// </summary>
        public void AddChannel(IPEndPoint remoteEndpoint, MQChannelInfo channelInfo)
        {
            lock (_channels)
            {
                _channels.Add(remoteEndpoint, channelInfo);
            }
        }
    }

    class MQChannelInfo
    {
        /// <summary>
        /// Used only by client infos. Server infos read their socket through Listener.
        /// </summary>
        Socket _socket;

        public MQChannel MQChannel
        {
            get;
            private set;
        }

        public bool IsServer
        {
            get;
            private set;
        }

        public ListenerInfo Listener
        {
            get;
            private set;
        }

        public IPEndPoint RemoteEndpoint
        {
            get;
            private set;
        }
       

        /// <summary>
        /// Set when the client socket is disposed on retirement or when a send finds the socket
        /// disposed. The client receive completion reads it to stop reposting.
        /// </summary>
        public bool IsDisposed { get; set; }
        /// <summary>
        /// Written by ProcessChannel after each run. Its default value makes a new channel eligible
        /// for the first idle sweep.
        /// </summary>
        public DateTime LastProcessCalledAt;

        public System.Net.Sockets.Socket Socket
        {
            get
            {
                // For a server channel, this returns null if there is no listener or the listener
                // has been closed, and the worker then retires the channel.
                if (IsServer)
                {
                    var listener = this.Listener;
                    if (listener == null) return null;
                    return listener.Socket;
                }
                else
                {
                    return _socket;
                }

            }
        }

        private MQChannelInfo()
        {
        }

        public static MQChannelInfo CreateServer(MQChannel mqChannel, ListenerInfo listener, IPEndPoint remoteEndpoint)
        {
            return new MQChannelInfo()
            {
                MQChannel = mqChannel,
                Listener = listener,
                RemoteEndpoint = remoteEndpoint,
                IsServer = true
            };
        }

        /// <summary>
        /// IsServer stays false and Listener stays null, so Socket returns the channel's own
        /// socket.
        /// </summary>
        public static MQChannelInfo CreateClient(MQChannel mqChannel, Socket socket, IPEndPoint remoteEndpoint)
        {
            return new MQChannelInfo()
            {
                _socket = socket,
                RemoteEndpoint = remoteEndpoint,
                MQChannel = mqChannel
            };
        }
    }

    public struct MQChannelSettings
    {
        public int MaxInboundKBPerSecond;
        public int MaxSendQueuePackages;

        /// <summary>
        /// Both limits must be at least 1.
        /// </summary>
        public void ValidateAndThrow()
        {
            if (MaxInboundKBPerSecond <= 0)
                throw new InvalidOperationException(string.Format("MaxInboundKBPerSecond range is [1,int.MaxValue]. Current: {0}.", MaxInboundKBPerSecond));
            if (MaxSendQueuePackages <= 0)
                throw new InvalidOperationException(string.Format("MaxSendQueuePackages range is [1,int.MaxValue]. Current: {0}.", MaxSendQueuePackages));
        }

        public static MQChannelSettings CreateServerInbound()
        {
            return new MQChannelSettings
            {
                MaxInboundKBPerSecond = 1024 * 10,
                MaxSendQueuePackages = 100,
            };
        }

        public static MQChannelSettings CreateClientOutbound()
        {
            return new MQChannelSettings()
            {
                MaxInboundKBPerSecond = int.MaxValue,
                MaxSendQueuePackages = 100,
            };
        }
    }

    public static class MQGlobalSettings
    {
        public static TimeSpan ConnectingTimeout = TimeSpan.FromSeconds(10);

        public static TimeSpan ReceiveTimeout = TimeSpan.FromSeconds(10);
    }
}
