/*
 * Wraps a float and offers static helpers that move between a float and its 32-bit pattern, plus
 * parsing and formatting.
 */
using System;


namespace Composite.Data.Common
{
    /// <remarks>
    /// Utility class. Simplifies processing of float values in non-standard way.
    /// </remarks>
    sealed class Float
    {
        private readonly float value;


        public Float(float value)
        {
            this.value = value;
        }


        public static string toString(float value, out string buf)
        {
            return (buf = value.ToString());
        }


        public static int floatToRawIntBits(float value)
        {
            byte[] b = BitConverter.GetBytes(value);
            // Treats b[0] as the lowest byte; e.g. 1.0f yields bytes 00 00 80 3F, giving
            // 0x3F800000.
            return ((b[3] & 0xff) << 24) | ((b[2] & 0xff) << 16) | ((b[1] & 0xff) << 8) | (b[0] & 0xff);
        }


        public static float intBitsToFloat(int bits)
        {
            // Splits bits in the order floatToRawIntBits reads them, so 0x3F800000 returns 1.0f.
            byte[] b = new byte[] { 0x0, 0x0, 0x0, (byte)(bits >> 24) };
            b[2] = (byte)(bits >> 16);
            b[1] = (byte)(bits >> 8);
            b[0] = (byte)bits;

            return BitConverter.ToSingle(b, 0);
        }


        public static float parseFloat(string s)
        {
            // Uses the current culture; null or malformed text throws.
            return Single.Parse(s);
        }
    }
}
