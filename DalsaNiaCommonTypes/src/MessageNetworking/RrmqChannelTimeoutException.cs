/*
 * Two specific channel failures, timeout and send, both derived from RrmqChannelException, so
 * callers can catch each one alone or both through the base; each only passes its constructor
 * arguments on.
 */
namespace DalsaNia.CommonTypes.MessageNetworking {
    using System;

    public class RrmqChannelTimeoutException : RrmqChannelException {
        public RrmqChannelTimeoutException() { }
        public RrmqChannelTimeoutException(string message) : base(message) { }
        public RrmqChannelTimeoutException(string message, Exception inner) : base(message, inner) { }
    }

    public class RrmqChannelSendException : RrmqChannelException {
        public RrmqChannelSendException() { }
        public RrmqChannelSendException(string message) : base(message) { }
        public RrmqChannelSendException(string message, Exception inner) : base(message, inner) { }
    }
}
