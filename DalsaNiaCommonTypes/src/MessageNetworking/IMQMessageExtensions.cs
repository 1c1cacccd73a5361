/*
 * Extension helpers that read and write typed values in an IMQMessage's content by turning them
 * into byte sequences passed through the message's own GetContentBytes and SetContentBytes.
 * Integer reads fold bytes most significant first, while the writes leave encoding to
 * ByteArrayHelper.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalsaNia.CommonTypes.MessageNetworking
{
	public static class IMQMessageExtensions
	{
		/// <summary>
		/// The sub channel follows the high bit of typeId: 200 maps to sub channel 1 and 100 to sub
		/// channel 0.
		/// </summary>
		public static void SetType(this IMQMessage message, byte typeId)
		{
			if (typeId > 127)
			{
				message.SetType(typeId, 1);
			}
			else
			{
				message.SetType(typeId, 0);
			}
		}

		public static byte GetContentByte(this IMQMessage message, int offset)
		{
			// First() enumerates the one-byte range, so any range error raised by the message
			// during enumeration surfaces here.
			return message.GetContentBytes(offset, 1).First();
		}

		public static void SetContentByte(this IMQMessage message, int index, byte value)
		{
			message.SetContentBytes(index, Byte2Bytes(value));
		}

		/// <summary>
		/// Wraps one byte as a sequence so SetContentByte can reuse SetContentBytes.
		/// </summary>
		static IEnumerable<byte> Byte2Bytes(byte value)
		{
			yield return value;
		}

		public static void SetContentInt(this IMQMessage message, int offset, int value)
		{
			message.SetContentBytes(offset, ByteArrayHelper.Int2Bytes(value));
		}

		public static void SetContentInt3(this IMQMessage message, int offset, int value)
		{
			message.SetContentBytes(offset, ByteArrayHelper.Int2Bytes3(value));
		}

		public static void SetContentUshort(this IMQMessage message, int offset, UInt16 value)
		{
			message.SetContentBytes(offset, ByteArrayHelper.Uhort2Bytes(value));
		}

		public static void SetContentLong(this IMQMessage message, int offset, Int64 value)
		{
			message.SetContentBytes(offset, ByteArrayHelper.Long2Bytes(value));
		}

		public static IEnumerable<byte> GetContentBytes(this IMQMessage message)
		{
			return message.GetContentBytes(0, message.ContentLength);
		}

		/// <summary>
		/// Big-endian: each byte shifts the earlier ones left by 8, so 00 00 01 02 gives 258, and a
		/// first byte of 0x80 or more yields a negative int.
		/// </summary>
		public static int GetContentInt(this IMQMessage message, int offset)
		{
			int result = 0;
			foreach (var b in message.GetContentBytes(offset, 4))
			{
				result = result << 8;
				result += b;
			}

			return result;
		}

		public static UInt16 GetContentUshort(this IMQMessage message, int offset)
		{
			UInt16 result = 0;
			foreach (var b in message.GetContentBytes(offset, 2))
			{
				result = (UInt16)(result << 8);
				result += b;
			}

			return result;
		}

		/// <summary>
		/// Only 24 bits are filled, so the result stays between 0 and 16777215 and is never
		/// negative.
		/// </summary>
		public static int GetContentInt3(this IMQMessage message, int offset)
		{
			int result = 0;
			foreach (var b in message.GetContentBytes(offset, 3))
			{
				result = result << 8;
				result += b;
			}

			return result;
		}

		public static long GetContentLong(this IMQMessage message, int offset)
		{
			long result = 0;
			foreach (var b in message.GetContentBytes(offset, 8))
			{
				result = result << 8;
				result += b;
			}

			return result;
		}
	}
}
