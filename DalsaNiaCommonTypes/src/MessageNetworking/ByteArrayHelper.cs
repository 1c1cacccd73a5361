/*
 * Converts integers to and from big-endian byte sequences at given buffer offsets, and compares
 * byte ranges. NetworkPackage uses it for header fields such as the 3-byte package ID and the
 * multi-part counters. Readers assemble values with the most significant byte first. Writers
 * either store into an existing array and return the width written, or lazily yield the bytes. No
 * method checks bounds, so the array indexer throws when offset plus width exceeds the length.
 */
using System;
using System.Collections.Generic;

namespace DalsaNia.CommonTypes.MessageNetworking
{
    static class ByteArrayHelper
    {
        /// <summary>
        /// Compares count bytes from the start of array1 with array2 starting at array2Offset, and
        /// stops at the first difference; a count of zero returns true.
        /// </summary>
        public static bool AreArraysEqual(byte[] array1, byte[] array2, int array2Offset, int count)
        {
            for (int i = 0; i < count; i++)
            {
                if (array1[i] != array2[array2Offset + i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Builds the value as a ulong and then reinterprets the bits as long, so eight 0xFF bytes
        /// give -1.
        /// </summary>
        public static long GetLong(byte[] array, int offset)
        {
            return (long)(((((((((((((
                ((ulong)(array[offset++]) << 8)
               + array[offset++]) << 8)
              + array[offset++]) << 8)
             + array[offset++]) << 8)
            + array[offset++]) << 8)
           + array[offset++]) << 8)
          + array[offset++]) << 8)
         + array[offset]);
        }

        /// <summary>
        /// Shifts in int arithmetic, so in the default unchecked context a first byte of 0x80 or
        /// higher gives a negative result; for example, FF FF FF FE gives -2.
        /// </summary>
        public static int GetInt(byte[] array, int offset)
        {
            return (((((array[offset++] << 8)
                + array[offset++]) << 8)
                + array[offset++]) << 8)
                + array[offset++];
        }

        /// <summary>
        /// Yields only the low 24 bits, matching WriteInt3.
        /// </summary>
        public static IEnumerable<byte> Int2Bytes3(int value)
        {
            yield return (byte)(value >> 16);
            yield return (byte)(value >> 8);
            yield return (byte)value;
        }

        /// <summary>
        /// The result always falls in 0..16777215, so -1 written as three bytes reads back as
        /// 16777215.
        /// </summary>
        public static int GetInt3(byte[] array, int offset)
        {
            return (((array[offset++] << 8)
                + array[offset++]) << 8)
                + array[offset++];
        }

        public static ushort GetUshort(byte[] array, int offset)
        {
            return (ushort)(((array[offset++] << 8)
                + array[offset++]));
        }

        /// <summary>
        /// The combined value 0..65535 is narrowed to short, so bytes FF FE give -2.
        /// </summary>
        public static short GetShort(byte[] array, int offset)
        {
            return (short)(((array[offset++] << 8)
                + array[offset++]));
        }

        /// <summary>
        /// Fills bytes from offset+7 down to offset, keeping only the low byte after each shift,
        /// which gives the same order as Long2Bytes.
        /// </summary>
        public static int WriteLong(byte[] array, int offset, Int64 value)
        {
            array[offset + 7] = (byte)value;
            value >>= 8;
            array[offset + 6] = (byte)value;
            value >>= 8;
            array[offset + 5] = (byte)value;
            value >>= 8;
            array[offset + 4] = (byte)value;
            value >>= 8;
            array[offset + 3] = (byte)value;
            value >>= 8;
            array[offset + 2] = (byte)value;
            value >>= 8;
            array[offset + 1] = (byte)value;
            value >>= 8;
            array[offset] = (byte)value;

            // Returning the width lets callers advance their write offset.
            return 8;
        }

        public static IEnumerable<byte> Int2Bytes(int value)
        {
            yield return (byte)(value >> 24);
            yield return (byte)(value >> 16);
            yield return (byte)(value >> 8);
            yield return (byte)value;
        }

        public static IEnumerable<byte> Uhort2Bytes(ushort value)
        {
            yield return (byte)(value >> 8);
            yield return (byte)value;
        }

        public static IEnumerable<byte> Long2Bytes(long value)
        {
            yield return (byte)(value >> 56);
            yield return (byte)(value >> 48);
            yield return (byte)(value >> 40);
            yield return (byte)(value >> 32);

            yield return (byte)(value >> 24);
            yield return (byte)(value >> 16);
            yield return (byte)(value >> 8);
            yield return (byte)value;
        }

        public static int WriteInt(byte[] array, int offset, int value)
        {
            array[offset++] = (byte)(value >> 24);
            array[offset++] = (byte)(value >> 16);
            array[offset++] = (byte)(value >> 8);
            array[offset] = (byte)value;

            return 4;
        }

        /// <summary>
        /// Stores only the low 24 bits; NetworkPackage writes the package ID this way, right after
        /// the flags byte.
        /// </summary>
        public static int WriteInt3(byte[] array, int offset, int value)
        {
            array[offset++] = (byte)(value >> 16);
            array[offset++] = (byte)(value >> 8);
            array[offset] = (byte)value;

            return 3;
        }

        public static int WriteUshort(byte[] array, int offset, ushort value)
        {
            array[offset++] = (byte)(value >> 8);
            array[offset] = (byte)value;

            return 2;
        }

        public static int WriteShort(byte[] array, int offset, short value)
        {
            array[offset++] = (byte)(value >> 8);
            array[offset] = (byte)value;

            return 2;
        }
    }
}
