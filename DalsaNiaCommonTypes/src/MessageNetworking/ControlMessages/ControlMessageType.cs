/*
 * Byte-sized type ids of the connection control messages.
 */
namespace DalsaNia.CommonTypes.MessageNetworking.ControlMessages
{
    internal enum ControlMessageType : byte
    {
        CONNECT = 0,
        CONNECT_ACK = 1,
        CLOSE = 2,
        PING = 3,
        REQUEST_ACK = 4,
        PACKAGE_RECEIVED_ACK = 5,
    }
}
