/*
 * Views one message inside a NetworkPackage buffer without copying. GetReadonly validates a header
 * already in the buffer, GetWritable writes a header for new content, and both hand out a pooled
 * instance whose content offsets bound every later read and write. Byte 0 is the type id, and byte
 * 1 either holds the total length (small form) or has its high bit set for the normal form, which
 * keeps a message id at offset+2 and the total length at offset+6. Dispose detaches the instance
 * from its package and pools it.
 */
using System;
using System.Collections.Generic;

namespace DalsaNia.CommonTypes.MessageNetworking
{
	/// <summary>
	/// Message contains type that references specific chanel
	/// and sub channel.
	/// 
	/// Additional, optional field is Message Id (normal size messages only).
	/// 
	/// Structure: [TypeId][size flag or length][optional message id and length]+content
	/// </summary>	
	internal class MQMessageSinglePart : IMQMessage
	{
		/// <summary>
		/// _contenOffset and _maxOffset are absolute buffer indexes of the first and last content
		/// byte, and both are -1 when the content is empty.
		/// </summary>
		int _contentLengthCache;
		byte[] _buffer;
		int _offset = 0;
		int _contenOffset = 0;
		int _maxOffset = 0;
		bool _isNormalSize;
		NetworkPackage _np;

		MQMessageSinglePart()
		{
		}

		/// <summary>
		/// Returns null instead of throwing when the bytes at offset don't form a complete message
		/// within maxCount.
		/// </summary>
		public static MQMessageSinglePart GetReadonly(NetworkPackage networkPackage, int offset, int maxCount)
		{
			if (maxCount < MQMessage.SmallMessageHeaderSize)
			{
				return null;
			}

			var buff = networkPackage.Saea.Buffer;

			bool normalSize = ((buff[offset + 1] & 0x80) > 0);
			if (normalSize)
			{
				if (maxCount < MQMessage.NormalMessageHeaderSize)
				{
					return null;
				}

				if ((buff[offset + 2] & 0x7F) != 0)
				{
					return null;
				}
			}

			var totalMessageBytes = GetMessageLength(normalSize, buff, offset);
			if ((normalSize && totalMessageBytes < MQMessage.NormalMessageHeaderSize) || (!normalSize && totalMessageBytes < MQMessage.SmallMessageHeaderSize))
			{
				return null;
			}

			// Example: a small header declaring 40 bytes with a maxCount of 30 means the message
			// isn't wholly in the buffer, so null is returned.
			if (totalMessageBytes > maxCount)
			{
				return null;
			}

			int contentOffset;
			int contentLength;
			if (normalSize)
			{
				contentOffset = offset + MQMessage.NormalMessageHeaderSize;
				contentLength = totalMessageBytes - MQMessage.NormalMessageHeaderSize;
			}
			else
			{
				contentOffset = offset + MQMessage.SmallMessageHeaderSize;
				contentLength = totalMessageBytes - MQMessage.SmallMessageHeaderSize;
			}

			var r = _pool.GetFromPool();
			r._offset = offset;
			r._contentLengthCache = contentLength;
			r._np = networkPackage;
			r._buffer = buff;
			r._isNormalSize = normalSize;
			r._contenOffset = contentLength == 0 ? -1 : contentOffset;
			r.RecalcMaxOffset();

			return r;
		}

		public static MQMessageSinglePart GetWritable(NetworkPackage networkPackage, int offset, int contentLength, bool shortFormPossible)
		{
			var r = _pool.GetFromPool();
			r._offset = offset;
			r._contentLengthCache = contentLength;
			r._np = networkPackage;
			r._buffer = networkPackage.Saea.Buffer;
			// The form follows the content length, and in the normal form the message id field is
			// zeroed. The type byte is left untouched.
			r._isNormalSize = !MQMessage.IsSmallMessage(contentLength, shortFormPossible);

			if (r._isNormalSize)
			{
				SetMessageLength(r._isNormalSize, r._buffer, offset, contentLength + MQMessage.NormalMessageHeaderSize);
				r._contenOffset = offset + MQMessage.NormalMessageHeaderSize;
				r.MessageId = 0;
			}
			else
			{
				SetMessageLength(r._isNormalSize, r._buffer, offset, contentLength + MQMessage.SmallMessageHeaderSize);
				r._contenOffset = offset + MQMessage.SmallMessageHeaderSize;
			}

			r._contenOffset = contentLength == 0 ? -1 : r._contenOffset;
			r.RecalcMaxOffset();
			return r;
		}

		public IEnumerable<byte> GetContentBytes(int from, int count)
		{
			if (count == 0)
			{
				yield break;
			}

			// Example: content starting at buffer index 10 with 5 bytes has _maxOffset 14, so from
			// 3 with count 2 yields indexes 13 and 14, while count 3 reaches 15 and throws.
			// Because this is an iterator, the check runs on first enumeration, not at the call.
			var realOffset = _contenOffset + from;
			var realMaxOffsetRequested = realOffset + count - 1;

			if (realMaxOffsetRequested > _maxOffset || realOffset < _contenOffset)
			{
				throw new ArgumentOutOfRangeException("Out of range.");
			}

			for (var internalOffset = realOffset; internalOffset <= realMaxOffsetRequested; internalOffset++)
			{
				yield return _buffer[internalOffset];
			}
		}

		public int SetContentBytes(int offset, IEnumerable<byte> bytes)
		{
			if (offset < 0 || offset >= ContentLength)
			{
				throw new ArgumentException();
			}

			// Bytes are written until the sequence ends. A sequence running past the content end
			// throws after the in-range bytes are already stored, and the return value is the
			// number of bytes written.
			int i = _contenOffset + offset;

			foreach (var b in bytes)
			{
				if (i > _maxOffset)
				{
					throw new ArgumentOutOfRangeException("Out of range.");
				}

				_buffer[i++] = b;
			}

			return i - _contenOffset - offset;
		}

		public int Age
		{
			get { return _np.IsReadOnly ? _np.PackageId : 0; }
		}

		public byte TypeId
		{
			get
			{
				return _buffer[_offset];
			}
			set
			{
				CheckWritable();
				_buffer[_offset] = value;
			}
		}

		public void SetType(byte typeId, int subChannel)
		{
			// subChannel is only validated here; only typeId is stored in the header.
			MQMessage.CheckTypeAndSubChannel(typeId, subChannel);
			TypeId = typeId;
		}

		public int ContentLength
		{
			get { return _contentLengthCache; }
			set
			{
				CheckWritable();

				if (value < 0)
				{
					throw new ArgumentOutOfRangeException();
				}

				// Content can only shrink in place: the header's total length is rewritten and
				// _maxOffset moves down. For example, normal-form content cut from 100 to 60
				// stores 60 plus the normal header size.
				if (value > ContentLength)
				{
					throw new ArgumentException("Content cannot grow.");
				}

				_contentLengthCache = value;
				SetMessageLength(_isNormalSize, _buffer, _offset, TotalBytes);
				RecalcMaxOffset();
			}
		}

		public int MessageId
		{
			get
			{
				return _isNormalSize ? ByteArrayHelper.GetInt(_buffer, _offset + 2) : 0;
			}
			set
			{
				if (!_isNormalSize)
				{
					throw new InvalidOperationException("Short form of message doesn't allow nessage ids.");
				}

				ByteArrayHelper.WriteInt(_buffer, _offset + 2, value);
			}
		}

		public int TotalBytes
		{
			get { return ContentLength + (_isNormalSize ? MQMessage.NormalMessageHeaderSize : MQMessage.SmallMessageHeaderSize); }
		}

		/// <summary>
		/// When DetachNP has already run, _np is null and the package isn't notified again, but the
		/// instance is still pooled.
		/// </summary>
		public void Dispose()
		{
			if (_np != null)
			{
				_np.DetachMessage(this);
				_np = null;
				_buffer = null;
			}

			_pool.ReturnToPool(this);
		}

		internal void DetachNP()
		{
			_np = null;
			_buffer = null;
		}

		void RecalcMaxOffset()
		{
			if (ContentLength == 0)
			{
				_maxOffset = -1;
				return;
			}

			_maxOffset = _contenOffset + ContentLength - 1;
		}

		static int GetMessageLength(bool normalSize, byte[] buffer, int offset)
		{
			return normalSize ? ByteArrayHelper.GetInt(buffer, offset + 6) : buffer[offset + 1];
		}

		static int GetContentLength(bool normalSize, byte[] buffer, int offset)
		{
			return normalSize ? GetMessageLength(normalSize, buffer, offset) - MQMessage.NormalMessageHeaderSize :
				GetMessageLength(normalSize, buffer, offset) - MQMessage.SmallMessageHeaderSize;
		}

		static void SetMessageLength(bool normalSize, byte[] buffer, int offset, int messageLength)
		{
			if (normalSize)
			{
				ByteArrayHelper.WriteInt(buffer, offset + 6, messageLength);
				buffer[offset + 1] = 0x80;
			}
			else
			{
				// The small form stores the total length in byte 1, so its high bit must stay
				// clear for GetReadonly to read the message as small.
				buffer[offset + 1] = (byte)messageLength;
			}
		}

		void CheckWritable()
		{
			if (_np.IsReadOnly)
			{
				throw new InvalidOperationException("Instance is readonly.");
			}
		}

		static ObjectPool<MQMessageSinglePart> _pool = new ObjectPool<MQMessageSinglePart>(() => new MQMessageSinglePart());
	}
}
