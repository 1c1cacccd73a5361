using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace DalsaNia.CommonTypes
{
	public static class BitConverterHelper
	{
		public static IEnumerable<byte> GetBytes(float value)
		{
			// Writing FloatValue and reading UIntValue reinterprets the same four bytes, so the
			// float's bit pattern passes through unchanged instead of being numerically converted.
			var converter = new FourBytesConverstionStruct { FloatValue = value };
			return GetUIntBytes(converter.UIntValue);
		}

		public static float ToFloat(IEnumerable<byte> bytes)
		{
			var converter = new FourBytesConverstionStruct();
			int count = 0;

			// Each byte is added into the low byte and then shifted up, so the first byte ends up
			// most significant: 3F 80 00 00 gives 0x3F800000, which is 1.0f. With fewer than four
			// bytes the trailing shift still runs, so 12 34 gives 0x123400, and bytes after the
			// fourth are not read.
			foreach (byte value in bytes)
			{
				count++;
				converter.UIntValue += value;
				
				if (count >= 4)
					break;
				
				converter.UIntValue = converter.UIntValue << 8;
			}

			return converter.FloatValue;
		}
		
		public static double ToDouble(IEnumerable<byte> bytes)
		{
			var converter = new EightBytesConverstionStruct();
			int count = 0;

			// Same accumulation as ToFloat over eight bytes; LongValue is an unsigned 64-bit field
			// despite its name.
			foreach (byte value in bytes)
			{
				count++;
				converter.LongValue += value;

				if (count >= 8)
					break;

				converter.LongValue = (converter.LongValue << 8);
			}

			return converter.DoubleValue;
		}

		public static IEnumerable<byte> GetBytes(double value)
		{
			var converter = new EightBytesConverstionStruct { DoubleValue = value };
			return GetULongBytes(converter.LongValue);
		}

		private static IEnumerable<byte> GetUIntBytes(uint value)
		{
			if (BitConverter.IsLittleEndian)
			{
				yield return (byte)(value >> 24);
				yield return (byte)(value >> 16);
				yield return (byte)(value >> 8);
				yield return (byte)(value);
			}
			else
			{
				yield return (byte)(value);
				yield return (byte)(value >> 8);
				yield return (byte)(value >> 16);
				yield return (byte)(value >> 24);
			}
		}

		private static IEnumerable<byte> GetULongBytes(ulong value)
		{
			if (BitConverter.IsLittleEndian)
			{
				yield return (byte)(value >> 56);
				yield return (byte)(value >> 48);
				yield return (byte)(value >> 40);
				yield return (byte)(value >> 32);
				yield return (byte)(value >> 24);
				yield return (byte)(value >> 16);
				yield return (byte)(value >> 8);
				yield return (byte)(value);
			}
			else
			{
				yield return (byte)(value);
				yield return (byte)(value >> 8);
				yield return (byte)(value >> 16);
				yield return (byte)(value >> 24);
				yield return (byte)(value >> 32);
				yield return (byte)(value >> 40);
				yield return (byte)(value >> 48);
				yield return (byte)(value >> 56);
			}
		}

		private static void ForceLittleEndian(byte[] bytes)
		{
			if (!BitConverter.IsLittleEndian)
				Array.Reverse(bytes);
		}

		[StructLayout(LayoutKind.Explicit)]
		private struct FourBytesConverstionStruct
		{
			[FieldOffset(0)]
			public float FloatValue;

			[FieldOffset(0)]
			public uint UIntValue;
		}

		[StructLayout(LayoutKind.Explicit)]
		private struct EightBytesConverstionStruct
		{
			[FieldOffset(0)]
			public double DoubleValue;

			[FieldOffset(0)]
			public ulong LongValue;
		}
	}
}
