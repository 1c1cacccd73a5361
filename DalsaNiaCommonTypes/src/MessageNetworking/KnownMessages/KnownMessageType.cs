namespace DalsaNia.CommonTypes.MessageNetworking.KnownMessages
{
    /// <summary>
    /// All on subchannel 1; 242 and 243 are fixed by the client chat, 254 and 255 are Rrmq replies.
    /// </summary>
    public enum KnownMessageType : byte
    {
        CHAT_JOIN_CHANNEL = 240,
        CHAT_LEAVE_CHANNEL = 241,
        CHAT_NOTIFY_NEW_MESSAGE = 242,
        CHAT_ADD_MESSAGE_ACK = 243,
        CHAT_ADD_MESSAGE = 244,
        PURCHASE_CALLBACK = 245,
        PURCHASE_CALLBACK_ACK = 246,
        ADVERTISEMENT_CALLBACK_ACK = 247,
    }
}
