/*
 * Converts values of the other data types to double, giving null where a conversion fails or lands
 * outside the accepted range. Integral, boolean and float inputs widen by casts, DateTime and
 * TimeSpan become their tick counts, and binary input always yields null.
 */
using System;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data
{
	[DoNotUseOutsideAssembly]
	internal sealed class DoubleConverter : ConverterBase
	{
		protected override object Convert(int value, IDataFormatter fromFormatter,
										  IDataFormatter toFormatter, DataType fromType,
										  DataType toType)
		{
			return (double) value;
		}

		protected override object Convert(double value, IDataFormatter fromFormatter,
										  IDataFormatter toFormatter, DataType fromType,
										  DataType toType)
		{
			return value;
		}

		protected override object Convert(bool value, IDataFormatter fromFormatter,
										  IDataFormatter toFormatter, DataType fromType,
										  DataType toType)
		{
			return value ? (double) 1.0 : (double) 0.0;
		}

		protected override object Convert(decimal value, IDataFormatter fromFormatter,
										  IDataFormatter toFormatter, DataType fromType,
										  DataType toType)
		{
			try
			{
				var toValue = System.Convert.ToDouble(value);
				// Results beyond half of double.MaxValue in either direction are rejected with
				// null rather than returned.
				if (toValue > double.MaxValue / 2 || toValue < -double.MaxValue / 2)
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
				// Tick counts above 2^53 cannot all be held exactly in a double, so such moments
				// round to the nearest representable value.
				return System.Convert.ToDouble(value.Ticks);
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
			// Longs beyond 2^53 in magnitude round, so 9007199254740993 becomes 9007199254740992.
			return (double) value;
		}

		protected override object Convert(TimeSpan value, IDataFormatter fromFormatter, IDataFormatter toFormatter,
										  DataType fromType, DataType toType)
		{
			try
			{
				return System.Convert.ToDouble(value.Ticks);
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

		protected override object Convert(float value, IDataFormatter fromFormatter, IDataFormatter toFormatter,
										  DataType fromType, DataType toType)
		{
			// Widening from float is exact; NaN and infinities pass through unchanged, and
			// DoubleValidator reports them as NA.
			return (double) value;
		}
	}
}
