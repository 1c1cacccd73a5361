/*
 * Exercises MQChannel end to end against a LoopbackServer. Connected opens a client and hands back
 * the server's end of the channel, so tests can send in both directions. Send wraps a byte payload
 * as one type-200 message in a container from MQMessageContainer.Get(). The tests cover refused
 * handshakes, 3-byte and 3000-byte payloads going both ways, an idle channel staying Connected
 * past a shortened receive timeout, and Dispose closing both ends.
 */
using System;
using System.Linq;
using System.Threading;
using DalsaNia.CommonTypes.MessageNetworking;
using Xunit;

namespace Tests.MessageNetworking
{
	[Collection("MessageNetworking")]
	public class MQChannelTests
	{
		private static MQChannel Connected(LoopbackServer server, out MQChannel serverSide)
		{
			var client = server.Connect(7, LoopbackServer.Secret);
			// TryPeek below relies on Channels being non-empty, which is why the wait covers the
			// server's count as well as the client's state.
			Assert.True(LoopbackFixture.WaitUntil(() => client.State == MQChannelState.Connected && server.Channels.Count > 0));
			// Takes the first accepted channel, so a caller must have only one successful
			// connection on this server when it calls this.
			server.Channels.TryPeek(out serverSide);
			return client;
		}

		private static void Send(MQChannel channel, byte[] content)
		{
			using(var container = MQMessageContainer.Get())
			{
				// The message is disposed before Send, so it is complete inside the container when
				// the container is sent.
				using(var message = container.Add())
				{
					message.SetType(200);
					message.SetContentBytes(0, content);
				}
				Assert.True(channel.Send(container));
			}
		}

		[Fact]
		public void ConnectsWithTheTokenSecretAndRefusesOthers()
		{
			using(var server = new LoopbackServer())
			{
				var wrongSecret = server.Connect(7, new byte[32]);
				var unknownToken = server.Connect(8, LoopbackServer.Secret);
				// Waiting for both refused attempts before the good connection starts makes
				// AskedTokens read 7, 7, 8 once sorted.
				Assert.True(LoopbackFixture.WaitUntil(() => server.AskedTokens.Count == 2));
				MQChannel serverSide;
				var client = Connected(server, out serverSide);

				// One thread accepts in turn, so both refusals are complete by now.
				Assert.Equal(new long[] { 7, 7, 8 }, server.AskedTokens.OrderBy(id => id));
				Assert.Single(server.Channels);
				Assert.Equal(42, serverSide.UserId);
				// Refused clients are expected to stay in Connecting rather than reach Connected
				// or Closed.
				Assert.Equal(MQChannelState.Connecting, wrongSecret.State);
				Assert.Equal(MQChannelState.Connecting, unknownToken.State);
				client.Dispose();
				wrongSecret.Dispose();
				unknownToken.Dispose();
			}
		}

		[Fact]
		public void MessagesOfOneAndManyPartsGoBothWays()
		{
			var small = new byte[] { 1, 2, 3 };
			// Bytes 0..255 repeating, 3000 in all, give the many-part case, and the 3-byte payload
			// gives the single-part case.
			var large = Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray();
			using(var server = new LoopbackServer())
			{
				MQChannel serverSide;
				var client = Connected(server, out serverSide);

				Send(client, small);
				Send(client, large);
				// The order of arrival is not relied on, so the checks below sort by length or
				// search with Contains.
				var atServer = LoopbackServer.Receive(serverSide, 2);
				foreach(var content in atServer)
				{
					// Echoes each received payload back, so the client must also see both sizes.
					Send(serverSide, content);
				}
				var atClient = LoopbackServer.Receive(client, 2);

				Assert.Equal(new[] { 3, 3000 }, atServer.Select(c => c.Length).OrderBy(l => l));
				Assert.Contains(atClient, c => c.SequenceEqual(small));
				Assert.Contains(atClient, c => c.SequenceEqual(large));
				client.Dispose();
			}
		}

		[Fact]
		public void PingsKeepAnIdleChannelOpenPastTheReceiveTimeout()
		{
			var timeout = MQGlobalSettings.ReceiveTimeout;
			// A 3-second timeout with the 4-second sleep below means the channel must carry
			// traffic meanwhile to stay Connected; finally restores the static setting shared with
			// other tests.
			MQGlobalSettings.ReceiveTimeout = TimeSpan.FromSeconds(3);
			try
			{
				using(var server = new LoopbackServer())
				{
					MQChannel serverSide;
					var client = Connected(server, out serverSide);
					Thread.Sleep(4000);

					Assert.Equal(MQChannelState.Connected, client.State);
					Assert.Equal(MQChannelState.Connected, serverSide.State);
					Assert.InRange(client.Latency, TimeSpan.FromTicks(1), TimeSpan.FromMilliseconds(50));
					client.Dispose();
				}
			}
			finally
			{
				MQGlobalSettings.ReceiveTimeout = timeout;
			}
		}

		[Fact]
		public void DisposeClosesBothEnds()
		{
			using(var server = new LoopbackServer())
			{
				MQChannel serverSide;
				var client = Connected(server, out serverSide);

				client.Dispose();

				// Closing happens asynchronously, so both states are polled rather than checked
				// right after Dispose.
				Assert.True(LoopbackFixture.WaitUntil(() => client.State == MQChannelState.Closed && serverSide.State == MQChannelState.Closed));
			}
		}
	}
}
