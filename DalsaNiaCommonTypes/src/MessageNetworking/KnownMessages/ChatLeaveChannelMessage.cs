/*
 * A typed view over a leave-channel request whose content holds only the channel id, as a long at
 * offset 0. Create stamps the leave-channel type id on the message before wrapping it, while Wrap
 * views a received message without changing it.
 */
namespace DalsaNia.CommonTypes.MessageNetworking.KnownMessages
{
    public struct ChatLeaveChannelMessage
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

        public static ChatLeaveChannelMessage Create(IMQMessage message)
        {
            message.SetType((byte)KnownMessageType.CHAT_LEAVE_CHANNEL);
            return new ChatLeaveChannelMessage { Inner = message };
        }

        public static ChatLeaveChannelMessage Wrap(IMQMessage message)
        {
            return new ChatLeaveChannelMessage { Inner = message };
        }
    }
}
