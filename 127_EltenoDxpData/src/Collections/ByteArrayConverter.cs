/*
 * Writes primitive values, strings, byte arrays and arrays of these into a caller-supplied byte
 * buffer, and reads them back, using fixed-width little-endian layouts. Every method takes a
 * shared ref index and advances it past the bytes it touched. A record is therefore built by
 * calling writers in sequence and decoded by calling the matching readers in the same order from
 * the same start. Neither side grows the buffer or checks for space, so the caller must size it,
 * and an access out of range throws from the array or BlockCopy. Strings and byte arrays carry an
 * int length prefix so that the boundaries between elements survive.
 */
namespace Elteno.Dxp.Data.Collections
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Widths per value: bool 1 byte; ushort and char 2; int, uint and float 4; long, double,
    /// DateTime and TimeSpan 8; decimal 16.
    /// </summary>
    internal static class ByteArrayConverter
    {
        #region primitive types
        public static void ToByteArrayInt(int value, byte[] dest, ref int index)
        {
            // Casting to uint keeps the two's-complement bits, so -1 is written as FF FF FF FF.
            ToByteArrayUInt((uint)value, dest, ref index);
        }

        public static void ToByteArrayUInt(uint value, byte[] dest, ref int index)
        {
            // Least significant byte first: 0x12345678 becomes 78 56 34 12 at dest[index] through
            // dest[index + 3], and index grows by 4.
            dest[index++] = (byte)(value & 0X000000FF);
            dest[index++] = (byte)((value & 0X0000FF00) >> 8);
            dest[index++] = (byte)((value & 0X00FF0000) >> 16);
            dest[index++] = (byte)((value & 0XFF000000) >> 24);
        }

        public static void ToByteArrayUShort(ushort value, byte[] dest, ref int index)
        {
            dest[index++] = (byte)(value & 0X00FF);
            dest[index++] = (byte)((value & 0XFF00) >> 8);
        }

        public static void ToByteArrayBool(bool value, byte[] dest, ref int index)
        {
            // Only 0 or 1 is written; the reader treats any byte other than 1 as false.
            dest[index++] = (byte)(value ? 1 : 0);
        }

        public static void ToByteArrayLong(long value, byte[] dest, ref int index)
        {
            // Masking and shifting the ulong reinterpretation avoids sign extension; the eight
            // bytes go out low byte first.
            ulong t = (ulong)value;

            dest[index++] = (byte)(t & 0X00000000000000FF);
            dest[index++] = (byte)((t & 0X000000000000FF00) >> 8);
            dest[index++] = (byte)((t & 0X0000000000FF0000) >> 16);
            dest[index++] = (byte)((t & 0X00000000FF000000) >> 24);
            dest[index++] = (byte)((t & 0X000000FF00000000) >> 32);
            dest[index++] = (byte)((t & 0X0000FF0000000000) >> 40);
            dest[index++] = (byte)((t & 0X00FF000000000000) >> 48);
            dest[index++] = (byte)((t & 0XFF00000000000000) >> 56);
        }

        public static void ToByteArrayFloat(float value, byte[] dest, ref int index)
        {
            // The float's IEEE bit pattern, not its numeric value, is stored, so the value
            // round-trips bit for bit.
            ToByteArrayInt(FloatToInt32Bits(value), dest, ref index);
        }

        public static void ToByteArrayDouble(double value, byte[] dest, ref int index)
        {
            ToByteArrayLong(BitConverter.DoubleToInt64Bits(value), dest, ref index);
        }

        public static void ToByteArrayDateTime(DateTime value, byte[] dest, ref int index)
        {
            // notice that we save the kind of datetime in the two low bits
            ulong kind = (ulong)value.Kind &0x3;
            // DateTime ticks stay below 2^62, so shifting left by 2 loses no bits, and Kind (0 to
            // 2) fills the two freed low bits. Example: 10 ticks with Kind Utc (1) is stored as
            // 41.
            ToByteArrayLong((value.Ticks << 2) | (long)kind, dest, ref index);
        }

        public static void ToByteArrayTimeSpan(TimeSpan value, byte[] dest, ref int index)
        {
            // Ticks are stored as a signed long, so negative spans round-trip through the
            // two's-complement bytes.
            ToByteArrayLong(value.Ticks, dest, ref index);
        }

        public static void ToByteArrayDecimal(decimal value, byte[] dest, ref int index)
        {
            // GetBits yields four ints (three for the 96-bit integer, one for sign and scale), so
            // a decimal always takes 16 bytes.
            int[] bits = decimal.GetBits(value);
            ToByteArray(bits, dest, ref index, bits.Length);
        }

        public static void FromByteArray(byte[] bytes, out int value, ref int index)
        {
            // Mirror of the writer: byte 3 shifted by 24 lands in the sign bit, so FF FF FF FF
            // reads back as -1.
            value = bytes[index] | (bytes[index + 1] << 8) | (bytes[index + 2] << 16) | (bytes[index + 3] << 24);
            index += 4;
        }

        public static void FromByteArray(byte[] bytes, out uint value, ref int index)
        {
            value = (uint)(bytes[index] | (bytes[index + 1] << 8) | (bytes[index + 2] << 16) | (bytes[index + 3] << 24));
            index += 4;
        }

        public static void FromByteArray(byte[] bytes, out ushort value, ref int index)
        {
            value = (ushort)(bytes[index] | (bytes[index + 1] << 8));
            index += 2;
        }

        public static void FromByteArray(byte[] bytes, out bool value, ref int index)
        {
            // Only the byte 1 yields true; 0 and every other value yield false.
            value = bytes[index] == 1;
            index++;
        }

        public static void FromByteArray(byte[] bytes, out long value, ref int index)
        {
            // The bytes above the lowest are widened to long before shifting, so a high bit in
            // byte 3 is not sign-extended; the upper four bytes are assembled first and then moved
            // to bits 32 to 63 together.
            value = bytes[index] |
                    ((long)bytes[index + 1] << 8) |
                    ((long)bytes[index + 2] << 16) |
                    ((long)bytes[index + 3] << 24) |
                    ((bytes[index + 4] |
                      ((long)bytes[index + 5] << 8) |
                      ((long)bytes[index + 6] << 16) |
                      ((long)bytes[index + 7] << 24)) << 32);
            index += 8;
        }

        public static void FromByteArray(byte[] bytes, out float value, ref int index)
        {
            int tmp;
            FromByteArray(bytes, out tmp, ref index);
            // The bits are reinterpreted through the union, the inverse of the writer's
            // FloatToInt32Bits step.
            value = Int32ToFloatBits(tmp);
        }

        public static void FromByteArray(byte[] bytes, out double value, ref int index)
        {
            long temp;
            FromByteArray(bytes, out temp, ref index);
            value = BitConverter.Int64BitsToDouble(temp);
        }

        public static void FromByteArray(byte[] bytes, out DateTime value, ref int index)
        {
            // notice that we save the kind of datetime in the two low bits
            long tmp;
            FromByteArray(bytes, out tmp, ref index);
            // The unsigned shift drops the two Kind bits without carrying the top bit down,
            // recovering the ticks, and the low two bits become the Kind. Example: 41 gives 10
            // ticks, Kind Utc. A stored 3 is not a valid Kind, and the DateTime constructor throws
            // ArgumentException on it.
            value = new DateTime((long)((ulong)tmp >> 2), (DateTimeKind)(tmp & 0x3));
        }

        public static void FromByteArray(byte[] bytes, out TimeSpan value, ref int index)
        {
            long tmp = 0;
            FromByteArray(bytes, out tmp, ref index);
            value = new TimeSpan(tmp);
        }

        public static void FromByteArray(byte[] bytes, out decimal value, ref int index)
        {
            // The four-int buffer matches the 16 bytes written by ToByteArrayDecimal.
            int[] bits = new int[4];
            FromByteArray(bytes, bits, ref index);
            value = new decimal(bits);
        }
        #endregion

        #region string and byte[]
        /// <summary>
        /// length counts chars, not bytes, so 2 * length bytes are consumed; a length of 0 gives an
        /// empty string. The length prefix itself is read by the caller.
        /// </summary>
        public static void FromByteArray(byte[] bytes, out string dest, int length, ref int index)
        {
            char[] chars = new char[length];
            FromByteArray(bytes, chars, ref index);
            dest = new string(chars);
        }

        public static void FromByteArray(byte[] bytes, out byte[] dest, int length, ref int index)
        {
            dest = new byte[length];
            // Copies length bytes starting at index; BlockCopy throws if that range runs past the
            // end of bytes.
            Buffer.BlockCopy(bytes, index, dest, 0, length);
            index += length;
        }
        #endregion


        #region array
        /// <summary>
        /// Only the first actualCount elements are written, so the tail of a partly filled array
        /// can be left out; actualCount must not exceed array.Length.
        /// </summary>
        public static void ToByteArray(int[] array, byte[] dest, ref int index, int actualCount)
        {
            for (int i = 0; i < actualCount; i++)
            {
                ToByteArrayInt(array[i], dest, ref index);
            }
        }

        /// <summary>
        /// Unlike the int overload, this one writes every element of the array.
        /// </summary>
        public static void ToByteArray(uint[] array, byte[] dest, ref int index)
        {
            for (int i = 0; i < array.Length; i++)
            {
                ToByteArrayUInt(array[i], dest, ref index);
            }
        }

        public static void ToByteArray(ushort[] array, byte[] dest, ref int index)
        {
            for (int i = 0; i < array.Length; i++)
            {
                ToByteArrayUShort(array[i], dest, ref index);
            }
        }

        public static void ToByteArray(long[] array, byte[] dest, ref int index, int actualCount)
        {
            for (int i = 0; i < actualCount; i++)
            {
                ToByteArrayLong(array[i], dest, ref index);
            }
        }

        public static void ToByteArray(bool[] array, byte[] dest, ref int index, int actualCount)
        {
            for (int i = 0; i < actualCount; i++)
            {
                ToByteArrayBool(array[i], dest, ref index);
            }
        }

        public static void ToByteArray(float[] array, byte[] dest, ref int index, int actualCount)
        {
            for (int i = 0; i < actualCount; i++)
            {
                ToByteArrayFloat(array[i], dest, ref index);
            }
        }

        public static void ToByteArray(double[] array, byte[] dest, ref int index, int actualCount)
        {
            for (int i = 0; i < actualCount; i++)
            {
                ToByteArrayDouble(array[i], dest, ref index);
            }
        }

        public static void ToByteArray(DateTime[] array, byte[] dest, ref int index)
        {
            for (int i = 0; i < array.Length; i++)
            {
                ToByteArrayDateTime(array[i], dest, ref index);
            }
        }

        public static void ToByteArray(TimeSpan[] array, byte[] dest, ref int index)
        {
            for (int i = 0; i < array.Length; i++)
            {
                ToByteArrayTimeSpan(array[i], dest, ref index);
            }
        }

        public static void ToByteArray(decimal[] array, byte[] dest, ref int index)
        {
            for (int i = 0; i < array.Length; i++)
            {
                ToByteArrayDecimal(array[i], dest, ref index);
            }
        }

        public static void ToByteArray(char[] array, byte[] dest, ref int index)
        {
            for (int i = 0; i < array.Length; i++)
            {
                // Each char is one UTF-16 code unit written as two bytes, low first, with no
                // encoding step, so lone surrogates pass through unchanged.
                dest[index++] = (byte)(array[i] & 0X00FF);
                dest[index++] = (byte)((array[i] & 0XFF00) >> 8);
            }
        }

        public static void ToByteArray(string[] array, byte[] dest, ref int index)
        {
            for (int i = 0; i < array.Length; i++)
            {
                char[] chars;
                if (array[i] == null)
                {
                    // A null entry writes the -1 marker followed by zero chars, so it takes
                    // exactly 4 bytes; an empty string writes 0 and reads back as empty, not null.
                    chars = Array.Empty<char>();
                    ToByteArrayInt(-1, dest, ref index);   // -1 denotes a null value
                }
                else
                {
                    chars = array[i].ToCharArray();
                    ToByteArrayInt(chars.Length, dest, ref index);
                }

                // Layout per string is a 4-byte char count followed by 2 bytes per char. Example:
                // "ab" takes 4 + 4 = 8 bytes.
                ToByteArray(chars, dest, ref index);
            }
        }

        public static void ToByteArray(byte[][] array, byte[] dest, ref int index)
        {
            for (int i = 0; i < array.Length; i++)
            {
                byte[] bytes;
                if (array[i] == null)
                {
                    // A null entry writes -1 and no payload; the shared BlockCopy below then
                    // copies zero bytes.
                    bytes = Array.Empty<byte>();
                    ToByteArrayInt(-1, dest, ref index);   // -1 denotes a null value
                }
                else
                {
                    bytes = array[i];
                    ToByteArrayInt(bytes.Length, dest, ref index);
                }

                Buffer.BlockCopy(bytes, 0, dest, index, bytes.Length);
                index += bytes.Length;
            }
        }

        /// <summary>
        /// The array readers fill exactly dest.Length elements, so the caller must allocate dest
        /// with the element count that was written.
        /// </summary>
        public static void FromByteArray(byte[] bytes, int[] dest, ref int index)
        {
            for (int i = 0; i < dest.Length; i++)
            {
                FromByteArray(bytes, out dest[i], ref index);
            }
        }

        public static void FromByteArray(byte[] bytes, uint[] dest, ref int index)
        {
            for (int i = 0; i < dest.Length; i++)
            {
                FromByteArray(bytes, out dest[i], ref index);
            }
        }

        public static void FromByteArray(byte[] bytes, ushort[] dest, ref int index)
        {
            for (int i = 0; i < dest.Length; i++)
            {
                FromByteArray(bytes, out dest[i], ref index);
            }
        }

        public static void FromByteArray(byte[] bytes, long[] dest, ref int index)
        {
            for (int i = 0; i < dest.Length; i++)
            {
                FromByteArray(bytes, out dest[i], ref index);
            }
        }

        public static void FromByteArray(byte[] bytes, bool[] dest, ref int index)
        {
            for (int i = 0; i < dest.Length; i++)
            {
                FromByteArray(bytes, out dest[i], ref index);
            }
        }

        public static void FromByteArray(byte[] bytes, float[] dest, ref int index)
        {
            for (int i = 0; i < dest.Length; i++)
            {
                FromByteArray(bytes, out dest[i], ref index);
            }
        }

        public static void FromByteArray(byte[] bytes, double[] dest, ref int index)
        {
            for (int i = 0; i < dest.Length; i++)
            {
                FromByteArray(bytes, out dest[i], ref index);
            }
        }

        public static void FromByteArray(byte[] bytes, DateTime[] dest, ref int index)
        {
            for (int i = 0; i < dest.Length; i++)
            {
                FromByteArray(bytes, out dest[i], ref index);
            }
        }

        public static void FromByteArray(byte[] bytes, TimeSpan[] dest, ref int index)
        {
            for (int i = 0; i < dest.Length; i++)
            {
                FromByteArray(bytes, out dest[i], ref index);
            }
        }

        public static void FromByteArray(byte[] bytes, decimal[] dest, ref int index)
        {
            for (int i = 0; i < dest.Length; i++)
            {
                FromByteArray(bytes, out dest[i], ref index);
            }
        }

        public static void FromByteArray(byte[] bytes, char[] dest, ref int index)
        {
            for (int i = 0; i < dest.Length; i++)
            {
                // Rebuilds the UTF-16 unit from the low byte and the high byte shifted left by 8.
                dest[i] = (char)(bytes[index] | (char)(bytes[index + 1] << 8));
                index += 2;
            }
        }

        public static void FromByteArray(byte[] bytes, string[] dest, ref int index)
        {
            for (int i = 0; i < dest.Length; i++)
            {
                int length;
                FromByteArray(bytes, out length, ref index);
                // Any negative prefix, not only -1, decodes as null; otherwise length chars
                // follow.
                if (length < 0)
                {
                    dest[i] = null;
                }
                else
                {
                    FromByteArray(bytes, out dest[i], length, ref index);
                }
            }
        }

        public static void FromByteArray(byte[] bytes, byte[][] dest, ref int index)
        {
            for (int i = 0; i < dest.Length; i++)
            {
                int length;
                FromByteArray(bytes, out length, ref index);
                // Same prefix rule as for strings: a negative prefix gives null, otherwise length
                // raw bytes follow.
                if (length < 0)
                {
                    dest[i] = null;
                }
                else
                {
                    FromByteArray(bytes, out dest[i], length, ref index);
                }
            }
        }
        #endregion

        /// <summary>
        /// Explicit layout puts both fields at offset 0, so writing one field and reading the other
        /// reinterprets the same four bytes with no numeric conversion.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct FloatIntegerUnion
        {
            [FieldOffset(0)]
            public float FloatValue;

            [FieldOffset(0)]
            public int IntegerValue;
        }

        /// <summary>
        /// Reinterprets the bits of a float as an int. Will not throw exception, even on overflow
        /// </summary>
        /// <param name="value">The input to reinterpret</param>
        /// <returns>The integer with the same bits</returns>
        private static int FloatToInt32Bits(float value)
        {
            // Writing FloatValue and then reading IntegerValue returns the raw bit pattern; 1.0f
            // gives 0x3F800000.
            FloatIntegerUnion union = default(FloatIntegerUnion);
            union.FloatValue = value;
            return union.IntegerValue;
        }

        private static float Int32ToFloatBits(int value)
        {
            // Inverse of FloatToInt32Bits: 0x3F800000 reads back as 1.0f.
            FloatIntegerUnion union = default(FloatIntegerUnion);
            union.IntegerValue = value;
            return union.FloatValue;
        }
    }
}
