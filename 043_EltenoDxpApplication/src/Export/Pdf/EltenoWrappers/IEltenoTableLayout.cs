using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Internal;

using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	/// <summary>
	/// Table layout used for export; dispose it after use.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IEltenoTableLayout : IDisposable
	{
		int FrozenRowCount { get; }
		int FrozenColumnCount { get; }
		int FrozenRowsHeight { get; }
		int FrozenColumnsWidth { get; }
		int RowCount { get; }
		int ColumnCount { get; }
		int Width { get; }
		/// <summary>
		/// Height is a long because a table with many rows can exceed the int range.
		/// </summary>
		long Height { get; }

		/// <summary>
		/// Returns the cells' bounds spanning the <paramref name="cellRange"/>, relative to the table layout i.e.
		/// the parent of this object.
		/// </summary>
		/// <param name="cellRange"></param>
		/// <returns></returns>
		PixelRectangle GetCellsBounds(IEltenoCellRange cellRange);
		int GetColumnWidth(int columnIndex);
		int GetRowHeight(int rowIndex);

		/// <summary>
		/// Returns cells, relative to the table layout i.e. the parent of this object, with no span. The cells spanning several
		/// columns or rows, are returned as if they had been cleared.
		/// </summary>
		/// <param name="cellRange"></param>
		/// <returns></returns>
		IEnumerable<IEltenoTableCell> GetCells(IEltenoCellRange cellRange);
		/// <summary>
		/// Indices are zero based and inclusive, for example 0, 0, 1, 2 spans two rows and three
		/// columns.
		/// </summary>
		IEltenoCellRange CreateCellRange(int firstRowIndex, int firstColumnIndex, int lastRowIndex, int lastColumnIndex);
	}
}
