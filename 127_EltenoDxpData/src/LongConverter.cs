/*
 * Converts values of the other data types to long, with null where the input does not fit.
 * Fractions are range-checked and cast, truncating toward zero. DateTime and TimeSpan become their
 * tick counts, which always fit, booleans give one or zero, and binary input gives null.
 */
using System;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data
{
	[DoNotUseOutsideAssembly]
	internal sealed class LongConverter : ConverterBase
	{
		protected override object Convert(int value, IDataFormatter fromFormatter,
										  IDataFormatter toFormatter, DataType fromType,
										  DataType toType)
		{
			return (long) value;
		}

		protected override object Convert(double value, IDataFormatter fromFormatter,
										  IDataFormatter toFormatter, DataType fromType,
										  DataType toType)
		{
			// long.MaxValue rounds up to 2^63 as a double, so exactly 2^63 passes the check; NaN
			// gives null.
			if (double.IsNaN(value) || value > long.MaxValue || value < long.MinValue)
			{
				return null;
			}
			return (long) value;
		}

		protected override object Convert(bool value, IDataFormatter fromFormatter,
										  IDataFormatter toFormatter, DataType fromType,
										  DataType toType)
		{
			return value ? 1L : 0L;
		}

		protected override object Convert(decimal value, IDataFormatter fromFormatter,
										  IDataFormatter toFormatter, DataType fromType,
										  DataType toType)
		{
			if (value > long.MaxValue || value < long.MinValue)
			{
				return null;
			}
			// The cast truncates, so -3.9m gives -3; the check above keeps it from throwing
			// OverflowException for out-of-range decimals.
			return (long) value;
		}

		protected override object Convert(DateTime value, IDataFormatter fromFormatter,
										  IDataFormatter toFormatter, DataType fromType,
										  DataType toType)
		{
			// Ticks count 100-nanosecond intervals since DateTime.MinValue, so DateTime.MinValue
			// gives 0.
			return value.Ticks;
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
			return value;
		}

		protected override object Convert(TimeSpan value, IDataFormatter fromFormatter, IDataFormatter toFormatter,
										  DataType fromType, DataType toType)
		{
			// Negative spans keep their sign, so one second backwards gives -10000000.
			return value.Ticks;
		}

		protected override object Convert(float value, IDataFormatter fromFormatter,
										  IDataFormatter toFormatter, DataType fromType,
										  DataType toType)
		{
			if (float.IsNaN(value) || value > long.MaxValue || value < long.MinValue)
			{
				return null;
			}
			// Truncates toward zero like the double overload, so 2.9f gives 2.
			return (long) value;
		}
	}
}
