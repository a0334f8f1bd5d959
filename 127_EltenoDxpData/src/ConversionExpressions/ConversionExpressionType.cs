using System;

namespace Elteno.Dxp.Data.ConversionExpressions
{
	/// <summary>
	/// Kinds of column conversion expressions.
	/// </summary>
	[Serializable]
	internal enum ConversionExpressionType
	{
		/// <summary>
		/// This type is used for column conversion between 2 compatible column types 
		/// which doesn't require any rounding. 
		/// The Columns <see cref="NumericToTimeConversionType"/> only considers Ticks for this conversion.
		/// The Columns <see cref="TimeSpanConversionLevel"/> only considers Ticks for this conversion.
		/// </summary>
		ChangeDataType,

		/// <summary>
		/// This type is used to handles replacing (for each value type) <see cref="System.DBNull"/>, <see cref="MissingValue"/>,
		/// <see cref="ZeroValue"/>, <see cref="NullNumericValue"/>, <see cref="NullDecimalValue"/>, <see cref="NullIntegerValue"/>,
		/// <see cref="NullBooleanValue"/>, <see cref="NullInDatabaseValue"/> as the first <see cref="NullSource"/> with a <see cref="DataValue"/>
		/// provided by the user.
		/// </summary>
		ReplaceNullValues
	}
}
