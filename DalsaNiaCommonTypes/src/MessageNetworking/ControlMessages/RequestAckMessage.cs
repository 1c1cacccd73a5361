/*
 * Encodes and decodes the control message that lists package ids for which an acknowledgement is
 * requested. The content holds only the ids, three bytes each with no count prefix, so the number
 * of ids is the content length divided by 3. GetNetworkPackage writes the list into a new control
 * message. Get accepts any length that is a multiple of 3, including zero, and hands out a pooled
 * wrapper whose RequestedPackageIds decodes the ids lazily on each enumeration. Dispose clears the
 * wrapper and returns it to the pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace DalsaNia.CommonTypes.MessageNetworking.ControlMessages
{
    class RequestAckMessage : IDisposable
    {
        static ObjectPool<RequestAckMessage> _pool = new ObjectPool<RequestAckMessage>(
            () => { return new RequestAckMessage(); });

        IMQMessage _message;

        public IEnumerable<int> RequestedPackageIds
        {
            get
            {
                int res = 0;

                int j = 0;
                // Bytes are folded three per id, most significant first. For example, 00 01 00 00
                // 00 05 yields 256 and then 5, and empty content yields nothing.
                foreach (var b in _message.GetContentBytes())
                {
                    res += b;

                    if ((++j) % 3 == 0)
                    {
                        yield return res;

                        res = 0;
                    }
                    else
                    {
                        res <<= 8;
                    }
                }
            }
        }

        private RequestAckMessage()
        {
        }

        public static NetworkPackage GetNetworkPackage(IList<int> toRequestAck)
        {
            using (var c = MQMessageContainer.Get())
            {
                // Three bytes per id: 4 ids give 12 bytes, and an empty list gives 0 content
                // bytes.
                var contentLength = toRequestAck.Count * 3;

                if (MQMessage.MaxSinglePartMessageContentSize < contentLength)
                {
                    throw new Exception("Implementation error.");
                }

                using (var m = c.AddControl(contentLength))
                {
                    m.SetType((byte)ControlMessageType.REQUEST_ACK, 0);

                    int offset = 0;
                    for (var i = 0; i < toRequestAck.Count; i++)
                    {
                        m.SetContentBytes(offset, ByteArrayHelper.Int2Bytes3(toRequestAck[i]));

                        offset += 3;
                    }
                }

                return c.GetSinglePartNetworkPackagesAndClear().First();
            }
        }

        public static RequestAckMessage Get(IMQMessage message)
        {
            if (message.ContentLength % 3 != 0)
            {
                return null;
            }
            else
            {
                var res = _pool.GetFromPool();
                res._message = message;
                return res;
            }
        }

        public void Dispose()
        {
            _message = null;

            _pool.ReturnToPool(this);
        }
    }
}
