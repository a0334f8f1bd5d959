/*
 * Converts values of the other data types to decimal, turning cast or overflow failures into null
 * instead of exceptions. Numeric inputs go through System.Convert, DateTime and TimeSpan
 * contribute their tick counts, booleans map to one and zero, and binary input always yields null.
 */
using System;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data
{
	[DoNotUseOutsideAssembly]
	internal sealed class DecimalConverter : ConverterBase
	{
		protected override object Convert(int value, IDataFormatter fromFormatter,
										  IDataFormatter toFormatter, DataType fromType,
										  DataType toType)
		{
			try
			{
				return System.Convert.ToDecimal(value);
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

		protected override object Convert(double value, IDataFormatter fromFormatter,
										  IDataFormatter toFormatter, DataType fromType,
										  DataType toType)
		{
			try
			{
				// Doubles outside decimal's range of about ±7.9e28, such as 1e30, and NaN or
				// infinities throw OverflowException and come back as null.
				return System.Convert.ToDecimal(value);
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

		protected override object Convert(bool value, IDataFormatter fromFormatter,
										  IDataFormatter toFormatter, DataType fromType,
										  DataType toType)
		{
			// The literals carry one decimal place, so the result keeps that scale and prints as
			// 1.0 or 0.0 rather than 1 or 0.
			return value ? 1.0M : 0.0M;
		}

		protected override object Convert(decimal value, IDataFormatter fromFormatter,
										  IDataFormatter toFormatter, DataType fromType,
										  DataType toType)
		{
			return value;
		}

		protected override object Convert(DateTime value, IDataFormatter fromFormatter,
										  IDataFormatter toFormatter, DataType fromType,
										  DataType toType)
		{
			try
			{
				// A DateTime becomes its count of 100-nanosecond ticks since DateTime.MinValue,
				// which always fits in a decimal.
				return System.Convert.ToDecimal(value.Ticks);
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
			try
			{
				return System.Convert.ToDecimal(value);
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

		protected override object Convert(TimeSpan value, IDataFormatter fromFormatter, IDataFormatter toFormatter,
										  DataType fromType, DataType toType)
		{
			try
			{
				// A TimeSpan becomes its signed tick count, so one second gives 10000000.
				return System.Convert.ToDecimal(value.Ticks);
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
			try
			{
				// Floats reach about 3.4e38, past decimal's limit, so large values and NaN or
				// infinities end as null through the OverflowException handler.
				return System.Convert.ToDecimal(value);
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
	}
}
