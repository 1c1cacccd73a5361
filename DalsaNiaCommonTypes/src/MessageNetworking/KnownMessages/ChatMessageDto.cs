/*
 * Serialize and Deserialize walk the same field order through the running offset of the writer and
 * reader, so the two must change together. The text is preceded by its UTF-8 byte count, not its
 * character count. The reader takes exactly that many bytes so that the next field starts after
 * the text.
 */
using System;
using System.Linq;
using System.Text;
namespace DalsaNia.CommonTypes.MessageNetworking.KnownMessages
{
    /// <summary>
    /// One chat line as written in a message: id 8, creator 8, UTC ticks 8, text byte count 4, UTF-8
    /// text.
    /// </summary>
    public class ChatMessageDto
    {
        public long Id { get; private set; }
        public long Creator { get; private set; }
        public string Text { get; private set; }
        public DateTime CreatedAt { get; private set; }

        public ChatMessageDto(long id, long creator, string text, DateTime createdAt)
        {
            Id = id;
            Creator = creator;
            Text = text;
            CreatedAt = createdAt;
        }

        public static ChatMessageDto Deserialize(MQMessageReader reader)
        {
            var id = reader.ReadLong();
            var creator = reader.ReadLong();
            // The ticks are read as UTC, matching the conversion in Serialize.
            var createdAt = new DateTime(reader.ReadLong(), DateTimeKind.Utc);
            var textBytesCount = reader.ReadInt();
            var text = Encoding.UTF8.GetString(reader.Message.GetContentBytes(reader.Offset, textBytesCount).ToArray());
            // Reading bytes directly from the message does not move the offset, hence the explicit
            // skip.
            reader.Skip(textBytesCount);
            return new ChatMessageDto(id, creator, text, createdAt);
        }

        public void Serialize(MQMessageWriter writer)
        {
            var textBytes = Encoding.UTF8.GetBytes(Text);
            writer.Write(Id);
            writer.Write(Creator);
            writer.Write(CreatedAt.ToUniversalTime().Ticks);
            writer.Write(textBytes.Length);
            writer.Message.SetContentBytes(writer.Offset, textBytes);
            writer.Skip(textBytes.Length);
        }
    }
}
