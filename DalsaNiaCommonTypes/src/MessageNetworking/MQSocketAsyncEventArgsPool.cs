/*
 * Keeps one static pool of SocketAsyncEventArgs shared by all callers; each instance gets its own
 * BufferSize-byte buffer and is handed out by GetFromPool and reset by ReturnToPool before reuse.
 */
using System.Net.Sockets;
using DalsaNia.CommonTypes.ConcurrentCollections;

namespace DalsaNia.CommonTypes.MessageNetworking
{
    internal class MQSocketAsyncEventArgsPool
    {
        public const int BufferSize = 508; //mss - 20(ipv4 headeer) - 8(udp header)

        private static ObjectPool<SocketAsyncEventArgs> _pool = new ObjectPool<SocketAsyncEventArgs>(() => CreateNew()); 

        public static void Initialize(int startPoolSize)
        {
            if (startPoolSize < 0)
            {
                throw new System.ArgumentException();
            }

            _pool.InitializeWithCount(startPoolSize);
        }

        public static SocketAsyncEventArgs GetFromPool()
        {
            return _pool.GetFromPool();
        }

        public static void ReturnToPool(SocketAsyncEventArgs saea)
        {
            // Resets the count to BufferSize at the current offset, so a caller that shrank the
            // window for a shorter send passes on the full buffer.
            saea.SetBuffer(saea.Offset, BufferSize);
            _pool.ReturnToPool(saea);
        }

        private static SocketAsyncEventArgs CreateNew()
        {
            var args = new SocketAsyncEventArgs();
            args.SetBuffer(new byte[BufferSize], 0, BufferSize);
            return args;
        }
    }
}
