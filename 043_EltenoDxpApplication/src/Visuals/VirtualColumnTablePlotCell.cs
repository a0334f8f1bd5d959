using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// A value cell of a virtual column of a table plot. Its value is computed by the column's
	/// producer when the cell is shown, so the cell itself holds no value.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class VirtualColumnTablePlotCell : TablePlotCell
	{
		internal VirtualColumnTablePlotCell(int rowIndex, int colIndex, TableColumn column, int baseDataRowIndex, bool marked)
			: base(rowIndex, colIndex, column, baseDataRowIndex, marked, null)
		{
		}
	}
}
