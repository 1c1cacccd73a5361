/*
 * Receive side of a channel's sliding window. Add filters duplicates through two ReceivedNPTracker
 * instances, queues ids needing acknowledgement, reassembles multi-part packages from their parts
 * and files finished messages into per-sub-channel queues that GetMessages drains.
 * CreateReceivedAckMessage and ProcessRequestAckMessage turn the recorded ids into acknowledgement
 * packages and share two scratch id lists. Close disposes everything still held.
 */
using System;
using System.Collections.Generic;
using DalsaNia.CommonTypes.MessageNetworking.ControlMessages;

namespace DalsaNia.CommonTypes.MessageNetworking
{
	/// <summary>
	/// Window on peer queue.
	/// </summary>	
	internal class MQNetworkPackageRSlidingWindow
	{
		int _windowSize;
		MQChannel _channel;

		ReceivedNPTracker _receivedNP;
		/// <summary>
		/// Tracks packages that need no acknowledgement, using a window four times larger than
		/// _receivedNP.
		/// </summary>
		ReceivedNPTracker _receivedNpff;

		DateTime _nextAckMessageAt;
		Queue<int> _toAck = new Queue<int>();

		Dictionary<int, MultiPartNetworkPackageR> _multiPartCollector = new Dictionary<int, MultiPartNetworkPackageR>();

		Queue<MQMessageSinglePart>[] _subChannelSinglPartMessages = new Queue<MQMessageSinglePart>[MQMessage.SubchannelCount];
		Queue<MQMessageMultiPart>[] _subChannelMultiPartMessages = new Queue<MQMessageMultiPart>[MQMessage.SubchannelCount];

		List<int> _tempAckReceived = new List<int>();
		List<int> _tempAckNotRecieved = new List<int>();

		public MQNetworkPackageRSlidingWindow(MQChannel channel, int windowSize)
		{
			// Window sizes up to 128 are accepted, and 129 or more throws.
			if (windowSize > 128)
			{
				throw new NotSupportedException("Given window size not supported due to ack message logic.");
			}

			_windowSize = windowSize;
			_channel = channel;
			_receivedNP = new ReceivedNPTracker(windowSize);
			_receivedNpff = new ReceivedNPTracker(windowSize * 4);

			for (int i = 0; i < MQMessage.SubchannelCount; i++)
			{
				_subChannelSinglPartMessages[i] = new Queue<MQMessageSinglePart>();
				_subChannelMultiPartMessages[i] = new Queue<MQMessageMultiPart>();
			}
		}

		/// <summary>
		/// Yields at most one single-part message and then at most one multi-part message per call.
		/// Because this is an iterator, the multi-part queue is dequeued only if enumeration
		/// continues past the first item.
		/// </summary>
		public IEnumerable<IMQMessage> GetMessages(int subChannel)
		{
			MQMessageSinglePart fromSP = null;
			lock (_subChannelSinglPartMessages[subChannel])
			{
				if (_subChannelSinglPartMessages[subChannel].Count > 0)
				{
					fromSP = _subChannelSinglPartMessages[subChannel].Dequeue();
				}
			}

			if (fromSP != null)
			{
				yield return fromSP;
			}

			MQMessageMultiPart fromMP = null;
			lock (_subChannelMultiPartMessages[subChannel])
			{
				if (_subChannelMultiPartMessages[subChannel].Count > 0)
				{
					fromMP = _subChannelMultiPartMessages[subChannel].Dequeue();
				}
			}

			if (fromMP != null)
			{
				yield return fromMP;
			}
		}

		public void Add(NetworkPackage package)
		{
			if (!Keep(package))
			{
				package.Dispose();
				return;
			}

			//add request id to list of ids that needs to be acked
			if (package.RequiresAck)
			{
				// The id is queued before the multi-part checks, so a part later dropped as a
				// duplicate is still acknowledged.
				_toAck.Enqueue(package.PackageId);
			}

			if (package.IsMultiPart)
			{
				if (!_multiPartCollector.ContainsKey(package.MutliPartSequenceId))
				{
					// The slot array is sized from the total parts of the first package seen for
					// this sequence id.
					_multiPartCollector.Add(package.MutliPartSequenceId, new MultiPartNetworkPackageR(package.MutliPartTotalParts));
				}

				var mpnp = _multiPartCollector[package.MutliPartSequenceId];
				if (!mpnp.Add(package))
				{
					//this happens when there is already received package for given multipart request (double send).
					package.Dispose();
					return;
				}

				if (mpnp.Parts == mpnp.TotalParts)
				{
					var packages = mpnp.Packages;
					// The entry is removed before assembly, so a failed GetR leaves nothing behind
					// in the collector.
					_multiPartCollector.Remove(package.MutliPartSequenceId);
					var m = MQMessageMultiPart.GetR(packages);

					if (m == null)
					{
						foreach (var packageToDispose in packages)
						{
							packageToDispose.Dispose();
						}
						
						return;
					}
					var subChannel = MQMessage.GetSubChannel(m.TypeId);
					lock (_subChannelMultiPartMessages[subChannel])
					{
						_subChannelMultiPartMessages[subChannel].Enqueue(m);
					}
				}
			}
			else
			{
				var messages = package.GetSPMessages();
				foreach (var message in messages)
				{
					var subChannel = MQMessage.GetSubChannel(message.TypeId);
					lock (_subChannelSinglPartMessages[subChannel])
					{
						_subChannelSinglPartMessages[subChannel].Enqueue(message);
					}
				}
			}
		}

		public NetworkPackage CreateReceivedAckMessage()
		{
			// Throttle: with a window of 64, fewer than 32 pending ids before the 300 ms deadline
			// return null, while reaching 32 ids or passing the deadline sends at once.
			if (_nextAckMessageAt > DateTime.UtcNow && _toAck.Count < _windowSize / 2)
			{
				return null;
			}

			// The deadline moves forward even when nothing is pending, which also postpones the
			// next empty check.
			_nextAckMessageAt = DateTime.UtcNow.AddMilliseconds(300);

			while (_toAck.Count != 0)
			{
				_tempAckReceived.Add(_toAck.Dequeue());
			}

			if (_tempAckReceived.Count == 0)
			{
				return null;
			}

			// _tempAckNotRecieved is passed as the not-received list; ProcessRequestAckMessage
			// clears it after each package it builds.
			var result = PackageReceivedAckMessage.GetNetworkPackage(_tempAckReceived, _tempAckNotRecieved);

			_tempAckReceived.Clear();
			return result;
		}

		public NetworkPackage ProcessRequestAckMessage(RequestAckMessage message)
		{
			foreach (var packageId in message.RequestedPackageIds)
			{
				// Each requested id is classified by the ack-requiring tracker only.
				if (_receivedNP.IsReceived(packageId))
				{
					_tempAckReceived.Add(packageId);
				}
				else
				{
					_tempAckNotRecieved.Add(packageId);
				}
			}

			if (_tempAckNotRecieved.Count == 0 && _tempAckReceived.Count == 0)
			{
				return null;
			}
			
			var result = PackageReceivedAckMessage.GetNetworkPackage(_tempAckReceived, _tempAckNotRecieved);
			_tempAckNotRecieved.Clear();
			_tempAckReceived.Clear();

			return result;
		}

		public void Close()
		{
			foreach (var multiPart in _multiPartCollector.Values)
			{
				foreach (var package in multiPart.Packages)
				{
					// Slots for parts that never arrived are null and are skipped.
					if (package != null)
					{
						package.Dispose();
					}
				}
			}
			_multiPartCollector.Clear();

			for (int i = 0; i < _subChannelSinglPartMessages.Length; i++)
			{
				lock (_subChannelSinglPartMessages[i])
				{
					while (_subChannelSinglPartMessages[i].Count > 0)
					{
						_subChannelSinglPartMessages[i].Dequeue().Dispose();
					}
				}
			}			
			for (int i = 0; i < _subChannelMultiPartMessages.Length; i++)
			{
				lock (_subChannelMultiPartMessages[i])
				{
					while (_subChannelMultiPartMessages[i].Count > 0)
					{
						_subChannelMultiPartMessages[i].Dequeue().Dispose();
					}
				}
			}
		}

		bool Keep(NetworkPackage package)
		{
			//msg requiring ack should not be received multiple times
			if (package.RequiresAck)
			{
				return _receivedNP.Add(package);
			}

			return _receivedNpff.Add(package);
		}

		/// <summary>
		/// Collects the parts of one multi-part sequence in slots indexed by part number. Parts
		/// counts the filled slots, and Add treats reaching TotalParts as completion.
		/// </summary>
		class MultiPartNetworkPackageR
		{
			public int TotalParts
			{
				get { return Packages.Length; }
			}

			public NetworkPackage[] Packages;
			public DateTime LastTouched;
			public int Parts;

			public MultiPartNetworkPackageR(int totalParts)
			{
				Packages = new NetworkPackage[totalParts];
			}

			public bool Add(NetworkPackage package)
			{
				// Part indexes at or beyond the slot count are rejected, as are slots already
				// filled, so a resent part is refused.
				if (Packages.Length <= package.MultiPartCurrentPart)
				{
					return false;
				}

				if (Packages[package.MultiPartCurrentPart] != null)
				{
					return false;
				}

				Packages[package.MultiPartCurrentPart] = package;
				++Parts;
				LastTouched = DateTime.UtcNow;
				return true;
			}
		}
	}
}
