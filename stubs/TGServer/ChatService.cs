// Plain stand-in of the chat server, over the project's own MessageNetworking accept side: join (with
// history), leave and add, acked (243) to the sender and notified (242) to the other members.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DalsaNia.CommonTypes.MessageNetworking;
using DalsaNia.CommonTypes.MessageNetworking.KnownMessages;

namespace TGServer
{
	public class ChatService
	{
		private const int HistorySize = 50;

		private readonly object _lock = new object();
		private readonly Dictionary<MQChannel, HashSet<long>> _members = new Dictionary<MQChannel, HashSet<long>>();
		private readonly List<KeyValuePair<long, ChatMessageDto>> _messages = new List<KeyValuePair<long, ChatMessageDto>>();

		public void Accept(MQChannel channel)
		{
			lock(_lock)
			{
				_members.Add(channel, new HashSet<long>());
			}
		}

		public void Start()
		{
			new Thread(() =>
			{
				while(true)
				{
					lock(_lock)
					{
						foreach(var channel in _members.Keys.Where(c => c.State == MQChannelState.Closed).ToList())
						{
							_members.Remove(channel);
						}
						foreach(var channel in _members.Keys.ToList())
						{
							foreach(var message in channel.GetReceivedMessages())
							{
								using(message)
								{
									Handle(channel, message);
								}
							}
						}
					}
					Thread.Sleep(50);
				}
			}) { IsBackground = true }.Start();
		}

		private void Handle(MQChannel channel, IMQMessage message)
		{
			switch((KnownMessageType)message.TypeId)
			{
				case KnownMessageType.CHAT_JOIN_CHANNEL:
					var join = ChatJoinChannelMessage.Wrap(message);
					_members[channel].Add(join.ChannelId);
					if(join.WithHistory)
					{
						Notify(channel, join.ChannelId, _messages.Where(m => m.Key == join.ChannelId).Select(m => m.Value).TakeLast(HistorySize).ToList());
					}
					break;
				case KnownMessageType.CHAT_LEAVE_CHANNEL:
					_members[channel].Remove(ChatLeaveChannelMessage.Wrap(message).ChannelId);
					break;
				case KnownMessageType.CHAT_ADD_MESSAGE:
					var add = ChatAddMessageMessage.Wrap(message);
					var dto = new ChatMessageDto(_messages.Count + 1, channel.UserId, add.Text, DateTime.UtcNow);
					_messages.Add(new KeyValuePair<long, ChatMessageDto>(add.ChannelId, dto));
					Send(channel, toSend =>
					{
						var ack = ChatAddMessageAckMessage.Create(toSend);
						ack.LocalId = add.LocalId;
						ack.Id = dto.Id;
						ack.CreatedAt = dto.CreatedAt;
						toSend.ContentLength = 20;
					});
					foreach(var member in _members.Where(m => m.Key != channel && m.Value.Contains(add.ChannelId)))
					{
						Notify(member.Key, add.ChannelId, new[] { dto });
					}
					break;
			}
		}

		private static void Notify(MQChannel channel, long chatChannelId, IEnumerable<ChatMessageDto> messages)
		{
			Send(channel, toSend =>
			{
				var notify = ChatNotifyNewMessageMessage.Create(toSend);
				notify.ChannelId = chatChannelId;
				notify.Messages = messages;
			});
		}

		private static void Send(MQChannel channel, Action<IMQMessage> fill)
		{
			using(var container = MQMessageContainer.Get())
			{
				using(var toSend = container.Add())
				{
					fill(toSend);
				}
				channel.Send(container);
			}
		}
	}
}
