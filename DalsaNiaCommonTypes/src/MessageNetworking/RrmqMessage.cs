/*
 * Pooled message that wraps a writable multipart message and forwards its properties and content
 * calls to it. Get takes a wrapper from the pool and attaches a fresh inner message. Dispose
 * releases the inner message and returns the wrapper to the pool, so the wrapper must not be used
 * afterwards. The static helpers write error and void replies straight into a container.
 */
namespace DalsaNia.CommonTypes.MessageNetworking {
    using System;
    using System.Collections.Generic;
	using System.Text;

    public class RrmqMessage : IMQMessage, IDisposable {
        /// <summary>
        /// Content is a 4-byte length followed by the UTF-8 text. For example, the message "Oops"
        /// gives ContentLength 8, with 4 written at offset 0 and the bytes from offset 4.
        /// </summary>
        public static void AddResponseException(MQMessageContainer mc, Exception ex, int messageId) {
            using (var message = (MQMessageMultiPart) mc.Add()) {
                message.MessageId = messageId;
                message.SetType(ExceptionTypeId);
                var bytes = Encoding.UTF8.GetBytes(ex.Message);
                message.ContentLength = 4 + bytes.Length;
                message.SetContentInt(0, bytes.Length);
                message.SetContentBytes(4, bytes);
            }
        }
        /// <summary>
        /// Uses the same layout as AddResponseException, taking the given text instead of an
        /// exception message.
        /// </summary>
        public static void AddResponseError(MQMessageContainer mc, string message, int messageId) {
            using (var messageObj = (MQMessageMultiPart) mc.Add()) {
                messageObj.MessageId = messageId;
                messageObj.SetType(ExceptionTypeId);
                var bytes = Encoding.UTF8.GetBytes(message);
                messageObj.ContentLength = 4 + bytes.Length;
                messageObj.SetContentInt(0, bytes.Length);
                messageObj.SetContentBytes(4, bytes);
            }
        }
        /// <summary>
        /// An empty reply tagged with the void type id on sub-channel 1, carrying only the message
        /// id.
        /// </summary>
        public static void AddResponseVoid(MQMessageContainer mc, int messageId) {
            using (var message = (MQMessageMultiPart) mc.Add()) {
                message.SetType(VoidTypeId, 1);
                message.MessageId = messageId;
                message.ContentLength = 0;
            }
        }

        /// <summary>
        /// Reserved type ids that mark error replies and void replies.
        /// </summary>
        public const int ExceptionTypeId = 255;
        public const int VoidTypeId = 254;

        public int Age { get { return _inner.Age; } }
        public byte TypeId { get { return _inner.TypeId; } }
        public int MessageId { get { return _inner.MessageId; } set { _inner.MessageId = value; } }
        public int ContentLength { 
            get { return _inner.ContentLength; } 
            set { _inner.ContentLength = value; }
        }

        /// <summary>
        /// Wrappers are reused through this pool, so Get must be paired with Dispose to return each
        /// one.
        /// </summary>
        private static ObjectPool<RrmqMessage> _pool = new ObjectPool<RrmqMessage>(() => new RrmqMessage());
        private MQMessageMultiPart _inner;
        private RrmqMessage() { }

        public static RrmqMessage Get() { 
            var result = _pool.GetFromPool();
            result._inner = MQMessageMultiPart.GetWritable();
            return result;
        }

        /// <summary>
        /// The inner message is released first, so a pooled wrapper never holds a previous inner
        /// message once Get attaches a new one.
        /// </summary>
        public void Dispose() {
            _inner.Dispose();
            
            _pool.ReturnToPool(this); 
        }

        public IEnumerable<byte> GetContentBytes(int offset, int count) {
            return _inner.GetContentBytes(offset, count);
        }

        public int SetContentBytes(int offset, IEnumerable<byte> bytes) {
            return _inner.SetContentBytes(offset, bytes);
        }

        public void SetType(byte typeId, int subChannel) {
            _inner.SetType(typeId, subChannel);
        }

        internal IEnumerable<NetworkPackage> GetNetworkPackagesAndClear() {
            return _inner.GetNetworkPackagesAndClear();
        }
    }
}
