using System;
using System.Runtime.InteropServices;

namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// Class that covers mostly floating point comparisons, but a few other floating point aspects as well.
	/// </summary>
	internal static class FloatingPoint
	{
		/// <summary>Checks if the two supplied doubles are almost equal.
		/// </summary>
		/// <param name="d1">The number to compare to.</param>
		/// <param name="d2">The number to compare with.</param>
		/// <returns>True if the two numbers are almost the same, False if not.</returns>
		internal static bool AlmostEqual(double d1, double d2)
		{
			// The default for doubles is 10 ULPs, while floats default to 5.
			return AlmostEqual(d1, d2, 10);
		}

		/// <summary>Checks if the two supplied floats are almost equal.
		/// </summary>
		/// <param name="f1">The number to compare to.</param>
		/// <param name="f2">The number to compare with.</param>
		/// <returns>True if the two numbers are almost the same, False if not.</returns>
		internal static bool AlmostEqual(float f1, float f2)
		{
			return AlmostEqual2(f1, f2, 5);
		}

		/// <summary>
		/// Checks if the two supplied floats are almost equal, using the specified number of units in the last place
		/// to do the comparison (from the paper by Knuth).
		/// </summary>
		/// <param name="f1">The number to compare to.</param>
		/// <param name="f2">The number to compare with.</param>
		/// <param name="tolerance">The number of units in the last place to use for comparing the floating point 
		/// numbers</param>
		/// <returns>True if the two numbers are almost the same, False if not.</returns>
		internal static bool AlmostEqual(float f1, float f2, int tolerance)
		{
			return AlmostEqual2(f1, f2, tolerance);
		}

		/// <summary>
		/// Checks if the two supplied doubles are almost equal, using the specified number of units in the last place
		/// to do the comparison (from the paper by Knuth).
		/// </summary>
		/// <param name="d1">The number to compare to.</param>
		/// <param name="d2">The number to compare with.</param>
		/// <param name="tolerance">The number of units in the last place to use for comparing the floating point 
		/// numbers</param>
		/// <returns>True if the two numbers are almost the same, False if not.</returns>
		internal static bool AlmostEqual(double d1, double d2, int tolerance)
		{
			// Exact equality is handled first, which covers equal infinities and makes any
			// tolerance of zero or more accept identical values.
			if (d1 == d2)
			{
				return true;
			}

			// The raw IEEE-754 bits are reinterpreted as a signed integer so that adjacent doubles
			// differ by exactly 1, which lets the tolerance count units in the last place.
			long aLong = BitConverter.DoubleToInt64Bits(d1);
			if (aLong < 0)
			{
				// Negative doubles have the sign bit set and grow more negative as the integer
				// grows, so this remaps them to run below zero in order; -0.0 maps to 0 and lands
				// next to +0.0.
				aLong = Int64.MinValue - aLong;
			}
			long bLong = BitConverter.DoubleToInt64Bits(d2);
			if (bLong < 0)
			{
				bLong = Int64.MinValue - bLong;
			}

			// The difference counts the representable doubles between the two values, e.g. 1.0 and
			// the next double up differ by 1. Values of opposite sign far from zero can overflow
			// this subtraction.
			long longDiff = aLong - bLong;

			if (longDiff > 0)
			{
				// The sign is checked first so the tolerance is applied as a symmetric band of
				// plus or minus tolerance steps.
				return longDiff <= tolerance;
			}
			return longDiff >= (-tolerance);
		}

		/// <summary>Another implementation of AlmostEqual that doesn't have the same problem for
		///          denormalized values.
		/// </summary>
		/// <param name="f1">One float.</param>
		/// <param name="f2">Another float.</param>
		/// <returns>True if the two values are almost equal.</returns>
		internal static bool AlmostEqual2(float f1, float f2)
		{
			return AlmostEqual2(f1, f2, 5);
		}

		/// <summary>Another implementation of AlmostEqual that doesn't have the same problem for
		///          denormalized values.
		/// </summary>
		/// <param name="f1">One float.</param>
		/// <param name="f2">Another float.</param>
		/// <param name="tolerance">The number of units in the last place to use for comparing the floating point 
		/// numbers</param>
		/// <returns>True if the two values are almost equal.</returns>
		internal static bool AlmostEqual2(float f1, float f2, int tolerance)
		{
			if (f1 == f2)
			{
				return true;
			}

			// This uses the same remapping as the double version, applied to the 32-bit pattern.
			int aInt = FloatToInt32Bits(f1);
			if (aInt < 0)
			{
				aInt = Int32.MinValue - aInt;
			}
			int bInt = FloatToInt32Bits(f2);
			if (bInt < 0)
			{
				bInt = Int32.MinValue - bInt;
			}
			
			int intDiff = aInt - bInt;
			if (intDiff > 0)
			{
				return intDiff <= tolerance;
			}
			return intDiff >= (-tolerance);
		}

		/// <summary>
		/// Both fields share offset 0, so writing the float and reading the int gives its raw bit
		/// pattern without any numeric conversion.
		/// </summary>
		[StructLayout(LayoutKind.Explicit)]
		private struct FloatIntegerUnion
		{
			[FieldOffset(0)]
			internal float FloatValue;

			[FieldOffset(0)]
			internal Int32 IntegerValue;
		}

		/// <summary>
		/// Bit-masks IEEE-754 floating-point number to Int32, very useful when doing ULP based floating point comparison.
		/// </summary>
		/// <param name="value">The floating point value to mask to 32-bit Int32</param>
		/// <returns>32-bit presentation of the floating point value</returns>
		internal static int FloatToInt32Bits(float value)
		{
			FloatIntegerUnion u = new FloatIntegerUnion();
			u.FloatValue = value;

			return u.IntegerValue;
		}

		/// <summary>
		/// Performs a floating point comparison for greater-or-equal
		/// </summary>
		/// <param name="d1">The first double value</param>
		/// <param name="d2">The second double value</param>
		/// <returns>true if d1 >= d2</returns>
		internal static bool GreaterOrEqual(double d1, double d2)
		{
			// This is true when d1 is strictly greater or within 10 ULPs of d2, so a value
			// slightly below d2 still counts as equal.
			return ((d1 > d2) || AlmostEqual(d1,d2));
		}

		/// <summary>
		/// Performs a floating point comparison for greater-or-equal
		/// </summary>
		/// <param name="d1">The first double value</param>
		/// <param name="d2">The second double value</param>
		/// <param name="tolerance">The number of units in the last place to use for comparing the floating point 
		/// numbers</param>
		/// <returns>true if d1 >= d2</returns>
		internal static bool GreaterOrEqual(double d1, double d2, int tolerance)
		{
			return ((d1 > d2) || AlmostEqual(d1, d2, tolerance));
		}

		/// <summary>
		/// Performs a floating point comparison for greater-or-equal
		/// </summary>
		/// <param name="f1">The first float value</param>
		/// <param name="f2">The second float value</param>
		/// <returns>true if f1 >= f2</returns>
		internal static bool GreaterOrEqual(float f1, float f2)
		{
			return ((f1 > f2) || AlmostEqual(f1,f2));
		}

		/// <summary>
		/// Performs a floating point comparison for greater-or-equal
		/// </summary>
		/// <param name="f1">The first float value</param>
		/// <param name="f2">The second float value</param>
		/// <param name="tolerance">The number of units in the last place to use for comparing the floating point 
		/// numbers</param>
		/// <returns>true if f1 >= f2</returns>
		internal static bool GreaterOrEqual(float f1, float f2, int tolerance)
		{
			return ((f1 > f2) || AlmostEqual(f1, f2, tolerance));
		}

		/// <summary>
		/// Performs a floating point comparison for greater-than
		/// </summary>
		/// <param name="d1">The first double value</param>
		/// <param name="d2">The second double value</param>
		/// <returns>true if d1 > d2</returns>
		internal static bool Greater(double d1, double d2)
		{
			// This excludes values within tolerance, so 1.0 and the next double up are not Greater
			// even though > holds.
			return ((d1 > d2) && (!AlmostEqual(d1,d2)));
		}

		/// <summary>
		/// Performs a floating point comparison for greater-than
		/// </summary>
		/// <param name="f1">The first float value</param>
		/// <param name="f2">The second float value</param>
		/// <returns>true if f1 > f2</returns>
		internal static bool Greater(float f1, float f2)
		{
			return ((f1 > f2) && (!AlmostEqual(f1,f2)));
		}

		/// <summary>
		/// Performs a floating point comparison for less-or-equal
		/// </summary>
		/// <param name="d1">The first double value</param>
		/// <param name="d2">The second double value</param>
		/// <returns>true if d1 &lt;= d2</returns>
		internal static bool LessOrEqual(double d1, double d2)
		{
			return ((d1 < d2) || AlmostEqual(d1,d2));
		}

		/// <summary>
		/// Performs a floating point comparison for less-or-equal
		/// </summary>
		/// <param name="d1">The first double value</param>
		/// <param name="d2">The second double value</param>
		/// <param name="tolerance">The number of units in the last place to use for comparing the floating point 
		/// numbers</param>
		/// <returns>true if d1 &lt;= d2</returns>
		internal static bool LessOrEqual(double d1, double d2, int tolerance)
		{
			return ((d1 < d2) || AlmostEqual(d1, d2, tolerance));
		}

		/// <summary>
		/// Performs a floating point comparison for less-or-equal
		/// </summary>
		/// <param name="f1">The first float value</param>
		/// <param name="f2">The second float value</param>
		/// <returns>true if f1 &lt;= f2</returns>
		internal static bool LessOrEqual(float f1, float f2)
		{
			return ((f1 < f2) || AlmostEqual(f1,f2));
		}

		/// <summary>
		/// Performs a floating point comparison for less-or-equal
		/// </summary>
		/// <param name="f1">The first float value</param>
		/// <param name="f2">The second float value</param>
		/// <param name="tolerance">The number of units in the last place to use for comparing the floating point 
		/// numbers</param>
		/// <returns>true if f1 &lt;= f2</returns>
		internal static bool LessOrEqual(float f1, float f2, int tolerance)
		{
			return ((f1 < f2) || AlmostEqual(f1, f2, tolerance));
		}

		/// <summary>
		/// Performs a floating point comparison for less-than
		/// </summary>
		/// <param name="d1">The first double value</param>
		/// <param name="d2">The second double value</param>
		/// <returns>true if d1 &lt; d2</returns>
		internal static bool Less(double d1, double d2)
		{
			return ((d1 < d2) && (!AlmostEqual(d1,d2)));
		}

		/// <summary>
		/// Performs a floating point comparison for less-than
		/// </summary>
		/// <param name="f1">The first float value</param>
		/// <param name="f2">The second float value</param>
		/// <returns>true if f1 &lt; f2</returns>
		internal static bool Less(float f1, float f2)
		{
			return ((f1 < f2) && (!AlmostEqual(f1,f2)));
		}

		/// <summary>
		/// Finds the closest value smaller or equal to a double value. Takes floating point errors into account.  
		/// Example of use: Len_ART. When cropping the end of a line at a certain position, floating point errors can 
		/// make the remaining part of the line very slightly longer than the rest of the line. Should instead not 
		/// include some part of the line.
		/// </summary>
		/// <param name="d">The double to find the closest machine representable value that is smaller or equal to</param>
		/// <returns>The closest value smaller or equal to the one specified.</returns>
		internal static double Floor(double d)
		{
			// Math.Ceiling is used first, and the result only drops by one when d is not within
			// tolerance of it. For example, 2.9999999999999996 floors to 3, while 2.5 gives 3 - 1
			// = 2.
			double result = Math.Ceiling(d);
			// Ceiling of a value in (-1, 0) yields -0.0, and this normalises it to +0.0.
			result = (result == 0.0) ? 0.0 : result;
			return AlmostEqual(d, result) ? result : result - 1;
		}

		/// <summary>
		/// Finds the closest value larger or equal to a double value. Takes floating point errors into account. 
		/// </summary>
		/// <param name="d">The double to find the closest machine representable value that is larger or equal to</param>
		/// <returns>The closest value larger or equal to the one specified.</returns>
		internal static double Ceiling(double d)
		{
			// This mirrors Floor: 3.0000000000000004 ceils to 3 instead of 4, and 2.5 gives 2 + 1
			// = 3.
			double result = Math.Floor(d);
			result = (result == 0.0) ? 0.0 : result;
			return AlmostEqual(d, result) ? result : result + 1;
		}

		/// <summary>
		/// Converts a decimal into a double.  Use this instead of a cast everywhere for better maintainability. 
		/// </summary>
		/// <param name="d">The decimal to convert into double</param>
		/// <returns>The converted decimal.</returns>
		public static double DecimalToDouble(decimal d)
		{
			// A zero decimal always returns +0.0, whatever sign or scale it carries.
			return d != 0 ? (double) d : 0;
		}

		/// <summary>
		/// Converts a decimal into a float.  Use this instead of a cast everywhere for better maintainability. 
		/// </summary>
		/// <param name="d">The decimal to convert into a float</param>
		/// <returns>The converted decimal</returns>
		public static float DecimalToFloat(decimal d)
		{
			return d != 0 ? (float) d : 0;
		}
	}
}
