using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access
{
	/// <summary>
	/// Represents the result of a data reader execution
	/// </summary>
	[DataAccessApi]
	public sealed class DataReaderResult
	{
		/// <summary>
		/// The count is set once here and has no public setter, so callers can only read it.
		/// </summary>
		internal DataReaderResult(Int64 rowCount)
		{
			RowCount = rowCount;
		}

		/// <summary>
		/// Gets the number of rows in the read data.
		/// </summary>
		public long RowCount { get; }
	}
}
