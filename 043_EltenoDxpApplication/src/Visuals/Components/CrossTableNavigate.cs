using System;

using Properties = Elteno.Dxp.Application.Properties;
using Resources = Elteno.Dxp.Application.Properties.Resources;

using Elteno.Dxp;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.Components
{
	/// <summary>
	/// Class to be used when navigating among the cells in a <see cref="CrossTablePlot"/>.
	/// </summary>
	internal sealed class CrossTableNavigate
	{
		#region Constructors

		public CrossTableNavigate(CrossTablePlot plot)
		{
			this.plot = plot;
		}

		#endregion

		#region Public properties

		/// <summary>
		/// Gets or sets the column index.
		/// </summary>
		/// <value>The column index.</value>
		public int ColIndex
		{
			// Clamping on every read keeps the index inside the current value area even if the
			// cell map changed since the value was stored, and writes the clamped value back.
			get
			{
				colIndex = EnforceColBoundaries(colIndex);
				return colIndex;
			}
			set { this.colIndex = EnforceColBoundaries(value); }
		}

		public CrossTableCellMap Map
		{
			get { return plot.CellMap; }
		}

		public CellPosition Position
		{
			get { return new CellPosition(RowIndex, ColIndex); }
		}

		/// <summary>
		/// Gets or sets the row index.
		/// </summary>
		/// <value>The row index.</value>
		public int RowIndex
		{
			// Clamped on every read, like ColIndex, so a shrunken value area never leaves a stale
			// row index behind.
			get
			{
				rowIndex = EnforceRowBoundaries(rowIndex);
				return rowIndex;
			}
			set { this.rowIndex = EnforceRowBoundaries(value); }
		}

		/// <summary>
		/// Gets the target cell.
		/// </summary>
		/// <value>The target cell.</value>
		public CrossTableCell TargetCell
		{
			get { return targetCell; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether this navigation is valid.
		/// </summary>
		/// <value><c>true</c> if valid; otherwise, <c>false</c>.</value>
		public bool Valid
		{
			get { return valid; }
			set { this.valid = value; }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Copies the specified navigation instance.
		/// </summary>
		/// <param name="cell">The navigation instance.</param>
		public void Copy(CrossTableNavigate cell)
		{
			// Assigning through the properties re-clamps the copied indices against this
			// instance's own cell map.
			Robustness.ValidateArgumentNotNull("cell", cell);
			RowIndex = cell.RowIndex;
			ColIndex = cell.ColIndex;
			Valid = cell.Valid;
		}

		/// <summary>
		/// Moves in the given direction.
		/// </summary>
		/// <param name="direction"></param>
		public void Move(NavigateDirection direction)
		{
			// Directions other than the four handled ones do nothing and leave targetCell
			// untouched.
			switch (direction)
			{
				case NavigateDirection.Up : 
					MoveUp();
					break;
				case NavigateDirection.Down:
					MoveDown();
					break;
				case NavigateDirection.Left:
					MoveLeft();
					break;
				case NavigateDirection.Right:
					MoveRight();
					break;
			}
		}

		/// <summary>
		/// Move down to the next available cell.
		/// </summary>
		private void MoveDown()
		{
			// targetCell is always overwritten, and becomes null when no cell qualifies; the row
			// index then stays unchanged.
			int nextIndex = GetNextIndexDown(RowIndex, out targetCell);
			if (nextIndex != -1)
				RowIndex = nextIndex;
		}

		/// <summary>
		/// Move left to the next available cell.
		/// </summary>
		private void MoveLeft()
		{
			// A -1 result means no qualifying cell lies to the left, so the column is left as it
			// was while targetCell is cleared.
			int nextIndex = GetNextIndexLeft(ColIndex, out targetCell);
			if (nextIndex != -1)
				ColIndex = nextIndex;
		}

		/// <summary>
		/// Move right to the next available cell.
		/// </summary>
		private void MoveRight()
		{
			int nextIndex = GetNextIndexRight(ColIndex, out targetCell);
			if (nextIndex != -1)
				ColIndex = nextIndex;
		}

		/// <summary>
		/// Move up to the next available cell.
		/// </summary>
		private void MoveUp()
		{
			int nextIndex = GetNextIndexUp(RowIndex, out targetCell);
			if (nextIndex != -1)
				RowIndex = nextIndex;
		}

		/// <summary>
		/// Sets the specified row and column index.
		/// </summary>
		/// <param name="row">The row index.</param>
		/// <param name="col">The column index.</param>
		public void Set(int row, int col)
		{
			RowIndex = row;
			ColIndex = col;
		}

		/// <summary>
		/// Clamps into the value cell range; the lower bound is applied last, so if the range is
		/// inverted the first column index wins.
		/// </summary>
		private int EnforceColBoundaries(int value)
		{
			CellRange bounds = Map.ValueCellRange;
			if (value > bounds.LastColumnIndex) value = bounds.LastColumnIndex;
			if (value < bounds.FirstColumnIndex) value = bounds.FirstColumnIndex;
			return value;
		}

		private int EnforceRowBoundaries(int value)
		{
			CellRange bounds = Map.ValueCellRange;
			if (value > bounds.LastRowIndex) value = bounds.LastRowIndex;
			if (value < bounds.FirstRowIndex) value = bounds.FirstRowIndex;
			return value;
		}

		private int GetNextIndexDown(int row, out CrossTableCell nextCell)
		{
			CellRange valueRange = Map.ValueCellRange;
			nextCell = null;
			// On the last row the scan range would be empty, so -1 is returned straight away.
			if (row < valueRange.LastRowIndex)
			{
				CellRange nextRange = new CellRange(row + 1, ColIndex, valueRange.LastRowIndex, ColIndex);
				foreach (CrossTableCellStruct cs in plot.GetCells(nextRange))
				{
					CrossTableCell cell = cs.CrossTableCell;
					// Only non-void, interactive value cells are stops; header and empty cells are
					// skipped over.
					if (!cell.Void && (cell.CellType == CrossTableCell.Type.ValueCell) && cell.Interactive)
					{
						nextCell = cell;
						// Cells are assumed to come back in ascending row order, so the first
						// match is the nearest one below.
						return cs.Row;
					}
				}
			}
			return -1;
		}

		private int GetNextIndexLeft(int col, out CrossTableCell nextCell)
		{
			int nextCol = -1;
			nextCell = null;
			CellRange valueRange = Map.ValueCellRange;
			// The scan runs from the first column up to col - 1, so the last match kept, not the
			// first, is the nearest cell to the left.
			if (col > valueRange.FirstColumnIndex)
			{
				CellRange nextRange = new CellRange(RowIndex, valueRange.FirstColumnIndex, RowIndex, col - 1);

				foreach (CrossTableCellStruct cs in plot.GetCells(nextRange))
				{
					CrossTableCell cell = cs.CrossTableCell;
					// Unlike the rightward scan there is no early return; every match overwrites
					// the previous one until the nearest remains.
					if (!cell.Void && (cell.CellType == CrossTableCell.Type.ValueCell) && cell.Interactive)
					{
						nextCell = cell;
						nextCol = cs.Column;
					}
				}
			}
			return nextCol;
		}

		private int GetNextIndexRight(int col, out CrossTableCell nextCell)
		{
			CellRange valueRange = Map.ValueCellRange;
			nextCell = null;
			// From the last column there is nothing to the right, so -1 leaves ColIndex unchanged.
			if (col < valueRange.LastColumnIndex)
			{
				CellRange nextRange = new CellRange(RowIndex, col + 1, RowIndex, valueRange.LastColumnIndex);
				foreach (CrossTableCellStruct cs in plot.GetCells(nextRange))
				{
					CrossTableCell cell = cs.CrossTableCell;
					if (!cell.Void && (cell.CellType == CrossTableCell.Type.ValueCell) && cell.Interactive)
					{
						nextCell = cell;
						return cs.Column;
					}
				}
			}
			return -1;
		}

		private int GetNextIndexUp(int row, out CrossTableCell nextCell)
		{
			int nextRow = -1;
			nextCell = null;
			CellRange valueRange = Map.ValueCellRange;
			// The scan runs from the first row up to row - 1, so the last match kept is the
			// nearest cell above.
			if (row > valueRange.FirstRowIndex)
			{
				CellRange nextRange = new CellRange(valueRange.FirstRowIndex, ColIndex, row - 1, ColIndex);
				foreach (CrossTableCellStruct cs in plot.GetCells(nextRange))
				{
					CrossTableCell cell = cs.CrossTableCell;
					if (!cell.Void && (cell.CellType == CrossTableCell.Type.ValueCell) && cell.Interactive)
					{
						nextRow = cs.Row;
						nextCell = cell;
					}
				}
			}
			return nextRow;
		}
		#endregion

		#region Private fields

		private readonly CrossTablePlot plot;
		private int colIndex;
		private int rowIndex;
		private CrossTableCell targetCell;
		private bool valid;

		#endregion

	}
}
