/*
 * Wraps a double and offers static helpers that pass through to BitConverter and Double for
 * converting between a double and its 64-bit pattern, parsing, NaN and infinity checks, and
 * formatting.
 */
using System;


namespace Composite.Data.Common
{
    /// <remarks>
    /// Utility class. Simplifies processing of double values in non-standard way.
    /// </remarks>
    sealed class CISDouble
    {
        private readonly double value;

        public CISDouble(double value)
        {
            this.value = value;
        }


        public double doubleValue()
        {
            return value;
        }


        public static long doubleToLongBits(double value)
        {
            return BitConverter.DoubleToInt64Bits(value);
        }


        public static long doubleToRawLongBits(double value)
        {
            // Gives the same result as doubleToLongBits, the exact bit pattern with any NaN
            // payload kept.
            return doubleToLongBits(value);
        }


        public static double longBitsToDouble(long bits)
        {
            return BitConverter.Int64BitsToDouble(bits);
        }

        public static double parseDouble(string s)
        {
            // Parses with the current culture; null or malformed text throws.
            return Double.Parse(s);
        }


        public static bool isNaN(double value)
        {
            return Double.IsNaN(value);
        }


        public static bool isInfinite(double v)
        {
            // NaN gives false here.
            return (Double.IsNegativeInfinity(v) || Double.IsPositiveInfinity(v));
        }


        public static string toString(double value, out string buf)
        {
            // Stores the same current-culture string in buf and returns it.
            return (buf = value.ToString());
        }
    }
}
