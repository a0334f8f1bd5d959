/*
 * Converts values of the other data types to DateTime, returning null rather than throwing when no
 * valid DateTime results. Numeric, boolean and TimeSpan inputs are read as tick counts and passed
 * to ValidateDateTime, which builds the DateTime and hands it to ConvertToDateOrTime to trim it to
 * the target kind. DateTime and string inputs reach that trimming step directly, and binary input
 * gives null.
 */
using System;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data
{
	[DoNotUseOutsideAssembly]
	internal sealed class DateTimeConverter : ConverterBase
	{
		protected override object Convert(int value, IDataFormatter fromFormatter,
										  IDataFormatter toFormatter, DataType fromType,
										  DataType toType)
		{
			try
			{
				return ValidateDateTime(System.Convert.ToInt64(value), toType);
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
				// The double is rounded to the nearest long, not truncated; NaN, infinity or
				// values past the long range throw OverflowException and give null.
				return ValidateDateTime(System.Convert.ToInt64(value), toType);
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
			// true is one tick after DateTime.MinValue and false is MinValue itself; for a Time
			// target both become MinValue, since sub-millisecond ticks are dropped.
			return value ? ValidateDateTime(1, toType) : ValidateDateTime(0, toType);
		}

		protected override object Convert(decimal value, IDataFormatter fromFormatter,
										  IDataFormatter toFormatter, DataType fromType,
										  DataType toType)
		{
			try
			{
				return ValidateDateTime(System.Convert.ToInt64(value), toType);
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
			// Only a change of kind trims the value; a same-kind value keeps its full tick
			// precision.
			if (fromType == toType)
			{
				return value;
			}

			return ConvertToDateOrTime(value, toType);
		}

		protected override object Convert(string value, IDataFormatter fromFormatter,
										  IDataFormatter toFormatter, DataType fromType,
										  DataType toType)
		{
			var convertedValue = base.Convert(value, fromFormatter, toFormatter, fromType,
											  toType);

			if (convertedValue == null)
			{
				return null;
			}

			// A non-null base result is cast straight to DateTime, so the base string path has to
			// yield a DateTime here.
			return ConvertToDateOrTime((DateTime) convertedValue, toType);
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
				return ValidateDateTime(value, toType);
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
				// A negative span gives negative ticks, which the DateTime constructor rejects, so
				// it yields null.
				return ValidateDateTime(value.Ticks, toType);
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
				return ValidateDateTime(System.Convert.ToInt64(value), toType);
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

		private static DateTime ConvertToDateOrTime(DateTime result, DataType dataType)
		{
			// Kinds are matched by reference to the DataType instances; null or any other type
			// leaves the value unchanged.
			if ((dataType == null) || ReferenceEquals(dataType, DataType.DateTime))
			{
				return result;
			}

			if (ReferenceEquals(dataType, DataType.Date))
			{
				return result.Date;
			}

			if (ReferenceEquals(dataType, DataType.Time))
			{
				// For example, 13:45:30.1234567 on any day becomes 13:45:30.123 on the first day
				// of DateTime.MinValue.
				DateTime min = DateTime.MinValue;
				return new DateTime(min.Year, min.Month, min.Day, result.Hour, result.Minute,
									result.Second,
									result.Millisecond);
			}

			return result;
		}

		private static object ValidateDateTime(long ticks, DataType toType)
		{
			try
			{
				// Ticks below zero or above DateTime.MaxValue.Ticks throw
				// ArgumentOutOfRangeException, which is reported as null.
				return ConvertToDateOrTime(new DateTime(ticks), toType);
			}
			catch (ArgumentOutOfRangeException)
			{
				return null;
			}
		}
	}
}
