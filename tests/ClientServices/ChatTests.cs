/*
 * Tests chat over the shared server process: posting, acknowledgement, delivery to other members,
 * history for a late joiner, and rejoining after the channels close. MessagePosted acks the sender
 * and NewMessagesArrived delivers to others. Both events are raised off the test thread, so they
 * feed concurrent queues that the tests poll with WaitUntil.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using DalsaNia.BasicClientServices;
using DalsaNia.CommonTypes.MessageNetworking;
using Tests.MessageNetworking;
using Xunit;

namespace Tests.ClientServices
{
	[Collection("MessageNetworking")]
	public class ChatTests : IClassFixture<ServerFixture>
	{
		private readonly ServerFixture _server;

		public ChatTests(ServerFixture server)
		{
			_server = server;
		}

		[Fact]
		public void PostedMessageIsAckedToTheSenderAndSentToOthers()
		{
			var ann = _server.Register("Ann");
			var bob = _server.Register("Bob");
			var posted = new ConcurrentQueue<ChatMessagePosted>();
			var arrivedAtAnn = new ConcurrentQueue<ChatMessage>();
			var arrivedAtBob = new ConcurrentQueue<ChatMessage>();
			var arrivedAtLateComer = new ConcurrentQueue<ChatMessage>();

			using(var annChat = Chat.Create(ann))
			using(var bobChat = Chat.Create(bob))
			{
				// Bob's own ack shows that the server has taken his join, which goes first on his channel.
				bobChat.MessagePosted += posted.Enqueue;
				bobChat.NewMessagesArrived += arrivedAtBob.Enqueue;
				bobChat.JoinChannel(ChatChannels.Test, false);
				// Bob's ack also shows that his join was handled before Ann posts.
				bobChat.Send(ChatChannels.Test, "hello", null);
				Assert.True(LoopbackFixture.WaitUntil(() => posted.Count == 1));

				annChat.MessagePosted += posted.Enqueue;
				annChat.NewMessagesArrived += arrivedAtAnn.Enqueue;
				annChat.JoinChannel(ChatChannels.Test, false);
				// The Cyrillic text checks that non-ASCII text survives the round trip, and the
				// tag comes back only in Ann's ack.
				annChat.Send(ChatChannels.Test, "Привет, Bob", "tag");

				// Both chats feed one posted queue, so the second entry is Ann's ack.
				Assert.True(LoopbackFixture.WaitUntil(() => posted.Count == 2 && arrivedAtBob.Count == 1));
				var ack = posted.Last();
				Assert.Equal("tag", ack.Tag);
				var arrived = arrivedAtBob.Single();
				Assert.Equal(ack.Id, arrived.Id);
				Assert.Equal("Привет, Bob", arrived.Text);
				Assert.Equal("Ann", arrived.Sender.Name);
				// The sender does not get its own message as a new arrival.
				Assert.Empty(arrivedAtAnn);
			}

			// The first two chats are disposed by now. A chat that joins with true still receives
			// the message posted earlier.
			using(var lateChat = Chat.Create(_server.Register("Cid")))
			{
				lateChat.NewMessagesArrived += arrivedAtLateComer.Enqueue;
				lateChat.JoinChannel(ChatChannels.Test, true);
				Assert.True(LoopbackFixture.WaitUntil(() => arrivedAtLateComer.Any(m => m.Text == "Привет, Bob")));
			}
		}

		[Fact]
		public void AChatWhoseChannelClosedJoinsAgainOnTheNewOne()
		{
			var arrived = new ConcurrentQueue<ChatMessage>();
			var posted = new ConcurrentQueue<ChatMessagePosted>();
			using(var annChat = Chat.Create(_server.Register("Ann")))
			using(var bobChat = Chat.Create(_server.Register("Bob")))
			{
				annChat.MessagePosted += posted.Enqueue;
				annChat.NewMessagesArrived += arrived.Enqueue;
				annChat.JoinChannel(ChatChannels.Test, false);
				annChat.Send(ChatChannels.Test, "joined", null);
				Assert.True(LoopbackFixture.WaitUntil(() => posted.Count == 1));

				// Nothing counts as received for a while, so this process's channels close.
				var receiveTimeout = MQGlobalSettings.ReceiveTimeout;
				MQGlobalSettings.ReceiveTimeout = TimeSpan.Zero;
				Thread.Sleep(1000);
				MQGlobalSettings.ReceiveTimeout = receiveTimeout;

				// Bob resends every half second for up to 15 seconds until Ann's chat, back on a
				// new channel, receives one of the messages.
				Assert.True(LoopbackFixture.WaitUntil(() =>
				{
					bobChat.Send(ChatChannels.Test, "again", null);
					Thread.Sleep(500);
					return arrived.Any(m => m.Text == "again");
				}, 15));
			}
		}
	}
}
