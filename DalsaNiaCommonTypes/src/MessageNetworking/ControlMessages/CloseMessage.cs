/*
 * Builds and parses the one-byte control message that carries a close reason. GetNetworkPackage
 * writes the reason into a new control message in a pooled container and returns the network
 * package made from it. Get wraps a received message, returning null unless its content is exactly
 * one byte, and Result reads that byte back on demand.
 */
using System.Linq;
namespace DalsaNia.CommonTypes.MessageNetworking.ControlMessages
{
    class CloseMessage
    {
        const int _contentBytes = 1;

        IMQMessage _message;

        /// <summary>
        /// Returns the reason for that that the connection was/shall be closed.
        /// </summary>
        public byte Result
        {
            get
            {
                return _message.GetContentByte(0);
            }
        }

        private CloseMessage(IMQMessage message)
        {
            _message = message;
        }

        public static NetworkPackage GetNetworkPackage(byte reason)
        {
            using (var c = MQMessageContainer.Get())
            {
                using (var m = c.AddControl(_contentBytes))
                {
                    m.SetType((byte)ControlMessageType.CLOSE, 0);
                    m.SetContentByte(0, reason);
                }
                // The message's using block has already ended here, so the reason byte is written
                // before the container is turned into packages.
                return c.GetSinglePartNetworkPackagesAndClear().First();
            }
        }

        public static CloseMessage Get(IMQMessage message)
        {
            if (message.ContentLength != _contentBytes)
            {
                return null;
            }
            else
            {
                return new CloseMessage(message);
            }
        }
    }
}
