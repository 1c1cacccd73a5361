/*
 * Builds and parses the 13-byte ping control message: byte 0 holds a reply-required flag in bit 7,
 * bytes 1 to 4 a ping id, and bytes 5 to 12 the UTC tick count taken when the package was built.
 * Get checks the length and the tick range before handing out a pooled wrapper. Dispose clears the
 * wrapper and puts it back in the pool.
 */
using System;
using System.Linq;
namespace DalsaNia.CommonTypes.MessageNetworking.ControlMessages
{
    class PingMessage : IDisposable
    {
        static ObjectPool<PingMessage> _pool = new ObjectPool<PingMessage>(
            () => { return new PingMessage(); });

        const int _contentBytes = 13;

        IMQMessage _message;

        public bool ReplyRequired
        {
            get
            {
                // Only bit 7 is tested; any other bits in byte 0 are ignored.
                return (_message.GetContentByte(0) & (1 << 7)) > 0;
            }
        }

        public int PingId
        {
            get
            {
                return _message.GetContentInt(1);
            }
        }

        public DateTime CreatedAt
        {
            get
            {
                // Get has already checked that the ticks lie in DateTime's range, so this
                // constructor does not throw for a wrapper obtained from Get.
                return new DateTime(_message.GetContentLong(5), DateTimeKind.Utc);
            }
        }

        private PingMessage()
        {
        }

        public static NetworkPackage GetNetworkPackage(bool replyRequired, int pingId)
        {
            using (var c = MQMessageContainer.Get())
            {
                using (var m = c.AddControl(_contentBytes))
                {
                    m.SetType((byte)ControlMessageType.PING, 0);

                    m.SetContentByte(0, (byte)(replyRequired ? (1 << 7) : 0));
                    m.SetContentInt(1, pingId);
                    // Stamped with the current UTC ticks at the time the package is built.
                    m.SetContentLong(5, DateTime.UtcNow.Ticks);
                }

                return c.GetSinglePartNetworkPackagesAndClear().First();
            }
        }

        public static PingMessage Get(IMQMessage message)
        {
            if (message.ContentLength != _contentBytes)
            {
                return null;
            }

            var ticks = message.GetContentLong(5);

            // Rejects tick values that DateTime cannot represent, such as any negative value,
            // because DateTime.MinValue.Ticks is 0.
            if (ticks < DateTime.MinValue.Ticks ||
                DateTime.MaxValue.Ticks < ticks)
            {
                return null;
            }

            var res = _pool.GetFromPool();
            res._message = message;
            return res;
        }

        public void Dispose()
        {
            _message = null;

            _pool.ReturnToPool(this);
        }
    }
}
