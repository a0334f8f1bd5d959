/*
 * Stores a column name and a bin count, set once and read through properties; the constructor
 * rejects a null or empty column name, while the bin count is stored without any range check.
 */
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Expressions
{
	/// <summary>
	/// Binning parameters
	/// </summary>
	internal class BinningParameters
	{
		private readonly string columnName;
		private readonly int numberOfBins;

		[DoNotUseOutsideAssembly]
		internal BinningParameters(string columnName, int numberOfBins)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("columnName", columnName);

			this.columnName = columnName;
			this.numberOfBins = numberOfBins;
		}

		public string ColumnName
		{
			get
			{
				return columnName;
			}
		}

		public int NumberOfBins
		{
			get
			{
				return numberOfBins;
			}
		}
	}
}
