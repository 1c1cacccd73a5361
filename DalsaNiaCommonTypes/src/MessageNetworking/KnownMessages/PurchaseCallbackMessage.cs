/*
 * A typed view over a purchase callback. The content holds the purchase id as a long at offset 0,
 * the user id as a long at offset 8, the UTF-8 byte length of the product id at offset 16, and the
 * product id bytes from offset 20. Create stamps the purchase-callback type id before wrapping,
 * while Wrap views a received message unchanged.
 */
using System.Linq;
using System.Text;
namespace DalsaNia.CommonTypes.MessageNetworking.KnownMessages
{
    public struct PurchaseCallbackMessage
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
        public long UserId
        {
            get
            {
                return Inner.GetContentLong(8);
            }
            set
            {
                Inner.SetContentLong(8, value);
            }
        }
        public string ProductId
        {
            get
            {
                var productIdBytesCount = Inner.GetContentInt(16);
                return Encoding.UTF8.GetString(Inner.GetContentBytes(20, productIdBytesCount).ToArray());
            }
            // Setting ProductId also sets the content length to 20 plus its UTF-8 byte count; for
            // example, "abc" gives 23. A null value makes Encoding.UTF8.GetBytes throw.
            set
            {
                var productIdBytes = Encoding.UTF8.GetBytes(value);
                Inner.SetContentInt(16, productIdBytes.Length);
                Inner.SetContentBytes(20, productIdBytes);
                Inner.ContentLength = 20 + productIdBytes.Length;
            }
        }

        public static PurchaseCallbackMessage Create(IMQMessage message)
        {
            message.SetType((byte)KnownMessageType.PURCHASE_CALLBACK);
            return new PurchaseCallbackMessage { Inner = message };
        }

        public static PurchaseCallbackMessage Wrap(IMQMessage message)
        {
            return new PurchaseCallbackMessage { Inner = message };
        }
    }
}
