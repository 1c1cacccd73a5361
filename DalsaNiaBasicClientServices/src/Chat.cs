/*
 * Gives callers a client-side chat that runs all network traffic on one background worker over a
 * message channel named "Chat". Callers on any thread can join or leave channels and send text.
 * The public methods only add requests to locked queues. Every 100 ms the worker opens a channel
 * if there is none or it is closed, rejoins all known channels on a fresh one, and sends queued
 * joins and leaves. It then reads acks and notifications and sends queued posts. Both events are
 * raised on the worker thread, and Dispose sets a flag that ends the worker, which then disposes
 * the channel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalsaNia.CommonTypes;
using DalsaNia.CommonTypes.MessageNetworking;
using CpdrDependencies = DalsaNia.CommonTypes.CpdrDependencies;
using DalsaNia.CommonTypes.MessageNetworking.KnownMessages;

namespace DalsaNia.BasicClientServices
{
    public class Chat : IDisposable
    {
        /// <summary>
        /// Set by Dispose; after that the public methods throw ObjectDisposedException and the
        /// worker loop exits at its next check.
        /// </summary>
        private bool _isStopped = false;
        private ClientTG _clientTG;
        /// <summary>
        /// Source of LocalId values; it is pre-incremented under the _postedMessages lock, so the
        /// first message sent gets 1.
        /// </summary>
        private int _messageCointer = 0;
        private MQChannel _channel;
        /// <summary>
        /// Messages sent but not yet acknowledged, keyed by LocalId; Send adds an entry and the
        /// matching CHAT_ADD_MESSAGE_ACK removes it.
        /// </summary>
        private Dictionary<int, ChatMessagePosted> _postedMessages = new Dictionary<int, ChatMessagePosted>();
        /// <summary>
        /// Shared between callers of Send and the worker thread, so every access locks on the queue
        /// itself.
        /// </summary>
        private Queue<ChatMessagePosted> _messagesToPost = new Queue<ChatMessagePosted>();

        /// <summary>
        /// Set by GetChannel when it opens a channel, so WorkerCore rejoins every known channel
        /// before any other traffic.
        /// </summary>
        private bool _isNewChannel = true;
        /// <summary>
        /// Pending joins as channel id and withHistory pairs, filled by callers and drained by the
        /// worker.
        /// </summary>
        private Queue<KeyValuePair<long, bool>> _toJoinChannels = new Queue<KeyValuePair<long, bool>>();
        private Queue<long> _toLeaveChannels = new Queue<long>();
        /// <summary>
        /// Channels the worker treats as joined, mapped to the history flag to send on the next
        /// join; only the worker thread reads or writes it.
        /// </summary>
        private Dictionary<long, bool> _channels = new Dictionary<long, bool>();
        public event Action<ChatMessage> NewMessagesArrived;
        public event Action<ChatMessagePosted> MessagePosted;
        
        /// <summary>
        /// The worker thread starts at once; the network channel itself is only opened by the
        /// worker on its first pass.
        /// </summary>
        private Chat(ClientTG client)
        {
            _clientTG = client;
            Cpdr.Get<CpdrDependencies.IThreading>().CreateThread(Worker);
        }

        /// <summary>
        /// Only queues the request; the join is sent on the worker's next pass, and a channel
        /// already in _channels is skipped there.
        /// </summary>
        public void JoinChannel(long channelId, bool withHistory)
        {
            if (_isStopped)
            {
                throw new ObjectDisposedException("Chat");
            }

            lock (_toJoinChannels)
            {
                _toJoinChannels.Enqueue(new KeyValuePair<long,bool>(channelId, withHistory));
            }
        }

        /// <summary>
        /// The enum value is cast to int and then widened to the long channel id.
        /// </summary>
        public void JoinChannel(ChatChannels channel, bool withHistory)
        {
            JoinChannel((int)channel, withHistory);
        }

        public void LeaveChannel(ChatChannels channel)
        {
            LeaveChannel((int)channel);
        }
        public void LeaveChannel(long channelId)
        {
            if (_isStopped)
            {
                throw new ObjectDisposedException("Chat");
            }

            lock (_toLeaveChannels)
            {
                _toLeaveChannels.Enqueue(channelId);
            }
        }

        public void Send(ChatChannels channel, string text, object tag)
        {
            Send((int)channel, text, tag);
        }

        /// <summary>
        /// Null or empty text throws ArgumentException before the stopped check. The message is
        /// registered in _postedMessages before it is queued, so an ack can never arrive for a
        /// LocalId that cannot yet be found.
        /// </summary>
        public void Send(long channelId, string text, object tag)
        {
            if (string.IsNullOrEmpty(text))
            {
                throw new ArgumentException();
            }
            if (_isStopped)
            {
                throw new ObjectDisposedException("Chat");
            }

            ChatMessagePosted message;
            lock (_postedMessages)
            {
                // The sender is the current user, looked up by the client's own id.
                message = ChatMessagePosted.Create(++_messageCointer, this, channelId, _clientTG.GetUserById(_clientTG.Id), text, tag);
                _postedMessages.Add(message.LocalId, message);
            }


            lock (_messagesToPost)
            {
                _messagesToPost.Enqueue(message);
            }
        }
        public static Chat Create(ClientTG client)
        {
            return new Chat(client);
        }

        private MQChannel GetChannel()
        {
            // Opens a new channel the first time, and again once the old one is closed; a new channel
            // joins every channel again.
            if (_channel == null || _channel.State == MQChannelState.Closed)
            {
                _channel = _clientTG.OpenChannel("Chat");
                _isNewChannel = true;
            }

            return _channel;
        }

        /// <summary>
        /// Errors from one pass are logged and the pass is retried after the 100 ms pause;
        /// ThreadAbortException is rethrown so an aborted thread is not kept alive.
        /// </summary>
        private void Worker()
        {
            while (!_isStopped)
            {
                try
                {
                    WorkerCore();
                }
                catch (System.Threading.ThreadAbortException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    Cpdr.Logger.LogError(ex);
                }

                Cpdr.Get<CpdrDependencies.IThreading>().Sleep(100);
            }
            if (_channel != null)
            {
                _channel.Dispose();
            }
        }

        private void WorkerCore()
        {
            // While the channel is not Ready the pass returns early, and all queued joins, leaves
            // and posts wait for a later pass.
            var channel = GetChannel();

            if (channel.State != MQChannelState.Ready)
            {
                return;
            }

            // The full rejoin runs before ProcessJoinLeaveChannels and drains the same queues, so
            // a queued join is not sent twice on a fresh channel.
            if (_isNewChannel)
            {
                ProcessNewChannel(channel);
            }

            ProcessJoinLeaveChannels(channel);

            ReadMessages(channel);

            PostMessages(channel);
        }

        /// <summary>
        /// Drains the queue and sends one container per message. The LocalId travels with the text
        /// so the server's ack can be matched back, while Tag stays local.
        /// </summary>
        private void PostMessages(MQChannel channel)
        {
            while (true)
            {
                ChatMessagePosted message = null;
                lock (_messagesToPost)
                {
                    if (_messagesToPost.Count == 0)
                    {
                        break;
                    }

                    message = _messagesToPost.Dequeue();
                }

                using (var container = MQMessageContainer.Get())
                {
                    using (var toSend = container.Add())
                    {
                        var toSendWrapped = ChatAddMessageMessage.Create(toSend);
                        toSendWrapped.ChannelId = message.ChannelId;
                        toSendWrapped.LocalId = message.LocalId;
                        toSendWrapped.Text = message.Text;
                    }

                    channel.Send(container);
                }
            }
        }
        /// <summary>
        /// Each received item is disposed after handling; a continue inside the switch moves on to
        /// the next item and still disposes the current one.
        /// </summary>
        private void ReadMessages(MQChannel channel)
        {
            foreach (var item in channel.GetReceivedMessages())
            {
                using (item)
                {
                    switch ((KnownMessageType)item.TypeId)
                    {
                        case KnownMessageType.CHAT_ADD_MESSAGE_ACK:
                            {
                                var ack = ChatAddMessageAckMessage.Wrap(item);
                                ChatMessagePosted posted;
                                lock (_postedMessages)
                                {
                                    if (!_postedMessages.ContainsKey(ack.LocalId))
                                    {
                                        // An ack whose LocalId is not pending, for example one
                                        // already handled, is ignored.
                                        continue;
                                    }
                                    posted = _postedMessages[ack.LocalId];
                                    _postedMessages.Remove(ack.LocalId);
                                }

                                // Id and CreatedAt are filled outside the lock, and handler
                                // exceptions are only logged so one faulty subscriber does not
                                // stop the rest of the batch.
                                posted.CompleteData(ack.Id, ack.CreatedAt);
                                try
                                {
                                    if (MessagePosted != null)
                                    {
                                        MessagePosted(posted);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Cpdr.Logger.LogError(ex);
                                }

                            }
                            break;
                        case KnownMessageType.CHAT_NOTIFY_NEW_MESSAGE:
                            {
                                var msg = ChatNotifyNewMessageMessage.Wrap(item);

                                // Notifications for channels not in _channels are dropped, such as
                                // those still arriving after a leave.
                                if (!_channels.ContainsKey(msg.ChannelId))
                                {
                                    continue;
                                }

                                foreach (var messageItem in msg.Messages)
                                {
                                    UserTG sender;
                                    try
                                    {
                                        sender = _clientTG.GetUserById(messageItem.Creator);
                                    }
                                    catch (Exception ex)
                                    {
                                        Cpdr.Logger.LogError(ex);
                                        sender = UserTG.Create(messageItem.Creator, messageItem.Creator.ToString(), false);
                                    }

                                    try
                                    {
                                        var newMessage = ChatMessage.Create(this, msg.ChannelId, messageItem.Id, sender, messageItem.Text, messageItem.CreatedAt);
                                        if (NewMessagesArrived != null)
                                        {
                                            NewMessagesArrived(newMessage);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Cpdr.Logger.LogError(ex);
                                    }
                                }
                            }
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// A join is sent only for a channel not yet in _channels, and a leave only for one in it,
        /// so two queued joins of channel 5 send one message. Joins are processed before leaves, so
        /// a join then leave in the same pass sends both.
        /// </summary>
        private void ProcessJoinLeaveChannels(MQChannel channel)
        {
            lock (_toJoinChannels)
            {

                while (_toJoinChannels.Count > 0)
                {
                    var addingChannel = _toJoinChannels.Dequeue();
                    if (!_channels.ContainsKey(addingChannel.Key))
                    {
                        using (var container = MQMessageContainer.Get())
                        {
                            using (var toSend = container.Add())
                            {
                                var toSendWrapped = ChatJoinChannelMessage.Create(toSend);
                                toSendWrapped.ChannelId = addingChannel.Key;
                                toSendWrapped.WithHistory = addingChannel.Value;
                            }
                            channel.Send(container);
                        }
                        _channels.Add(addingChannel.Key, addingChannel.Value);
                    }
                }
            }

            lock (_toLeaveChannels)
            {
                while (_toLeaveChannels.Count > 0)
                {
                    var deletingChannel = _toLeaveChannels.Dequeue();
                    if (_channels.ContainsKey(deletingChannel))
                    {
                        using (var container = MQMessageContainer.Get())
                        {
                            using (var toSend = container.Add())
                            {
                                var toSendWrapped = ChatLeaveChannelMessage.Create(toSend);
                                toSendWrapped.ChannelId = deletingChannel;
                            }
                            channel.Send(container);
                        }
                        _channels.Remove(deletingChannel);
                    }
                }
            }

        }
        /// <summary>
        /// Runs on each new channel once it is Ready. It merges queued joins and leaves into
        /// _channels, then re-joins every channel in one container.
        /// </summary>
        private void ProcessNewChannel(MQChannel channel)
        {
            // Queued joins and leaves are folded into _channels without sending, since the loop
            // below sends one join per channel anyway.
            lock (_toJoinChannels)
            {
                while (_toJoinChannels.Count > 0)
                {
                    var addingChannel = _toJoinChannels.Dequeue();
                    if (!_channels.ContainsKey(addingChannel.Key))
                    {
                        _channels.Add(addingChannel.Key, addingChannel.Value);
                    }
                }
            }
            lock (_toLeaveChannels)
            {
                while (_toLeaveChannels.Count > 0)
                {
                    _channels.Remove(_toLeaveChannels.Dequeue());
                }
            }

            //now all the channels sent to server
            using (var container = MQMessageContainer.Get())
            {
                // ToArray takes a snapshot because the loop writes into _channels, which would
                // break an enumeration of the dictionary itself.
                foreach (var item in _channels.ToArray())
                {
                    using (var toSend = container.Add())
                    {
                        var toSendWrapped = ChatJoinChannelMessage.Create(toSend);
                        toSendWrapped.ChannelId = item.Key;
                        toSendWrapped.WithHistory = item.Value;
                        // The history flag is cleared once sent, so a channel joined with history
                        // true asks for history on this join but sends false on later rejoins.
                        _channels[item.Key] = false;
                    }
                }
                channel.Send(container);
            }

            // Cleared only after the container is sent; if Send throws, the next pass repeats the
            // full rejoin.
            _isNewChannel = false;
        }

        /// <summary>
        /// Only sets the flag; the worker may finish its current pass and its sleep before it
        /// disposes the channel.
        /// </summary>
        public void Dispose()
        {
            _isStopped = true;
        }
    }

    /// <summary>
    /// A message sent from this client; Id and CreatedAt keep their default values until
    /// CompleteData runs when the server's ack arrives.
    /// </summary>
    public class ChatMessagePosted : ChatMessage
    {
        public object Tag { get; private set; }
        public int LocalId { get; private set; }

        private ChatMessagePosted()
        {

        }
        /// <summary>
        /// Called by the ack handling in Chat.ReadMessages with the server-assigned id and creation
        /// time.
        /// </summary>
        internal void CompleteData(long id, DateTime reatedAt)
        {
            this.Id = id;
            this.CreatedAt = reatedAt;
        }
        internal static ChatMessagePosted Create(int localId, Chat chat, long channelId, UserTG sender, string text, object tag)
        {
            return new ChatMessagePosted
            {
                LocalId = localId,
                Chat = chat,
                ChannelId = channelId,
                Sender = sender,
                Text = text,
                Tag = tag
            };
        }
    }

    /// <summary>
    /// A chat message whose values are set only through Create or by subclasses; outside code can
    /// read but not change them.
    /// </summary>
    public class ChatMessage
    {
        public long Id { get; protected set; }
        public Chat Chat { get; protected set; }
        public long ChannelId { get; protected set; }
        public UserTG Sender { get; protected set; }
        public string Text { get; protected set; }
        public DateTime CreatedAt { get; protected set; }

        protected ChatMessage()
        {

        }
        internal static ChatMessage Create(Chat chat, long channelId, long id, UserTG sender, string text, DateTime createdAt)
        {
            return new ChatMessage
            {
                Chat = chat,
                ChannelId = channelId,
                Id = id,
                Sender = sender,
                Text = text,
                CreatedAt = createdAt
            };
        }
    }
}
