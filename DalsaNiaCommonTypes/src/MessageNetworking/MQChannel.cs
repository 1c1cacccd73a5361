/*
 * Runs one signed message channel between a client and a server over sockets. Connect builds a
 * client channel and queues a CONNECT package. Accept builds a server channel from a verified
 * CONNECT and answers with CONNECT_ACK. After that, both sides sign with HMAC-SHA256, keyed by a
 * secret that holds both sides' 16-byte random values. Send hands packages to an outgoing sliding
 * window, the network layer feeds received buffers in through AddReceivedSaea and pulls outgoing
 * ones through GetNPToSend, and Process drains received buffers, queues acknowledgements and
 * closes the channel on request, overflow or timeout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using DalsaNia.CommonTypes.ConcurrentCollections;
using DalsaNia.CommonTypes.MessageNetworking.ControlMessages;

namespace DalsaNia.CommonTypes.MessageNetworking
{
	public class MQChannel : IDisposable
	{
		#region fields/properties

		/// <summary>
		/// Capacity given to both the outgoing and the receiving sliding window.
		/// </summary>
		private const int _slidingWindowSize = 32;
		/// <summary>
		/// Advanced by two per id. Connect starts it at 1, so client ids are odd (3, 5, 7...),
		/// while a server channel starts at 0 and issues even ids (2, 4, 6...), which keeps the two
		/// sides' ids apart.
		/// </summary>
		private int _messageIdCounter;
		/// <summary>
		/// One counter is shared by multi-part and rrmq messages; each such message takes the next
		/// value and stamps it on every one of its packages.
		/// </summary>
		private int _multiPartNPSequenceId;
		private MQChannelSettings _settings;
		/// <summary>
		/// Key material for the HMAC, laid out by MQChannelHelper: base secret, client random
		/// value, user id, then server random value.
		/// </summary>
		private byte[] _signingSecret;
		private MQNetworkPackageSSlidingWindow _onWireSW;
		private MQNetworkPackageRSlidingWindow _receivedSW;
		/// <summary>
		/// Set by Dispose; the state and the windows only change when the next Process call runs
		/// CloseCore.
		/// </summary>
		private bool _closeRequested;
		private HMAC _hmac;
		private QueueSwsr<SocketAsyncEventArgs> _receivedSaea = new QueueSwsr<SocketAsyncEventArgs>();
		/// <summary>
		/// Starts at construction, so the receive timeout in Process also limits how long a channel
		/// waits for its first valid package.
		/// </summary>
		private DateTime _lastReceivedPackageAt = DateTime.UtcNow;
		private DateTime _createdAt = DateTime.UtcNow;

		public bool IsServer { get; private set; }
		internal int Id { get; private set; }
		public long UserId { get; private set; }
		public MQChannelState State { get; private set; }
		public TimeSpan Latency { get { return _onWireSW.Latency; } }
		public int TotalBytesSent { get; private set; }
		public int TotalBytesReceived { get; private set; }
		public int SendQueueSize { get { return _onWireSW.SendQueueSize; } }

		#endregion

		#region constructor/destructor

		private MQChannel()
		{
			_onWireSW = new MQNetworkPackageSSlidingWindow(this, _slidingWindowSize);
			_receivedSW = new MQNetworkPackageRSlidingWindow(this, _slidingWindowSize);
		}

		/// <summary>
		/// Only requests the close. Process calls this itself on overflow, on either timeout, and
		/// on a received CLOSE.
		/// </summary>
		public void Dispose()
		{
			_closeRequested = true;
		}

		#endregion

		#region public methods

		public int GetNextMessageId()
		{
			_messageIdCounter += 2;
			return _messageIdCounter;
		}

		/// <summary>
		/// Returns false and empties the container when the channel is already closed. Otherwise
		/// single-part packages are queued first, then each multi-part and each rrmq message with a
		/// fresh sequence id: with the counter at 4, the next multi-part message stamps 5 on all
		/// its packages and the one after it uses 6.
		/// </summary>
		public bool Send(MQMessageContainer container)
		{
			if (State == MQChannelState.Closed)
			{
				container.Clear();
				return false;
			}

			foreach (var np in container.GetSinglePartNetworkPackagesAndClear())
			{
				_onWireSW.Add(np);
			}
			foreach (var multipartMessage in container.GetMultiPartMessagesAndClear())
			{
				int multiPartId = ++_multiPartNPSequenceId;
				foreach (var np in multipartMessage.GetNetworkPackagesAndClear())
				{
					np.MutliPartSequenceId = multiPartId;
					_onWireSW.Add(np);
				}
				multipartMessage.SpecialCleanup();
			}
			foreach (var rrmqMsg in container.GetRrmqMessagesAndClear())
			{
				int multiPartId = ++_multiPartNPSequenceId;
				foreach (var np in rrmqMsg.GetNetworkPackagesAndClear())
				{
					np.MutliPartSequenceId = multiPartId;
					_onWireSW.Add(np);
				}
			}
			MQChannelFactory.MarkForProcessing(this);
			return true;
		}

		/// <summary>
		/// Returns a not thread safe enumerator of received network packages from a specific subchannel.
		/// To free up resources the enumerator needs to be disposed.
		/// Nesting GetReceivedMessages() leads to undetermined behavior.
		/// </summary>
		public IEnumerable<IMQMessage> GetReceivedMessages(int subChannel)
		{
			// Disposing this iterator, or running it to the end, disposes the window's enumerator,
			// which is what frees its resources.
			using (var messages = _receivedSW.GetMessages(subChannel).GetEnumerator())
			{
				while (messages.MoveNext())
				{
					yield return messages.Current;
				};
			}
		}

		/// <summary>
		/// Returns a not thread safe enumerator of received network packages (subchannel 0 & 1 - subchannel 0 first).
		/// To free up resources the enumerator needs to be disposed.
		/// Nesting GetReceivedMessages() leads to undetermined behavior.
		/// </summary>
		public IEnumerable<IMQMessage> GetReceivedMessages()
		{
			using (var messages = GetReceivedMessages(0).GetEnumerator())
			{
				while (messages.MoveNext())
				{
					yield return messages.Current;
				};
			}
			using (var messages = GetReceivedMessages(1).GetEnumerator())
			{
				while (messages.MoveNext())
				{
					yield return messages.Current;
				};
			}
		}
		
		#endregion

		#region internal methods

		/// <summary>
		/// Builds the client side. The HMAC made here is keyed before the server's random value is
		/// known, and ProcessReceivedSaea rebuilds it when CONNECT_ACK arrives. The CONNECT package
		/// carries the client's 16-byte value and the user id that the server needs to derive the
		/// same secret.
		/// </summary>
		internal static MQChannel Connect(int id, MQChannelSettings settings, long userId, IMQChannelToken token)
		{
			var channel = new MQChannel()
			{
				Id = id,
				_messageIdCounter = 1,
				UserId = userId,
			};
			byte[] counterReplayValue = Guid.NewGuid().ToByteArray();
			channel._signingSecret = MQChannelHelper.ConstructSigningSecret(token.PrivateBytes, counterReplayValue, userId);
			channel._hmac = CreateHMAC(channel._signingSecret);
			channel._settings = settings;
			channel._onWireSW.Add(ConnectMessage.GetNetworkPackage(counterReplayValue, userId, 1, token.Id));
			return channel;
		}

		/// <summary>
		/// Builds the server side from the first received buffer, or returns null. The buffer must
		/// hold exactly one control message of type CONNECT, and its signature must verify under a
		/// secret derived from sharedSecret, the client's value and the user id. Only then is the
		/// server's own value written in, the HMAC rebuilt, the state set to Connected and a
		/// CONNECT_ACK queued.
		/// </summary>
		internal static MQChannel Accept(int id, MQChannelSettings settings, SocketAsyncEventArgs args, byte[] sharedSecret)
		{
			// Parsed with no channel because no HMAC exists yet; the signature is checked
			// separately below with a temporary one.
			var np = NetworkPackage.GetReadonly(args, null);
			if (np == null)
			{
				return null;
			}
			MQChannel channel = null;
			if (np.IsControl && np.GetSPMessageCount() == 1)
			{
				using (var spMessage = np.GetSPMessages().First())
				{
					if (spMessage.TypeId == (byte)ControlMessageType.CONNECT)
					{
						var message = ControlMessageHelper.GetSinglePart<ConnectMessage>(spMessage);
						if (message != null)
						{
							using (message)
							{
								byte[] signingSecret = MQChannelHelper.ConstructSigningSecret(sharedSecret, message.CounterReplayValue, message.UserId);
								var hmac = CreateHMAC(signingSecret);
								if (NetworkPackage.IsSignatureValid(args, hmac))
								{
									hmac.Dispose();
									channel = new MQChannel();
									// The handshake buffer is counted here because it never passes
									// through ProcessReceivedSaea.
									channel.TotalBytesReceived = args.BytesTransferred;
									channel.Id = id;
									channel.UserId = message.UserId;
									channel._signingSecret = signingSecret;
									channel.IsServer = true;
									byte[] serverCounterReplayValue = Guid.NewGuid().ToByteArray();
									MQChannelHelper.SetServerCounterReplayValue(channel._signingSecret, serverCounterReplayValue);
									channel._hmac = CreateHMAC(channel._signingSecret);
									channel.State = MQChannelState.Connected;
									channel._settings = settings;
									channel._onWireSW.Add(ConnectAckMessage.GetNetworkPackage(0, serverCounterReplayValue));
								}
								else
								{
									hmac.Dispose();
								}
							}
						}
					}
				}
			}
			else
			{
				NetworkPackage.DisposeMessages(np);
			}
			return channel;
		}

		/// <summary>
		/// A closed channel hands the buffer straight back to the pool instead of queuing it.
		/// </summary>
		internal void AddReceivedSaea(SocketAsyncEventArgs args)
		{
			if (State == MQChannelState.Closed)
			{
				MQSocketAsyncEventArgsPool.ReturnToPool(args);
			}
			else
			{
				_receivedSaea.Enqueue(args);
			}
		}

		/// <summary>
		/// Bytes are added lazily as each package is enumerated, so only packages the caller
		/// actually pulls are counted.
		/// </summary>
		internal IEnumerable<NetworkPackage> GetNPToSend()
		{
			foreach (var np in _onWireSW.GetNPSend())
			{
				TotalBytesSent += np.Saea.Count;
				yield return np;
			}
		}

		internal void NPSentCompleted(NetworkPackage networkPackage)
		{
			_onWireSW.NPSentCompleted(networkPackage);
		}

		internal byte[] ComputeSignature(byte[] array, int offset, int count)
		{
			// One HMAC instance must not hash concurrently, so every signing is serialized on it.
			lock (_hmac)
			{
				return _hmac.ComputeHash(array, offset, count);
			}
		}

		/// <summary>
		/// A requested close runs before buffers are drained, so a closed channel drops what it
		/// receives. Acknowledgements for packages just received are queued before the queue size
		/// is checked. Overflow and timeouts only call Dispose, so the channel actually closes on
		/// the following call.
		/// </summary>
		internal void Process()
		{
			if (_closeRequested && State != MQChannelState.Closed)
			{
				CloseCore();
			}
			ProcessReceivedSaea();
			var ackNp = _receivedSW.CreateReceivedAckMessage();
			if (ackNp != null)
			{
				_onWireSW.Add(ackNp);
			}
			if (_onWireSW.PackagesInQueue > _settings.MaxSendQueuePackages ||
				_lastReceivedPackageAt.Add(MQGlobalSettings.ReceiveTimeout) < DateTime.UtcNow)
			{
				Dispose();
			}
			if (State == MQChannelState.Connecting && DateTime.UtcNow > _createdAt.Add(MQGlobalSettings.ConnectingTimeout))
			{
				Dispose();
			}
		}

		#endregion

		#region private methods

		private static HMAC CreateHMAC(byte[] signingSecret)
		{
			return new HMACSHA256(signingSecret);
		}

		/// <summary>
		/// While Connecting, only a single CONNECT_ACK control message is accepted. Its server
		/// value completes the secret, and the HMAC is rebuilt before the signature check because
		/// the ack is signed with the full secret. While Connected, packages that fail the
		/// signature are dropped, control packages are handled here and data goes to the receiving
		/// window. Any other state drops the package.
		/// </summary>
		private void ProcessReceivedSaea()
		{
			SocketAsyncEventArgs saea;
			while (_receivedSaea.TryDequeue(out saea))
			{
				TotalBytesReceived += saea.BytesTransferred;
				var np = NetworkPackage.GetReadonly(saea, this);
				if (np != null)
				{
					if (State == MQChannelState.Connecting)
					{
						if (np.IsControl && np.GetSPMessageCount() == 1)
						{
							using (var spMessage = np.GetSPMessages().First())
							{
								if (spMessage.TypeId != (byte)ControlMessageType.CONNECT_ACK)
								{
									continue;
								}
								var message = ControlMessageHelper.GetSinglePart<ConnectAckMessage>(spMessage);
								if (message == null)
								{
									continue;
								}
								using (message)
								{
									MQChannelHelper.SetServerCounterReplayValue(_signingSecret, message.CounterReplayValue);
									var previousHmac = _hmac;
									_hmac = CreateHMAC(_signingSecret);
									// Taken as ComputeSignature takes it, so a signing still under way ends first.
									lock (previousHmac)
										previousHmac.Dispose();
									if (!np.IsSignatureValid(this))
									{
										continue;
									}
									_lastReceivedPackageAt = DateTime.UtcNow;
									State = MQChannelState.Connected;
								}
							}
						}
						else
						{
							NetworkPackage.DisposeMessages(np);
						}
					}
					else if (State == MQChannelState.Connected)
					{
						if (!np.IsSignatureValid(this))
						{
							NetworkPackage.DisposeMessages(np);
							continue;
						}
						if (np.IsControl)
						{
							ProcessReceivedControlMessages(np);
						}
						else
						{
							_receivedSW.Add(np);
						}
						// Only packages with a valid signature reset the receive timeout.
						_lastReceivedPackageAt = DateTime.UtcNow;
					}
					else
					{
						NetworkPackage.DisposeMessages(np);
					}
				}
			}
		}

		/// <summary>
		/// Reused between calls and cleared at the end of each one.
		/// </summary>
		private List<MQMessageSinglePart> _controlMessages = new List<MQMessageSinglePart>();

		private void ProcessReceivedControlMessages(NetworkPackage np)
		{
			_controlMessages.AddRange(np.GetSPMessages());
			foreach (var spMessage in _controlMessages)
			{
				// Each message is disposed after handling, including unknown types that fall
				// through to default.
				using (spMessage)
				{
					switch (spMessage.TypeId)
					{
					case (byte)ControlMessageType.PACKAGE_RECEIVED_ACK:
						var receivedAckMessage = ControlMessageHelper.GetSinglePart<PackageReceivedAckMessage>(spMessage);
						if (receivedAckMessage != null)
						{
							using (receivedAckMessage)
							{
								_onWireSW.ProcessMessageReceivedAck(receivedAckMessage);
							}
						}
						break;
					case (byte)ControlMessageType.REQUEST_ACK:
						var requestAckMessage = ControlMessageHelper.GetSinglePart<RequestAckMessage>(spMessage);
						if (requestAckMessage != null)
						{
							using (requestAckMessage)
							{
								// The receiving window may answer a request for acknowledgement
								// with a package to send back.
								var np2 = _receivedSW.ProcessRequestAckMessage(requestAckMessage);
								if (np2 != null)
								{
									_onWireSW.Add(np2);
								}
							}
						}
						break;
					case (byte)ControlMessageType.PING:
						var pingMessage = ControlMessageHelper.GetSinglePart<PingMessage>(spMessage);
						if (pingMessage != null)
						{
							using (pingMessage)
							{
								_onWireSW.ProcessPingMessage(pingMessage);
							}
						}
						break;
					case (byte)ControlMessageType.CLOSE:
						// Defers the close to the next Process call, like any other request.
						Dispose();
						break;
					default:
						break;
					}
				}
			}
			_controlMessages.Clear();
		}

		/// <summary>
		/// The old state is read before it is overwritten, so a CLOSE package is queued only when
		/// the handshake had finished; a channel that is still connecting closes without sending
		/// one.
		/// </summary>
		private void CloseCore()
		{
			bool isConnected = State == MQChannelState.Connected;
			State = MQChannelState.Closed;
			_onWireSW.Close();
			if (isConnected)
			{
				_onWireSW.Add(CloseMessage.GetNetworkPackage(0));
			}
			_receivedSW.Close();
		}

		#endregion
	}
}
