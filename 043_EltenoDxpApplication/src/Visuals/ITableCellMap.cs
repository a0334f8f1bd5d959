using Elteno.Dxp.Internal;
using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Source of cells for a table view. GetCells yields each cell in the requested CellRange with
	/// two integer coordinates.
	/// </summary>
	[DoNotUseOutsideAssembly]
	interface ITableCellMap
	{
		///<summary>
		/// Should be the same for the entire CellRange
		/// </summary>
		//this being an int could make this fail for very very wide columns
		int ColumnCount { get; }
		int RowHeaderCount { get; }
		/// <summary>
		/// May vary for different part of the CellRange
		/// </summary>
		int RowCount { get; }
		int FrozenColumnCount { get; }
		TableCellMapStyling Styling { get; }
		IEnumerable<Tuple<int,int,ReaderPreviewTableCell>> GetCells(CellRange cellRange);
	}
}
