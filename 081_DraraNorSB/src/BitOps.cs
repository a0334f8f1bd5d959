using System;
using System.Linq;

namespace DraraNor.SB
{
    internal static class BitOps
    {
        /// <summary> 
        /// Count the fixed-size steps needed so that their sum is at least size.
        /// </summary>
        /// <param name="step">Size of step</param>
        /// <param name="size">Needed size</param>
        /// <returns>Number of steps</returns>
        public static int CountStepsInSize(int step, int size)
        {
            // Integer ceiling division: step 4 and size 10 give 3. step must be nonzero, and step
            // + size can overflow near int.MaxValue.
            return (step + size - 1) / step;
        }

        /// <summary>
        /// Round the input up so that it is a multiple of 4.
        /// </summary>
        /// <param name="numBytes">The number of bytes</param>
        /// <returns>The smallest multiple of 4 that is at least numBytes</returns>
        public static int RoundToWord(int numBytes)
        {
            // Adding 3 and clearing the low two bits rounds up, so 5 becomes 8 and 8 stays 8.
            return (numBytes + 3) & (~3);
        }
        /// <summary>
        /// Calculate the number of bytes required to to hold numBits bits.
        /// </summary>
        /// <param name="numBits">Number of bits</param>
        /// <returns>Number of bytes</returns>
        public static int BytesRequiredForBits(int numBits)
        {
            // Ceiling of numBits / 8: 9 bits need 2 bytes, 0 bits need 0.
            return (numBits + 7) / 8;
        }

        /// <summary>
        /// Set a bit indexed relative to the given byte offset.
        /// </summary>
        /// <param name="bytes">Byte array</param>
        /// <param name="offset">Byte offset</param>
        /// <param name="bitIndex">Bit index relative to both byte and bit offsets</param>
        public static void SetBit(byte[] bytes, int offset, int bitIndex)
        {
            int byte_index = bitIndex / 8 + offset;
            // Bit 0 is the least significant bit of each byte. For example bitIndex 10 with offset
            // 2 sets 0x04 in bytes[3]. A negative bitIndex gives a negative remainder and a wrong
            // index.
            bytes[byte_index] |= (byte)(1 << (bitIndex % 8));
        }

        /// <summary>
        /// Set a bit in bytes at an absolute index, independent of any offset.
        /// </summary>
        /// <param name="bytes">Byte array</param>
        /// <param name="bitIndex">Bit index relative to byte and bit offsets</param>
        public static void SetBit(byte[] bytes, int bitIndex)
        {
            int byte_index = bitIndex / 8;
            bytes[byte_index] |= (byte)(1 << (bitIndex % 8));
        }

        /// <summary>
        /// Clear a bit indexed relative to the given byte offset.
        /// </summary>
        /// <param name="bytes">Byte array</param>
        /// <param name="offset">Byte offset</param>
        /// <param name="bitIndex">Bit index relative to both byte and bit offsets</param>
        public static void UnsetBit(byte[] bytes, int offset, int bitIndex)
        {
            int byte_index = bitIndex / 8 + offset;
            bytes[byte_index] &= (byte)(~(1 << (bitIndex % 8)));
        }

        /// <summary>
        /// Clear a bit in bytes at an absolute index, independent of any offset.
        /// </summary>
        /// <param name="bytes">Byte array</param>
        /// <param name="bitIndex">Bit index relative to byte and bit offsets</param>
        public static void UnsetBit(byte[] bytes, int bitIndex)
        {
            int byte_index = bitIndex / 8;
            bytes[byte_index] &= (byte)(~(1 << (bitIndex % 8)));
        }

        /// <summary>
        /// Test a bit indexed relative to the given byte offset.
        /// </summary>
        /// <param name="bytes">Byte array</param>
        /// <param name="offset">Byte offset</param>
        /// <param name="bitIndex">Bit index relative to both byte and bit offsets</param>
        public static bool TestBit(byte[] bytes, int offset, int bitIndex)
        {
            return (bytes[bitIndex / 8 + offset] & (1 << (bitIndex % 8))) != 0;
        }

        /// <summary>
        /// Test a bit in bytes at an absolute index, independent of any offset.
        /// </summary>
        /// <param name="bytes">Byte array</param>
        /// <param name="bitIndex">Bit index relative to byte and bit offsets</param>
        public static bool TestBit(byte[] bytes, int bitIndex)
        {
            return (bytes[bitIndex / 8] & (1 << (bitIndex % 8))) != 0;
        }

        /// <summary>
        /// Get the value of the indexed bit in the byte array.  The return value 2 ** (i % 8)
        /// if bit i is set, and 0 otherwise.
        /// </summary>
        public static int GetBit(byte[] bytes, int bitIndex)
        {
            // Returns the masked bit value rather than a bool: bit 10 set gives 4. >> 3 rounds
            // toward negative infinity while % 8 can go negative, so a negative index is not
            // supported.
            return bytes[bitIndex >> 3] & (1 << (bitIndex % 8));
        }

        /// <summary>
        /// Pack an offset and a length into a 64-bit long; offset is the high-order 32 bits,
        /// and length is the low-order 32 bits.  No alignment is imposed on either input.
        /// </summary>
        /// <param name="offset">Offset</param>
        /// <param name="length">Length</param>
        /// <returns>64-bit long with an offset in the high-order 32 bits and a length in the low-order 32 bits</returns>
        public static long MakeOffLen(int offset, int length)
        {
            // length is cast to uint so a negative length does not sign-extend over the offset
            // bits. MakeOffLen(1, 2) is 0x0000000100000002.
            return (((long)offset) << 32) | ((uint)length);
        }

        /// <summary>
        /// Unpack the offset from the high-order 32 bits of a 64-bit long.
        /// </summary>
        /// <param name="offlen">64-bit long binary-packed offset and length</param>
        /// <returns>Offset from high-order bits</returns>
        public static int OffsetFromOffLen(long offlen)
        {
            // Arithmetic shift restores a negative offset exactly.
            return (int)(offlen >> 32);
        }

        /// <summary>
        /// Unpack the length from the low-order 32 bits of a 64-bit long.
        /// </summary>
        /// <param name="offlen">64-bit long binary-packed offset and length</param>
        /// <returns>Length from low-order bits</returns>
        public static int LengthFromOffLen(long offlen)
        {
            // Truncation keeps the low 32 bits, so a negative length round-trips.
            return (int)offlen;
        }
    }
}
