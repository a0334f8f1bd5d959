/*
 * Converts values of the other data types to float, giving null where a conversion fails or
 * exceeds the accepted range. Integral, double and boolean inputs are cast or converted, DateTime
 * and TimeSpan become their tick counts, and binary input always yields null.
 */
using System;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data
{
	[DoNotUseOutsideAssembly]
	internal class FloatConverter : ConverterBase
	{
		protected override object Convert(int value, IDataFormatter fromFormatter,
										  IDataFormatter toFormatter, DataType fromType,
										  DataType toType)
		{
			// Ints past 2^24 in magnitude round to the nearest float, so 16777217 becomes
			// 16777216.
			return (float) value;
		}

		protected override object Convert(double value, IDataFormatter fromFormatter,
										  IDataFormatter toFormatter, DataType fromType,
										  DataType toType)
		{
			// Convert.ToSingle on a double does not throw: values beyond float's range become
			// infinity and NaN stays NaN, so this overload never returns null.
			return System.Convert.ToSingle(value);
		}

		protected override object Convert(bool value, IDataFormatter fromFormatter,
										  IDataFormatter toFormatter, DataType fromType,
										  DataType toType)
		{
			return value ? (float) 1.0 : (float) 0.0;
		}

		protected override object Convert(decimal value, IDataFormatter fromFormatter,
										  IDataFormatter toFormatter, DataType fromType,
										  DataType toType)
		{
			try
			{
				var toValue = System.Convert.ToSingle(value);
				// Results beyond half of float.MaxValue in either direction give null.
				if (toValue > float.MaxValue / 2 || toValue < -float.MaxValue / 2)
				{
					return null;
				}
				return toValue;
			}
			catch (InvalidCastException)
			{
				return null;
			}
			catch (OverflowException)
			{
				return null;
			}
		}

		protected override object Convert(DateTime value, IDataFormatter fromFormatter,
										  IDataFormatter toFormatter, DataType fromType,
										  DataType toType)
		{
			try
			{
				// A float's 24-bit significand cannot hold most tick counts exactly, so the result
				// only approximates the moment.
				return System.Convert.ToSingle(value.Ticks);
			}
			catch (InvalidCastException)
			{
				return null;
			}
			catch (OverflowException)
			{
				return null;
			}
		}

		protected override object Convert(BinaryLargeObject value, IDataFormatter fromFormatter,
										  IDataFormatter toFormatter, DataType fromType,
										  DataType toType)
		{
			return null;
		}

		protected override object Convert(long value, IDataFormatter fromFormatter,
										  IDataFormatter toFormatter, DataType fromType,
										  DataType toType)
		{
			// Longs past 2^24 in magnitude round the same way as ints, losing low digits.
			return (float) value;
		}

		protected override object Convert(TimeSpan value, IDataFormatter fromFormatter, IDataFormatter toFormatter,
										  DataType fromType, DataType toType)
		{
			try
			{
				return System.Convert.ToSingle(value.Ticks);
			}
			catch (InvalidCastException)
			{
				return null;
			}
			catch (OverflowException)
			{
				return null;
			}
		}

		protected override object Convert(float value, IDataFormatter fromFormatter,
										  IDataFormatter toFormatter, DataType fromType,
										  DataType toType)
		{
			return value;
		}
	}
}
