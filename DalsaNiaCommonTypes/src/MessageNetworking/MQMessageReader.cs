/*
 * Pooled forward-only cursor over an IMQMessage's content. Create takes an instance from a shared
 * static pool and points it at a message and start offset, each Read decodes the next value and
 * advances Offset by its size, and Dispose returns the instance to the pool. Integer reads are
 * big-endian, like those in IMQMessageExtensions.
 */
using System;

namespace DalsaNia.CommonTypes.MessageNetworking
{
	public class MQMessageReader : IDisposable
	{
		public IMQMessage Message { get; private set; }
		public int Offset { get; private set; }

		private MQMessageReader()
		{
		}

		public static MQMessageReader Create(IMQMessage message, int offset)
		{
			var r = _pool.GetFromPool();
			r.Message = message;
			r.Offset = offset;
			return r;
		}

		/// <summary>
		/// Message is cleared before pooling, so a second Dispose finds it null and throws instead
		/// of putting the same instance into the pool twice.
		/// </summary>
		public void Dispose()
		{
			if (Message == null)
			{
				throw new InvalidOperationException("MQMessageReader second dispose call. Severe error.");
			}

			Message = null;
			_pool.ReturnToPool(this);
		}

		public void Skip(int count)
		{
			Offset += count;
		}

		public byte ReadByte()
		{
			// Offset is advanced before the byte is fetched, whereas the other reads advance only
			// after decoding.
			return Message.GetContentByte(Offset++);
		}

		public int ReadInt()
		{
			int result = 0;
			foreach (var b in Message.GetContentBytes(Offset, 4))
			{
				result = result << 8;
				result += b;
			}

			Offset += 4;

			return result;
		}

		public ushort ReadUshort()
		{
			UInt16 result = 0;
			foreach (var b in Message.GetContentBytes(Offset, 2))
			{
				result = (UInt16)(result << 8);
				result += b;
			}

			Offset += 2;

			return result;
		}

		public int ReadInt3()
		{
			int result = 0;
			foreach (var b in Message.GetContentBytes(Offset, 3))
			{
				result = result << 8;
				result += b;
			}

			Offset += 3;

			return result;
		}

		public long ReadLong()
		{
			long result = 0;
			foreach (var b in Message.GetContentBytes(Offset, 8))
			{
				result = result << 8;
				result += b;
			}

			Offset += 8;

			return result;
		}

		public float ReadFloat()
		{
			var result = BitConverterHelper.ToFloat(Message.GetContentBytes(Offset, 4));
			Offset += 4;

			return result;
		}
		public double ReadDouble()
		{
			var result = BitConverterHelper.ToDouble(Message.GetContentBytes(Offset, 8));
			Offset += 8;

			return result;
		}

		static ObjectPool<MQMessageReader> _pool = new ObjectPool<MQMessageReader>(() => new MQMessageReader());
	}
}
