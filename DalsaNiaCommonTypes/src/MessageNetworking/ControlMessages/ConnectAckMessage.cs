/*
 * Builds and parses the 17-byte control message that answers a connect request: byte 0 is a result
 * code and bytes 1 to 16 carry a counter replay value. GetNetworkPackage writes both into a new
 * control message and returns the package made from it. Get returns null for any other content
 * length, and otherwise a wrapper whose properties read the bytes on demand. Instances are not
 * pooled, and Dispose does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace DalsaNia.CommonTypes.MessageNetworking.ControlMessages
{
    class ConnectAckMessage : IDisposable
    {
        const int ContentInBytes = 17;

        IMQMessage _message;

        public byte Result
        {
            get
            {
                return _message.GetContentByte(0);
            }
        }

        public IEnumerable<byte> CounterReplayValue
        {
            get
            {
                // Bytes 1 to 16 are read lazily, and the length check in Get ensures that all 16
                // exist.
                return _message.GetContentBytes(1, 16);
            }
        }

        private ConnectAckMessage(IMQMessage message)
        {
            _message = message;
        }

        public static NetworkPackage GetNetworkPackage(byte result, byte[] serverCounterReplayVlaue)
        {
            using (var c = MQMessageContainer.Get())
            {
                using (var m = c.AddControl(ContentInBytes))
                {
                    m.SetType((byte)ControlMessageType.CONNECT_ACK, 0);

                    m.SetContentByte(0, result);
                    m.SetContentBytes(1, serverCounterReplayVlaue);
                }

                return c.GetSinglePartNetworkPackagesAndClear().First();
            }
        }

        public static ConnectAckMessage Get(IMQMessage message)
        {
            if (message.ContentLength != ContentInBytes)
            {
                return null;
            }
            else
            {
                return new ConnectAckMessage(message);
            }
        }

        public void Dispose()
        {
        }
    }
}
