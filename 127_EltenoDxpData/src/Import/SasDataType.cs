using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Import {
	/// <summary>
	/// The data type of a column in a .sas7bdat file.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal enum SasDataType
	{
		/// <summary>
		/// There is no data type.
		/// </summary>
		None,
		/// <summary>
		/// A Date column, i.e. DatePart.YEAR, DatePart.QUARTER, DatePart.MONTH, and DatePart.DAY (if day is used).
		/// </summary>
		Date,
		/// <summary>
		/// A DateTime column, i.e. above mentioned DateParts and DatePart.HOUR, DatePart.MINUTE, and DatePart.SECOND (if needed).
		/// </summary>
		DateTime,
		/// <summary>
		/// A Time column, i.e. DatePart.HOUR, DatePart.MINUTE, and DatePart.SECOND (if minimum one of these parts is used).
		/// </summary>
		Time,
		/// <summary>
		/// An Integer column.
		/// </summary>
		SasFormatInteger,
		/// <summary>
		/// A String column.
		/// </summary>
		SasFormatString,
	}
}
