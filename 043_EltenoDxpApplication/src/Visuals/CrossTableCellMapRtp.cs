using System;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// The runtime property value of a cross table's cell structure: the cell matrix and the
	/// layout values that <see cref="CrossTableCellMap.CrossTableCellMapBuilder"/> computed. It owns
	/// the cell matrix and releases it when disposed.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class CrossTableCellMapRtp : IDisposable
	{
		private CrossTableCellMap.CrossTableCellMatrix cellMatrix;

		/// <summary>
		/// Takes over the results of a finished builder, including its cell matrix.
		/// </summary>
		internal CrossTableCellMapRtp(CrossTableCellMap.CrossTableCellMapBuilder builder)
		{
			this.ColCategoryMap = builder.ColCategoryMap;
			this.ColCount = builder.ColCount;
			this.GrandTotalColumnCount = builder.GrandTotalColumnCount;
			this.HeaderColumnCount = builder.HeaderColumnCount;
			this.OddCategory = builder.OddCategories;
			this.DataRowCount = builder.DataRowCount;
			this.RowCategoryMap = builder.RowCategoryMap;
			this.RowCount = builder.RowCount;
			this.GrandTotalRowCount = builder.GrandTotalRowCount;
			this.HeaderRowCount = builder.HeaderRowCount;
			this.TopNColumnsMap = builder.TopNColumnsMap;
			this.TopNRowsMap = builder.TopNRowsMap;
			this.ValueCellRange = builder.ValueCellRange;
			this.ColumnHeaderRange = builder.ColumnHeaderRange;
			this.RowHeaderRange = builder.RowHeaderRange;
			this.TopLeftCornerRange = builder.TopLeftCornerRange;
			this.cellMatrix = builder.ExtractCellMatrix();
		}

		/// <summary>Gets the cell matrix, null when the map was not built.</summary>
		internal CrossTableCellMap.CrossTableCellMatrix CellMatrix
		{
			get { return cellMatrix; }
		}

		/// <summary>Gets the mapping of the column categories.</summary>
		internal CrossTableRowMapper ColCategoryMap { get; private set; }

		/// <summary>Gets the number of columns.</summary>
		internal int ColCount { get; private set; }

		/// <summary>Gets the number of grand total columns.</summary>
		internal int GrandTotalColumnCount { get; private set; }

		/// <summary>Gets the number of header columns.</summary>
		internal int HeaderColumnCount { get; private set; }

		/// <summary>Gets the categories that are odd (for banded rows), or null.</summary>
		internal IndexSet OddCategory { get; private set; }

		/// <summary>Gets the number of data rows.</summary>
		internal int DataRowCount { get; private set; }

		/// <summary>Gets the mapping of the row categories.</summary>
		internal CrossTableRowMapper RowCategoryMap { get; private set; }

		/// <summary>Gets the number of rows.</summary>
		internal int RowCount { get; private set; }

		/// <summary>Gets the number of grand total rows.</summary>
		internal int GrandTotalRowCount { get; private set; }

		/// <summary>Gets the number of header rows.</summary>
		internal int HeaderRowCount { get; private set; }

		/// <summary>Gets the top/bottom map of the columns, or null.</summary>
		internal CrossTableTopBottomMap TopNColumnsMap { get; private set; }

		/// <summary>Gets the top/bottom map of the rows, or null.</summary>
		internal CrossTableTopBottomMap TopNRowsMap { get; private set; }

		/// <summary>Gets the range of the value cells.</summary>
		internal CellRange ValueCellRange { get; private set; }

		/// <summary>Gets the range of the column header cells.</summary>
		internal CellRange ColumnHeaderRange { get; private set; }

		/// <summary>Gets the range of the row header cells.</summary>
		internal CellRange RowHeaderRange { get; private set; }

		/// <summary>Gets the range of the top left corner cells.</summary>
		internal CellRange TopLeftCornerRange { get; private set; }

		/// <summary>
		/// Releases the cell matrix.
		/// </summary>
		public void Dispose()
		{
			if (cellMatrix != null)
			{
				cellMatrix.Dispose();
				cellMatrix = null;
			}
		}
	}
}
