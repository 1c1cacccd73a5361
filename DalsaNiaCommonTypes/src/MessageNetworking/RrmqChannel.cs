using System;
using System.Linq;
using System.Net;
using System.Text;

namespace DalsaNia.CommonTypes.MessageNetworking
{
    /// <summary>
    /// Request/response over an MQChannel, one request at a time. Request sends the message under a
    /// new message id and returns the reply of that id (the caller disposes both), or null for a
    /// void reply; an error reply throws RrmqChannelException, no reply within Timeout
    /// RrmqChannelTimeoutException, a channel lost meanwhile RrmqChannelSendException. The next
    /// request reopens a closed channel with a token from getToken. A server answers with an
    /// RrmqMessage of the request's MessageId, or with RrmqMessage.AddResponse*.
    /// </summary>
    public class RrmqChannel : IDisposable
    {
        private readonly object _lock = new object();
        private IPEndPoint _endpoint;
        private long _userId;
        private RrmqChannelGetToken _getToken;
        private MQChannel _channel;

        public TimeSpan Timeout { get; set; }

        private RrmqChannel()
        {
            Timeout = TimeSpan.FromSeconds(10);
        }

        public static RrmqChannel Connect(IPEndPoint endpoint, long userId, RrmqChannelGetToken getToken)
        {
            return new RrmqChannel
            {
                _endpoint = endpoint,
                _userId = userId,
                _getToken = getToken,
                _channel = MQChannelFactory.Connect(endpoint, userId, getToken()),
            };
        }

        public IMQMessage Request(RrmqMessage request)
        {
            lock (_lock)
            {
                var deadline = DateTime.UtcNow + Timeout;
                if (_channel.State == MQChannelState.Closed)
                {
                    _channel = MQChannelFactory.Connect(_endpoint, _userId, _getToken());
                }
                // Packages sent before the ConnectAck would carry an incomplete signature.
                WaitWhile(() => _channel.State == MQChannelState.Connecting, deadline);
                if (_channel.State == MQChannelState.Connected)
                {
                    request.MessageId = _channel.GetNextMessageId();
                    using (var container = MQMessageContainer.Get())
                    {
                        container.Add(request);
                        _channel.Send(container);
                    }
                    IMQMessage reply = null;
                    WaitWhile(() => (reply = GetReply(request.MessageId)) == null && _channel.State == MQChannelState.Connected, deadline);
                    if (reply != null)
                    {
                        return Answer(reply);
                    }
                }
                if (_channel.State == MQChannelState.Closed)
                {
                    throw new RrmqChannelSendException("Channel closed.");
                }
                throw new RrmqChannelTimeoutException("No reply in time.");
            }
        }

        public void Dispose()
        {
            _channel.Dispose();
        }

        private static void WaitWhile(Func<bool> condition, DateTime deadline)
        {
            while (condition() && DateTime.UtcNow < deadline)
            {
                Cpdr.Get<CpdrDependencies.IThreading>().Sleep(10);
            }
        }

        /// <summary>
        /// Drops messages of other ids, such as replies to requests that timed out.
        /// </summary>
        private IMQMessage GetReply(int messageId)
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (var message in _channel.GetReceivedMessages())
                {
                    if (message.MessageId == messageId)
                    {
                        return message;
                    }
                    any = true;
                    message.Dispose();
                }
            }
            return null;
        }

        private static IMQMessage Answer(IMQMessage reply)
        {
            if (reply.TypeId == RrmqMessage.VoidTypeId)
            {
                reply.Dispose();
                return null;
            }
            if (reply.TypeId == RrmqMessage.ExceptionTypeId)
            {
                string text;
                using (reply)
                {
                    text = Encoding.UTF8.GetString(reply.GetContentBytes(4, reply.GetContentInt(0)).ToArray());
                }
                throw new RrmqChannelException(text);
            }
            return reply;
        }
    }
}
