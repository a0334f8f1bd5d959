using System;

namespace DraraNor.SB
{
    /// <summary>
    /// Type-safe enumeration of byte ordering, or "endianness".
    /// </summary>
    public sealed class ByteOrder
    {
        /// <summary>Little-endian byte order, in which the LSB comes first.</summary>
        public static ByteOrder LITTLE_ENDIAN = new ByteOrder(LE);
        /// <summary>Big-endian byte order, in which the MSB comes first.</summary>
        public static ByteOrder BIG_ENDIAN = new ByteOrder(BE);
        /// <summary>
        /// Holds LE or BE; the constructor maps any value other than LE to BE.
        /// </summary>
        private byte endianness;

        /// <summary>
        /// Static initializers run in textual order, so LE and BE are still 0 when LITTLE_ENDIAN
        /// and BIG_ENDIAN are built above; both instances get endianness 0. Declaring these before
        /// the instances, or making them const, would give BIG_ENDIAN the value 1.
        /// </summary>
        private static byte LE = 0;
        private static byte BE = 1;
        /// <summary>Return the BitConverter value that corresponds to the given ByteOrder.</summary>
        /// <returns>the hardware's native order</returns>
        public static ByteOrder NativeOrder()
        {
            // Reports the order of the machine running the code, not the order used by the Get
            // methods, which always read little-endian.
            if (!BitConverter.IsLittleEndian)
                return BIG_ENDIAN;
            else
                return LITTLE_ENDIAN;
        }

        /// <summary>Get a bool assuming packed bytes are in the network independent order.</summary>
        /// <param name="bytes">Packed bytes</param>
        /// <param name="pos">Position in bytes, which need not be aligned</param>
        /// <returns>The bool value</returns>
        public static bool GetBool(byte[] bytes, int pos)
        {
            return bytes[pos] != 0;
        }

        /// <summary>Get a bool assuming packed bytes are in the network independent order.</summary>
        /// <param name="bytes">Packed bytes</param>
        /// <returns>The bool value</returns>
        public static bool GetBool(byte[] bytes)
        {
            return GetBool(bytes, 0);
        }

        /// <summary>Get a int assuming packed bytes are in the network independent order.</summary>
        /// <param name="bytes">Packed bytes</param>
        /// <param name="pos">Position in bytes, which need not be aligned</param>
        /// <returns>The int value</returns>
        public static int GetInt(byte[] bytes, int pos)
        {
            // Little-endian read of four bytes at pos; bytes[pos + 3] lands in the sign bit. For
            // example 01 00 00 80 gives 0x80000001, a negative int. pos + 3 must be inside the
            // array or an IndexOutOfRangeException is thrown.
            return ((bytes[pos + 3] << 24) |
                    (bytes[pos + 2] << 16) |
                    (bytes[pos + 1] << 8) |
                     bytes[pos]);
        }

        /// <summary>Get a int assuming packed bytes are in the network independent order.</summary>
        /// <param name="bytes">Packed bytes</param>
        /// <returns>The int value</returns>
        public static int GetInt(byte[] bytes)
        {
            return GetInt(bytes, 0);
        }

        /// <summary>Get a long assuming packed bytes are in the network independent order.</summary>
        /// <param name="bytes">Packed bytes</param>
        /// <param name="pos">Position in bytes, which need not be aligned</param>
        /// <returns>The long value</returns>
        public static long GetLong(byte[] bytes, int pos)
        {
            // Each byte is cast to long before shifting because an int shift count is taken mod
            // 32, so an uncast shift by 56 would shift by 24. The bytes are unsigned, so the ORs
            // do not sign-extend.
            return (((long)bytes[pos + 7] << 56) |
                    ((long)bytes[pos + 6] << 48) |
                    ((long)bytes[pos + 5] << 40) |
                    ((long)bytes[pos + 4] << 32) |
                    ((long)bytes[pos + 3] << 24) |
                    ((long)bytes[pos + 2] << 16) |
                    ((long)bytes[pos + 1] << 8) |
                    ((long)bytes[pos]));
        }

        /// <summary>Get a long assuming packed bytes are in the network independent order.</summary>
        /// <param name="bytes">Packed bytes</param>
        /// <returns>The long value</returns>
        public static long GetLong(byte[] bytes)
        {
            return GetLong(bytes, 0);
        }

        /// <summary>Get a double assuming packed bytes are in the network independent order.</summary>
        /// <param name="bytes">Packed bytes</param>
        /// <param name="pos">Position in bytes, which need not be aligned</param>
        /// <returns>The double value</returns>
        public static double GetDouble(byte[] bytes, int pos)
        {
            // Reinterprets the eight little-endian bytes as IEEE 754 bits without any numeric
            // conversion.
            return BitConverter.Int64BitsToDouble(GetLong(bytes, pos));
        }

        /// <summary>Get a double assuming packed bytes are in the network independent order.</summary>
        /// <param name="bytes">Packed bytes</param>
        /// <returns>The double value</returns>
        public static double GetDouble(byte[] bytes)
        {
            return BitConverter.Int64BitsToDouble(GetLong(bytes, 0));
        }

        private ByteOrder(byte order)
        {
            // Only the exact LE value keeps LE; every other input becomes BE.
            endianness = (order == LE) ? LE : BE;
        }
    } // ByteOrder

} // DraraNor.SB
