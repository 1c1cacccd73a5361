/*
 * Pairs a listener with the socket event arguments of a connection request; both are fixed at
 * construction.
 */
using System.Net.Sockets;

namespace DalsaNia.CommonTypes.MessageNetworking
{
    internal class PendingConnectionRequest
    {
        public ListenerInfo Listener { get; private set; }
        public SocketAsyncEventArgs Args { get; private set; }

        public PendingConnectionRequest(ListenerInfo listener, SocketAsyncEventArgs args)
        {
            Listener = listener;
            Args = args;
        }
    }
}
