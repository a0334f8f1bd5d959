using System;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// Converts a value to a <see cref="bool"/>: a number is true when it is not zero (NaN gives
	/// null), text is parsed with the target formatter, and dates, times, time spans and binary
	/// values give null.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class BoolConverter : ConverterBase
	{
		protected override object Convert(int value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType)
		{
			return value != 0;
		}

		protected override object Convert(double value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType)
		{
			if (double.IsNaN(value))
			{
				return null;
			}

			return value != 0.0;
		}

		protected override object Convert(bool value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType)
		{
			return value;
		}

		protected override object Convert(decimal value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType)
		{
			return value != 0m;
		}

		protected override object Convert(DateTime value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType)
		{
			return null;
		}

		protected override object Convert(BinaryLargeObject value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType)
		{
			return null;
		}

		protected override object Convert(long value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType)
		{
			return value != 0L;
		}

		protected override object Convert(TimeSpan value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType)
		{
			return null;
		}

		protected override object Convert(float value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType)
		{
			if (float.IsNaN(value))
			{
				return null;
			}

			return value != 0f;
		}
	}
}
