/*
 * Create stamps a message with the CHAT_ADD_MESSAGE_ACK type and then wraps it, while Wrap only
 * wraps a message already received. Each property reads or writes its fixed slot of the wrapped
 * content directly, so the struct caches nothing.
 */
using System;
namespace DalsaNia.CommonTypes.MessageNetworking.KnownMessages
{
    /// <summary>
    /// View over an IMQMessage: local id (4 bytes at 0), server id (8 bytes at 4), creation time as
    /// UTC ticks (8 bytes at 12).
    /// </summary>
    public struct ChatAddMessageAckMessage
    {
        public IMQMessage Inner { get; private set; }
        public Int32 LocalId
        {
            get
            {
                return Inner.GetContentInt(0);
            }
            set
            {
                Inner.SetContentInt(0, value);
            }
        }
        public long Id
        {
            get
            {
                return Inner.GetContentLong(4);
            }
            set
            {
                Inner.SetContentLong(4, value);
            }
        }
        public DateTime CreatedAt
        {
            get
            {
                return new DateTime(Inner.GetContentLong(12), DateTimeKind.Utc);
            }
            set
            {
                // Local times are converted to UTC before storing, which matches the getter's UTC
                // kind.
                Inner.SetContentLong(12, value.ToUniversalTime().Ticks);
            }
        }

        public static ChatAddMessageAckMessage Create(IMQMessage message)
        {
            message.SetType((byte)KnownMessageType.CHAT_ADD_MESSAGE_ACK);
            // The struct holds only the reference, so copies of it share one message.
            return new ChatAddMessageAckMessage { Inner = message };
        }

        public static ChatAddMessageAckMessage Wrap(IMQMessage message)
        {
            return new ChatAddMessageAckMessage { Inner = message };
        }
    }
}
