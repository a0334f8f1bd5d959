namespace Elteno.Dxp.Application.Export
{
	/// <summary>
	/// The order in which an unfolded table is cut into pages: all rows of the first columns
	/// before the next columns, or all columns of the first rows before the next rows.
	/// </summary>
	internal enum OrderOfRowsAndColumns
	{
		RowsFirstThenColumns,
		ColumnsFirstThenRows
	}
}
