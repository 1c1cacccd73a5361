/*
 * Base exception for channel failures; the timeout and send exceptions derive from it, so catching
 * it also catches them.
 */
namespace DalsaNia.CommonTypes.MessageNetworking {
    using System;

    public class RrmqChannelException : Exception {
        public RrmqChannelException() { }
        public RrmqChannelException(string message) : base(message) { }
        public RrmqChannelException(string message, Exception inner) : base(message, inner) { }
    }
}
