/*
 * A typed view over a chat message being added. The content holds the channel id as a long at
 * offset 0, a local id as an Int32 at offset 8, the UTF-8 byte length of the text at offset 12,
 * and the text bytes from offset 16. Create sets the type id before wrapping, while Wrap views a
 * received message unchanged.
 */
using System;
using System.Linq;
using System.Text;
namespace DalsaNia.CommonTypes.MessageNetworking.KnownMessages
{
    public struct ChatAddMessageMessage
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
        public Int32 LocalId
        {
            get
            {
                return Inner.GetContentInt(8);
            }
            set
            {
                Inner.SetContentInt(8, value);
            }
        }
        public String Text
        {
            get
            {
                // Decodes exactly the byte count stored at offset 12, so a stored length of 0
                // gives an empty string.
                var textBytesCount = Inner.GetContentInt(12);
                return Encoding.UTF8.GetString(Inner.GetContentBytes(16, textBytesCount).ToArray());
            }
            // Writes the length, the bytes and the content length together, so setting Text fixes
            // the message size. For example, "héllo" takes 6 UTF-8 bytes and gives a content
            // length of 22. A null value makes Encoding.UTF8.GetBytes throw.
            set
            {
                var textBytes = Encoding.UTF8.GetBytes(value);
                Inner.SetContentInt(12, textBytes.Length);
                Inner.SetContentBytes(16, textBytes);
                Inner.ContentLength = 16 + textBytes.Length;
            }
        }

        public static ChatAddMessageMessage Create(IMQMessage message)
        {
            message.SetType((byte)KnownMessageType.CHAT_ADD_MESSAGE);
            return new ChatAddMessageMessage { Inner = message };
        }

        public static ChatAddMessageMessage Wrap(IMQMessage message)
        {
            return new ChatAddMessageMessage { Inner = message };
        }
    }
}
