/*
 * A typed view over message content that holds a callback id as a long at offset 0 and an Int32
 * result at offset 8. Create stamps the advertisement-callback-ack type id on a message before
 * wrapping it, while Wrap views a received message as it is. Every property reads or writes the
 * wrapped message directly, so copies of the struct share that message.
 */
using System;
namespace DalsaNia.CommonTypes.MessageNetworking.KnownMessages
{
    public struct AdvertisementCallbackAckMessage
    {
        public IMQMessage Inner { get; private set; }
        public long CallbackId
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
        public Int32 Result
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

        public static AdvertisementCallbackAckMessage Create(IMQMessage message)
        {
            message.SetType((byte)KnownMessageType.ADVERTISEMENT_CALLBACK_ACK);
            return new AdvertisementCallbackAckMessage { Inner = message };
        }

        public static AdvertisementCallbackAckMessage Wrap(IMQMessage message)
        {
            return new AdvertisementCallbackAckMessage { Inner = message };
        }
    }
}
