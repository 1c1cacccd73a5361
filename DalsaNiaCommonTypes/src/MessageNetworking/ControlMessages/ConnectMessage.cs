using System;
using System.Linq;
using System.Net.Sockets;
namespace DalsaNia.CommonTypes.MessageNetworking.ControlMessages
{
    /// <summary>
    /// Connect request of 36 bytes: the client's 16-byte counter replay value, user id (8 bytes at
    /// 16), token id (8 bytes at 24) and version (4 bytes at 32). It is the only message of a
    /// control package, in short form, so in the datagram the content starts at 6.
    /// </summary>
    class ConnectMessage : IDisposable
    {
        const int ContentInBytes = 36;
        const int DatagramContentOffset = NetworkPackage.SinglePartHeaderSize + MQMessage.SmallMessageHeaderSize;

        IMQMessage _message;

        public byte[] CounterReplayValue
        {
            get
            {
                return _message.GetContentBytes(0, 16).ToArray();
            }
        }

        public long UserId
        {
            get
            {
                return _message.GetContentLong(16);
            }
        }

        private ConnectMessage(IMQMessage message)
        {
            _message = message;
        }

        public static NetworkPackage GetNetworkPackage(byte[] counterReplayValue, long userId, int version, long tokenId)
        {
            using (var c = MQMessageContainer.Get())
            {
                using (var m = c.AddControl(ContentInBytes))
                {
                    m.SetType((byte)ControlMessageType.CONNECT, 0);
                    m.SetContentBytes(0, counterReplayValue);
                    m.SetContentLong(16, userId);
                    m.SetContentLong(24, tokenId);
                    m.SetContentInt(32, version);
                }

                return c.GetSinglePartNetworkPackagesAndClear().First();
            }
        }

        public static ConnectMessage Get(IMQMessage message)
        {
            if (message.ContentLength != ContentInBytes)
            {
                return null;
            }
            else
            {
                return new ConnectMessage(message);
            }
        }

        /// <summary>
        /// Checks the raw datagram: control flag only, then a CONNECT of the right length, then the
        /// HMAC.
        /// </summary>
        public static bool IsConnectionRequest(SocketAsyncEventArgs args)
        {
            var buffer = args.Buffer;
            return args.BytesTransferred == DatagramContentOffset + ContentInBytes + NetworkPackage.HmacSize
                && buffer[args.Offset] == 0x20
                && buffer[args.Offset + 4] == (byte)ControlMessageType.CONNECT
                && buffer[args.Offset + 5] == MQMessage.SmallMessageHeaderSize + ContentInBytes;
        }

        /// <summary>
        /// long.MinValue when the datagram is not a connection request.
        /// </summary>
        public static long GetUserId(SocketAsyncEventArgs args)
        {
            return IsConnectionRequest(args) ? ByteArrayHelper.GetLong(args.Buffer, args.Offset + DatagramContentOffset + 16) : long.MinValue;
        }

        public static long GetTokenId(SocketAsyncEventArgs args)
        {
            return IsConnectionRequest(args) ? ByteArrayHelper.GetLong(args.Buffer, args.Offset + DatagramContentOffset + 24) : long.MinValue;
        }

        /// <summary>
        /// Not pooled, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
