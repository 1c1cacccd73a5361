/*
 * Tests the request/reply layer of RrmqChannel over a LoopbackServer. A Responder polls every
 * accepted server channel on a background thread and answers type-200 requests with a type-201
 * reply that carries the same MessageId and content. Ask sends one request holding an int and
 * returns the reply, and Echo checks for type 201 and unwraps the int. The tests cover the timeout
 * when no reply comes and reconnection after the server closes its end.
 */
using System;
using System.Linq;
using System.Threading;
using DalsaNia.CommonTypes.MessageNetworking;
using Xunit;

namespace Tests.MessageNetworking
{
	[Collection("MessageNetworking")]
	public class RrmqChannelTests
	{
		/// <summary>
		/// Answers on every accepted channel: 200 with its content as 201, anything else not at all.
		/// </summary>
		private class Responder : IDisposable
		{
			public readonly LoopbackServer Server = new LoopbackServer();
			/// <summary>
			/// Counts the calls to the token factory; the reconnect test expects one per
			/// connection.
			/// </summary>
			public int Tokens;
			private volatile bool _stopped;

			public Responder()
			{
				new Thread(Run) { IsBackground = true }.Start();
			}

			public RrmqChannel Connect()
			{
				return RrmqChannel.Connect(Server.EndPoint, 42, () =>
				{
					Interlocked.Increment(ref Tokens);
					return new MQChannelToken(7, LoopbackServer.Secret);
				});
			}

			private void Run()
			{
				while(!_stopped)
				{
					foreach(var channel in Server.Channels)
					{
						foreach(var request in channel.GetReceivedMessages())
						{
							using(request)
							using(var container = MQMessageContainer.Get())
							using(var reply = RrmqMessage.Get())
							{
								if(request.TypeId == 200)
								{
									reply.MessageId = request.MessageId;
									reply.SetType(201);
									reply.SetContentBytes(0, request.GetContentBytes().ToArray());
									container.Add(reply);
								}
								channel.Send(container);
							}
						}
					}
					// Polls every 5 ms; _stopped is volatile so that the write in Dispose is seen
					// by this loop.
					Thread.Sleep(5);
				}
			}

			public void Dispose()
			{
				_stopped = true;
				Server.Dispose();
			}
		}

		private static IMQMessage Ask(RrmqChannel channel, byte typeId, int value)
		{
			using(var request = RrmqMessage.Get())
			{
				request.SetType(typeId);
				request.SetContentInt(0, value);
				// The request is disposed after Request returns; the reply belongs to the caller,
				// who disposes it as Echo does.
				return channel.Request(request);
			}
		}

		private static int Echo(RrmqChannel channel, int value)
		{
			using(var reply = Ask(channel, 200, value))
			{
				Assert.Equal(201, reply.TypeId);
				return reply.GetContentInt(0);
			}
		}

		[Fact]
		public void NoReplyRaisesRrmqChannelTimeoutException()
		{
			using(var responder = new Responder())
			using(var channel = responder.Connect())
			{
				// A 1-second timeout keeps the test short; the Responder sends no reply for type
				// 202, so Request must throw.
				channel.Timeout = TimeSpan.FromSeconds(1);
				Assert.Throws<RrmqChannelTimeoutException>(() => Ask(channel, 202, 0));
			}
		}

		[Fact]
		public void ALostChannelReconnectsWithAFreshToken()
		{
			using(var responder = new Responder())
			using(var channel = responder.Connect())
			{
				channel.Timeout = TimeSpan.FromSeconds(1);
				Assert.Equal(1, Echo(channel, 1));
				MQChannel first;
				// Only one connection exists at this point, so the peeked channel is the one the
				// client is using.
				responder.Server.Channels.TryPeek(out first);
				first.Dispose();

				// Requests fail until the channel has seen the close, then one reconnects.
				Assert.True(LoopbackFixture.WaitUntil(() =>
				{
					try
					{
						// Echo keeps throwing RrmqChannelException until the client notices the
						// close, and the catch turns each failure into another poll.
						return Echo(channel, 2) == 2;
					}
					catch(RrmqChannelException)
					{
						return false;
					}
				}));
				// Two tokens requested and two accepted channels show that the reconnect made a
				// new connection with a new token.
				Assert.Equal(2, responder.Tokens);
				Assert.Equal(2, responder.Server.Channels.Count);
			}
		}
	}
}
