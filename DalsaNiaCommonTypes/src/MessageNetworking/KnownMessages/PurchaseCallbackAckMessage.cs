/*
 * A typed view over a purchase callback acknowledgement whose content holds the purchase id as a
 * long at offset 0 and an Int32 result at offset 8. Create stamps the purchase-callback-ack type
 * id on a message before wrapping it, while Wrap views a received message as it is. Every property
 * reads or writes the wrapped message directly.
 */
using System;
namespace DalsaNia.CommonTypes.MessageNetworking.KnownMessages
{
    public struct PurchaseCallbackAckMessage
    {
        public IMQMessage Inner { get; private set; }
        public long PurchaseId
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

        public static PurchaseCallbackAckMessage Create(IMQMessage message)
        {
            message.SetType((byte)KnownMessageType.PURCHASE_CALLBACK_ACK);
            return new PurchaseCallbackAckMessage { Inner = message };
        }

        public static PurchaseCallbackAckMessage Wrap(IMQMessage message)
        {
            return new PurchaseCallbackAckMessage { Inner = message };
        }
    }
}
