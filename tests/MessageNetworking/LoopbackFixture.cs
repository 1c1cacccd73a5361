/*
 * Sets up the process-wide message channel factory for the MessageNetworking collection and gives
 * tests a polling wait and a loopback listener. The fixture clears Cpdr, registers background
 * threading and initializes MQChannelFactory once for the whole collection. WaitUntil is the
 * polling helper that the networking and server tests share. LoopbackServer listens on a free UDP
 * port, accepts only token 7 with Secret, and records every token it is asked about and every
 * channel it accepts until it is disposed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DalsaNia.CommonTypes;
using DalsaNia.CommonTypes.CpdrDependencies;
using DalsaNia.CommonTypes.MessageNetworking;
using Xunit;

namespace Tests.MessageNetworking
{
	/// <summary>
	/// MQChannelFactory starts once per process. The collection runs alone, after the parallel ones,
	/// because the factory's threads read Cpdr, which other tests clear.
	/// </summary>
	[CollectionDefinition("MessageNetworking", DisableParallelization = true)]
	public class LoopbackCollection : ICollectionFixture<LoopbackFixture>
	{
	}

	public class LoopbackFixture
	{
		/// <summary>
		/// Threads are created as background threads so that the factory's threads do not keep the
		/// test process alive.
		/// </summary>
		private class BackgroundThreading : IThreading
		{
			public void CreateThread(Action action) { new Thread(() => action()) { IsBackground = true }.Start(); }
			public void QueueWorkItem(Action action) { ThreadPool.QueueUserWorkItem(o => action()); }
			public void Sleep(int milliseconds) { Thread.Sleep(milliseconds); }
			public int GetCurrentThreadId() { return Thread.CurrentThread.ManagedThreadId; }
		}

		public LoopbackFixture()
		{
			Cpdr.Clear();
			Cpdr.Add<IThreading>(new BackgroundThreading());
			MQChannelFactory.Initialize(2, 10);
		}

		/// <summary>
		/// Polls every 10 milliseconds. The condition always runs at least once, so a condition
		/// that is already true succeeds even with a zero timeout. It returns false once the
		/// deadline passes.
		/// </summary>
		public static bool WaitUntil(Func<bool> condition, double seconds = 5)
		{
			var deadline = DateTime.UtcNow.AddSeconds(seconds);
			while(!condition())
			{
				if(DateTime.UtcNow > deadline)
				{
					return false;
				}
				Thread.Sleep(10);
			}
			return true;
		}
	}

	/// <summary>
	/// A listener on a free port that accepts token 7 with Secret and keeps the channels it accepted.
	/// </summary>
	public class LoopbackServer : IDisposable
	{
		/// <summary>
		/// The 32 bytes 1 to 32, which the listener gives back for token 7.
		/// </summary>
		public static readonly byte[] Secret = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();
		public readonly int Port;
		public readonly ConcurrentQueue<MQChannel> Channels = new ConcurrentQueue<MQChannel>();
		public readonly ConcurrentQueue<long> AskedTokens = new ConcurrentQueue<long>();

		public LoopbackServer()
		{
			// A dual-mode IPv6 socket finds a port that is free for both address families. It is
			// closed before listening starts, so the port is reserved only briefly.
			using(var socket = new Socket(AddressFamily.InterNetworkV6, SocketType.Dgram, ProtocolType.Udp))
			{
				socket.DualMode = true;
				socket.Bind(new IPEndPoint(IPAddress.IPv6Any, 0));
				Port = ((IPEndPoint)socket.LocalEndPoint).Port;
			}
			MQChannelFactory.StartListening(Port, (userId, tokenId) =>
			{
				AskedTokens.Enqueue(tokenId);
				// Returning null for any other token makes the listener refuse it.
				return tokenId == 7 ? Secret : null;
			}, Channels.Enqueue);
		}

		public IPEndPoint EndPoint
		{
			get { return new IPEndPoint(IPAddress.Loopback, Port); }
		}

		public MQChannel Connect(long tokenId, byte[] secret)
		{
			return MQChannelFactory.Connect(EndPoint, 42, new MQChannelToken(tokenId, secret));
		}

		/// <summary>
		/// Collects the contents of count messages of the channel, within the wait deadline.
		/// </summary>
		public static List<byte[]> Receive(MQChannel channel, int count)
		{
			// Received messages pile up across polls, and each one is disposed after its bytes are
			// copied. The result can hold more than count messages, and the assert fails after 5
			// seconds.
			var received = new List<byte[]>();
			Assert.True(LoopbackFixture.WaitUntil(() =>
			{
				foreach(var message in channel.GetReceivedMessages())
				{
					using(message)
					{
						received.Add(message.GetContentBytes().ToArray());
					}
				}
				return received.Count >= count;
			}));
			return received;
		}

		public void Dispose()
		{
			// The listener stops first, then every channel it accepted is disposed.
			MQChannelFactory.StopListener(Port);
			foreach(var channel in Channels)
			{
				channel.Dispose();
			}
		}
	}
}
