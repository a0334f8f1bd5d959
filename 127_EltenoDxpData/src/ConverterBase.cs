/*
 * Sends a boxed value to a conversion written for its exact runtime type. Both ConvertValue entry
 * points test the value against a fixed list of numeric, boolean, date, time, text and blob types
 * and call the matching protected Convert overload, which subclasses supply. The shorter entry
 * point passes no source or target data type, so every overload must accept null DataType
 * arguments. Text is the only case with a default body, and that body relies on the target
 * formatter alone.
 */
using System;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// Base of the converters of the data types: picks the <c>Convert</c> overload for the runtime
	/// type of the value. A null value, or a value of a type that has no overload, converts to null.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal abstract class ConverterBase : IConverter
	{
		/// <inheritdoc />
		public object ConvertValue(object value, IDataFormatter fromFormatter, IDataFormatter toFormatter)
		{
			// Both data types are passed as null here, so any Convert overload reached through
			// this entry point sees null fromType and toType.
			return this.ConvertValue(value, fromFormatter, toFormatter, null, null);
		}

		/// <inheritdoc />
		public object ConvertValue(object value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType)
		{
			// The listed types are distinct and unrelated, so the order of the cases changes no
			// result. A boxed long 5 matches only the long case and never the int case, because
			// type patterns apply no numeric widening.
			switch (value)
			{
				case null:
					return null;
				case int i:
					return this.Convert(i, fromFormatter, toFormatter, fromType, toType);
				case double d:
					return this.Convert(d, fromFormatter, toFormatter, fromType, toType);
				case bool b:
					return this.Convert(b, fromFormatter, toFormatter, fromType, toType);
				case decimal m:
					return this.Convert(m, fromFormatter, toFormatter, fromType, toType);
				case DateTime dt:
					return this.Convert(dt, fromFormatter, toFormatter, fromType, toType);
				case string s:
					return this.Convert(s, fromFormatter, toFormatter, fromType, toType);
				case BinaryLargeObject blob:
					return this.Convert(blob, fromFormatter, toFormatter, fromType, toType);
				case long l:
					return this.Convert(l, fromFormatter, toFormatter, fromType, toType);
				case TimeSpan ts:
					return this.Convert(ts, fromFormatter, toFormatter, fromType, toType);
				case float f:
					return this.Convert(f, fromFormatter, toFormatter, fromType, toType);
				// Unlisted types such as short, byte or char land here. A boxed short 3 therefore
				// gives null and never reaches the int overload.
				default:
					return null;
			}
		}

		/// <summary>
		/// Each overload gets the value already unboxed, and ConvertValue hands its return back
		/// unchanged. A null return reaches the caller just like an unhandled type.
		/// </summary>
		protected abstract object Convert(int value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType);

		protected abstract object Convert(double value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType);

		protected abstract object Convert(bool value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType);

		protected abstract object Convert(decimal value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType);

		protected abstract object Convert(DateTime value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType);

		protected abstract object Convert(BinaryLargeObject value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType);

		protected abstract object Convert(long value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType);

		protected abstract object Convert(TimeSpan value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType);

		protected abstract object Convert(float value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType);

		/// <summary>
		/// Text is parsed with the target formatter; text that does not parse, or no target
		/// formatter, gives null.
		/// </summary>
		protected virtual object Convert(string value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType)
		{
			object result;
			// The default ignores fromFormatter and both data types: only the target formatter
			// reads the text. When TryParse returns false, its out value is discarded.
			if (toFormatter != null && toFormatter.TryParse(value, out result))
			{
				return result;
			}

			return null;
		}
	}
}
