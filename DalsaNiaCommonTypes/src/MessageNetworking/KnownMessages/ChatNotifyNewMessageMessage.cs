/*
 * A typed view over a notification of new chat messages. The content holds the channel id as a
 * long at offset 0, an Int32 item count at offset 8, and serialized ChatMessageDto entries from
 * offset 12. Create sets the type id before wrapping, while Wrap views a received message
 * unchanged.
 */
using System.Collections.Generic;
namespace DalsaNia.CommonTypes.MessageNetworking.KnownMessages
{
    public struct ChatNotifyNewMessageMessage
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

        public IEnumerable<ChatMessageDto> Messages
        {
            get
            {
                int count = Inner.GetContentInt(8);
                // The getter is lazy: the reader opens on the first enumeration and is disposed
                // when enumeration finishes or the enumerator is disposed early. Each pass rereads
                // the current content.
                using (var r = MQMessageReader.Create(Inner, 12))
                {
                    for (int i = 0; i < count; i++)
                    {
                        yield return ChatMessageDto.Deserialize(r);
                    }
                }
            }
            set
            {
                int index = 0;
                using (var w = MQMessageWriter.Create(Inner, 12))
                {
                    foreach (var item in value)
                    {
                        item.Serialize(w);
                        index++;
                    }
                    // After the last item the content length becomes the writer's offset, so it
                    // covers exactly the serialized entries.
                    Inner.ContentLength = w.Offset;
                }
                // The count is written only after serialization, because the value is enumerated
                // once and the number of items is known only at the end.
                Inner.SetContentInt(8, index);
            }
        }

        public static ChatNotifyNewMessageMessage Create(IMQMessage message)
        {
            message.SetType((byte)KnownMessageType.CHAT_NOTIFY_NEW_MESSAGE);
            return new ChatNotifyNewMessageMessage { Inner = message };
        }

        public static ChatNotifyNewMessageMessage Wrap(IMQMessage message)
        {
            return new ChatNotifyNewMessageMessage { Inner = message };
        }
    }
}
