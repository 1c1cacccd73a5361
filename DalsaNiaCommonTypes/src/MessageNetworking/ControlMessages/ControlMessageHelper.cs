/*
 * Turns a received control message into its typed wrapper by dispatching on the message's type id
 * to the matching Get factory.
 */
namespace DalsaNia.CommonTypes.MessageNetworking.ControlMessages
{
    class ControlMessageHelper
    {
        /// <summary>
        /// Returns default(T), which is null for reference types, when the type id is not one of
        /// the six handled or the factory rejects the content. Otherwise it casts, so T must match
        /// the wrapper for the message's type id or the cast throws InvalidCastException. Pooled
        /// wrappers go back to their pool only when the caller disposes them.
        /// </summary>
        public static T GetSinglePart<T>(IMQMessage message)
        {
            object res = null;

            switch (message.TypeId)
            {
                case (byte)ControlMessageType.CONNECT:
                    res = ConnectMessage.Get(message);
                    break;

                case (byte)ControlMessageType.CONNECT_ACK:
                    res = ConnectAckMessage.Get(message);
                    break;

                case (byte)ControlMessageType.PACKAGE_RECEIVED_ACK:
                    res = PackageReceivedAckMessage.Get(message);
                    break;

                case (byte)ControlMessageType.PING:
                    res = PingMessage.Get(message);
                    break;

                case (byte)ControlMessageType.REQUEST_ACK:
                    res = RequestAckMessage.Get(message);
                    break;

                case (byte)ControlMessageType.CLOSE:
                    res = CloseMessage.Get(message);
                    break;
            }

            if (res == null)
            {
                return default(T);
            }
            else
            {
                return (T)res;
            }
        }
    }
}
