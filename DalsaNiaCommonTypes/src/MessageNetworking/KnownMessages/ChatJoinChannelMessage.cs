/*
 * A typed view over a join-channel request: the channel id as a long at offset 0 and a
 * with-history flag in byte 8. Create stamps the join-channel type id before wrapping, and Wrap
 * views a received message as it is.
 */
namespace DalsaNia.CommonTypes.MessageNetworking.KnownMessages
{
    public struct ChatJoinChannelMessage
    {
        public IMQMessage Inner { get; private set; }
        public long ChannelId
        {
            get
            {
                return Inner.GetContentLong(0);
            }
            set
            {
                Inner.SetContentLong(0, value);
            }
        }
        public bool WithHistory
        {
            get
            {
                // Any nonzero byte reads as true, while the setter only ever writes 0x01 or 0x00.
                return Inner.GetContentByte(8) > 0x00;
            }
            set
            {
                Inner.SetContentByte(8, value ? (byte)0x01 : (byte)0x00);
            }
        }

        public static ChatJoinChannelMessage Create(IMQMessage message)
        {
            message.SetType((byte)KnownMessageType.CHAT_JOIN_CHANNEL);
            return new ChatJoinChannelMessage { Inner = message };
        }

        public static ChatJoinChannelMessage Wrap(IMQMessage message)
        {
            return new ChatJoinChannelMessage { Inner = message };
        }
    }
}
