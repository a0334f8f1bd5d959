/*
 * Read-only view of a rectangular cell range given by first and last row and column indices. It
 * either builds a new CellRange from four indices or wraps an existing one. CellRange hands back
 * the underlying object for code that needs the concrete type.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	[DoNotUseOutsideAssembly]
	internal class EltenoCellRangeWrapper : IEltenoCellRange
	{
		private readonly CellRange cellRange;

		/// <summary>
		/// Arguments are passed straight to CellRange in this order: first row, first column, last
		/// row, last column.
		/// </summary>
		public EltenoCellRangeWrapper(int firstRowIndex, int firstColumnIndex, int lastRowIndex, int lastColumnIndex)
		{
			cellRange = new CellRange(firstRowIndex, firstColumnIndex, lastRowIndex, lastColumnIndex);
		}

		public EltenoCellRangeWrapper(CellRange cellRange)
		{
			this.cellRange = cellRange;
		}

		public bool IsEmpty
		{
			get { return cellRange.IsEmpty; }
		}

		public int FirstColumnIndex
		{
			get { return cellRange.FirstColumnIndex; }
		}

		public int LastColumnIndex
		{
			get { return cellRange.LastColumnIndex; }
		}

		public int FirstRowIndex
		{
			get { return cellRange.FirstRowIndex; }
		}

		public int LastRowIndex
		{
			get { return cellRange.LastRowIndex; }
		}

		/// <summary>
		/// Exposed as object so callers can pass the range back into APIs that expect the concrete
		/// CellRange.
		/// </summary>
		public object CellRange
		{
			get { return cellRange; }
		}
	}
}
