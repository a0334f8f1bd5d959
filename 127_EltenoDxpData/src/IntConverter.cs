/*
 * Converts values of the other data types to int, returning null where the value does not fit
 * instead of overflowing. Fractional inputs are range-checked and then cast, truncating toward
 * zero. DateTime and TimeSpan contribute their tick counts through checked conversion, booleans
 * give one or zero, and binary input gives null.
 */
using System;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data
{
	[DoNotUseOutsideAssembly]
	internal sealed class IntConverter : ConverterBase
	{

		protected override object Convert(int value, IDataFormatter fromFormatter,
										  IDataFormatter toFormatter, DataType fromType,
										  DataType toType)
		{
			return value;
		}

		protected override object Convert(double value, IDataFormatter fromFormatter,
										  IDataFormatter toFormatter, DataType fromType,
										  DataType toType)
		{
			// NaN gives null; fractions are truncated toward zero.
			if (double.IsNaN(value) || value > int.MaxValue || value < int.MinValue)
			{
				return null;
			}
			return (int) value;
		}

		protected override object Convert(bool value, IDataFormatter fromFormatter,
										  IDataFormatter toFormatter, DataType fromType,
										  DataType toType)
		{
			return value ? 1 : 0;
		}

		protected override object Convert(decimal value, IDataFormatter fromFormatter,
										  IDataFormatter toFormatter, DataType fromType,
										  DataType toType)
		{
			if (value > int.MaxValue || value < int.MinValue)
			{
				return null;
			}
			// The explicit decimal cast drops the fraction toward zero, so 2.7m gives 2 and -2.7m
			// gives -2.
			return (int) value;
		}

		protected override object Convert(DateTime value, IDataFormatter fromFormatter,
										  IDataFormatter toFormatter, DataType fromType,
										  DataType toType)
		{
			try
			{
				// Only moments within int.MaxValue ticks, about 214.7 seconds after
				// DateTime.MinValue, fit; anything later overflows and yields null.
				return System.Convert.ToInt32(value.Ticks);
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
			// The range check stops the narrowing cast from wrapping; 2147483648 would otherwise
			// become int.MinValue.
			if (value > int.MaxValue || value < int.MinValue)
			{
				return null;
			}
			return (int) value;
		}

		protected override object Convert(TimeSpan value, IDataFormatter fromFormatter, IDataFormatter toFormatter,
										  DataType fromType, DataType toType)
		{
			try
			{
				// Spans beyond about ±214.7 seconds, which is int.MaxValue ticks, overflow and
				// yield null.
				return System.Convert.ToInt32(value.Ticks);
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
			if (float.IsNaN(value) || value > int.MaxValue || value < int.MinValue)
			{
				return null;
			}
			return (int) value;
		}
	}
}
