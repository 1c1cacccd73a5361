/*
 * Encodes and decodes the acknowledgement that lists which packages arrived and which did not. The
 * content is a count byte followed by that many 3-byte ids, then a second count byte and its
 * 3-byte ids. GetNetworkPackage writes this layout into a new control message. Get validates a
 * received message against the layout and hands out a pooled wrapper, whose two properties decode
 * the lists lazily each time they are enumerated. Dispose clears the wrapped message and returns
 * the wrapper to the shared pool, so the wrapper must not be used afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace DalsaNia.CommonTypes.MessageNetworking.ControlMessages
{
    class PackageReceivedAckMessage : IDisposable
    {
        /// <summary>
        /// A static pool shared by all instances: Get takes wrappers from it and Dispose puts them
        /// back.
        /// </summary>
        static ObjectPool<PackageReceivedAckMessage> _pool = new ObjectPool<PackageReceivedAckMessage>(
            () => { return new PackageReceivedAckMessage(); });

        IMQMessage _message;

        public IEnumerable<int> ReceivedPackageIds
        {
            get
            {
                var countReceived = _message.GetContentByte(0);

                int received = 0;

                int j = 0;
                // Each byte is added and then shifted left by 8 until three have been read, so the
                // first byte is the most significant. For example, the bytes 00 01 02 yield (1 <<
                // 8) + 2 = 258.
                foreach (var b in _message.GetContentBytes(1, countReceived * 3))
                {
                    received += b;

                    if ((++j) % 3 == 0)
                    {
                        yield return received;

                        received = 0;
                    }
                    else
                    {
                        received <<= 8;
                    }
                }
            }
        }

        public IEnumerable<int> NotReceivedPackageIds
        {
            get
            {
                var countReceived = _message.GetContentByte(0);

                // The not-received count byte sits right after the received ids. With 2 received
                // ids it is at 1 + 6 = 7.
                var countNotReceivedIndex = 1 + countReceived * 3;
                var countNotReceived = _message.GetContentByte(countNotReceivedIndex);

                int notReceived = 0;

                int j = 0;
                foreach (var b in _message.GetContentBytes(countNotReceivedIndex + 1, countNotReceived * 3))
                {
                    notReceived += b;

                    if ((++j) % 3 == 0)
                    {
                        yield return notReceived;

                        notReceived = 0;
                    }
                    else
                    {
                        notReceived <<= 8;
                    }
                }
            }
        }

        private PackageReceivedAckMessage()
        {
        }

        public static NetworkPackage GetNetworkPackage(IList<int> receivedPackages, IList<int> notReceivedPackages)
        {
            using (var c = MQMessageContainer.Get())
            {
                // Each list takes one count byte plus 3 bytes per id. For example, 2 received ids
                // and 1 missing id give 1 + 6 + 1 + 3 = 11 bytes.
                var contentLength = 1 + (receivedPackages.Count * 3) + 1 + (notReceivedPackages.Count * 3);

                // Throws before anything is added to the container when the content would not fit
                // in one single-part message.
                if (MQMessage.MaxSinglePartMessageContentSize < contentLength)
                {
                    throw new Exception("Implementation error.");
                }

                using (var m = c.AddControl(contentLength))
                {
                    m.SetType((byte)ControlMessageType.PACKAGE_RECEIVED_ACK, 0);

                    int offset = 0;

                    m.SetContentByte(offset++, (byte)receivedPackages.Count);

                    for (var i = 0; i < receivedPackages.Count; i++)
                    {
                        m.SetContentBytes(offset, ByteArrayHelper.Int2Bytes3(receivedPackages[i]));

                        offset += 3;
                    }

                    m.SetContentByte(offset++, (byte)notReceivedPackages.Count);

                    for (var i = 0; i < notReceivedPackages.Count; i++)
                    {
                        m.SetContentBytes(offset, ByteArrayHelper.Int2Bytes3(notReceivedPackages[i]));

                        offset += 3;
                    }
                }

                return c.GetSinglePartNetworkPackagesAndClear().First();
            }
        }

        public static PackageReceivedAckMessage Get(IMQMessage message)
        {
            // Valid content is 2 + 3 × (total ids) bytes long, so its length mod 3 is always 2.
            // This cheap test rejects many bad lengths before any byte is read.
            if (message.ContentLength % 3 != 2)
            {
                return null;
            }

            var countReceived = message.GetContentByte(0);

            var countNotReceivedIndex = 1 + countReceived * 3;

            // Makes sure the second count byte lies inside the content before it is read. For
            // example, a received count of 5 puts that byte at index 16, so at least 17 bytes are
            // needed.
            if (message.ContentLength <= countNotReceivedIndex)
            {
                return null;
            }

            var countNotReceived = message.GetContentByte(countNotReceivedIndex);

            var wouldBeContentLength = 1 + (countReceived * 3) + 1 + (countNotReceived * 3);

            // The exact-length check lets both getters read every id they announce without running
            // past the content.
            if (message.ContentLength != wouldBeContentLength)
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
