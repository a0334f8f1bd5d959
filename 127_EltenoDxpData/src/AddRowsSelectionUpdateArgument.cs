using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// Represents a row selection update that has been triggered by adding
	/// a set of new rows to the data table.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class AddRowsSelectionUpdateArgument : SelectionUpdateArgument
	{
		private readonly int rowCount;

		public AddRowsSelectionUpdateArgument(int rowCount) : base(RowSelectionUpdateReason.RowsAdded)
		{
			// Zero is accepted, so an update may report that no rows were added; only negative
			// counts throw.
			Robustness.ValidateArgumentNotNegative("rowCount", rowCount);

			this.rowCount = rowCount;
		}

		public int RowCount
		{
			get { return this.rowCount; }
		}
	}
}
