using System;
using System.Collections.Generic;

namespace DalsaNia.CommonTypes.MessageNetworking
{
    /// <summary>
    /// Pooled, single-thread collection of messages for one MQChannel.Send. The ...AndClear methods
    /// hand over what they return at once; an RrmqMessage stays owned by whoever added it.
    /// </summary>
    public class MQMessageContainer : IDisposable
    {
        static ObjectPool<MQMessageContainer> _pool = new ObjectPool<MQMessageContainer>(() => new MQMessageContainer());

        List<NetworkPackage> _singlePartNPs = new List<NetworkPackage>();
        List<MQMessageMultiPart> _multiPartMessages = new List<MQMessageMultiPart>();
        List<RrmqMessage> _rrmqMessages = new List<RrmqMessage>();

        MQMessageContainer()
        {
        }

        public static MQMessageContainer Get()
        {
            return _pool.GetFromPool();
        }

        /// <summary>
        /// A growable, ack-requiring message; disposing it only ends the writing.
        /// </summary>
        public IMQMessage Add()
        {
            var message = MQMessageMultiPart.GetWritable();
            _multiPartMessages.Add(message);
            return message;
        }

        public void Add(RrmqMessage message)
        {
            _rrmqMessages.Add(message);
        }

        /// <summary>
        /// One control package, not acked, holding one message of the given length.
        /// </summary>
        internal IMQMessage AddControl(int contentLength)
        {
            var np = NetworkPackage.GetSinglePartWritable(true, false);
            _singlePartNPs.Add(np);
            return np.AddSinglePart(contentLength, true);
        }

        internal IEnumerable<NetworkPackage> GetSinglePartNetworkPackagesAndClear()
        {
            var result = _singlePartNPs.ToArray();
            _singlePartNPs.Clear();
            return result;
        }

        internal IEnumerable<MQMessageMultiPart> GetMultiPartMessagesAndClear()
        {
            var result = _multiPartMessages.ToArray();
            _multiPartMessages.Clear();
            return result;
        }

        internal IEnumerable<RrmqMessage> GetRrmqMessagesAndClear()
        {
            var result = _rrmqMessages.ToArray();
            _rrmqMessages.Clear();
            return result;
        }

        public void Clear()
        {
            foreach (var np in _singlePartNPs)
            {
                np.Dispose();
            }
            foreach (var message in _multiPartMessages)
            {
                message.SpecialCleanup();
            }
            _singlePartNPs.Clear();
            _multiPartMessages.Clear();
            _rrmqMessages.Clear();
        }

        public void Dispose()
        {
            Clear();
            _pool.ReturnToPool(this);
        }
    }
}
