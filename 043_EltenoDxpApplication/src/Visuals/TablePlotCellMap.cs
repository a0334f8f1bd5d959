using System;
using System.Collections.Generic;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Application.Visuals.Tables;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// The value cells of a table plot: one row per row of the plot view (in its sort order) and
	/// one column per table column. Cell rows are counted from 0 here; the cells themselves carry
	/// layout rows, one more because of the header row.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class TablePlotCellMap
	{
		private const string RowIdColumnName = "__RowId__";
		private const string MarkingColumnName = "__Marking__";

		private readonly int rowCount;
		private readonly int colCount;

		/// <summary>
		/// Takes the size of the table from the plot view and the table columns.
		/// </summary>
		internal TablePlotCellMap(TablePlotBase plot)
		{
			DataView2 view = plot.PlotDataModel.View;
			this.rowCount = view == null ? 0 : view.GetRowCount();
			this.colCount = plot.TableColumns.Count;
		}

		/// <summary>
		/// Gets the number of value rows.
		/// </summary>
		internal int RowCount
		{
			get { return rowCount; }
		}

		/// <summary>
		/// Gets the number of columns.
		/// </summary>
		internal int ColCount
		{
			get { return colCount; }
		}

		/// <summary>
		/// Gets the cells of <paramref name="range"/> (cell rows, counted from 0), row by row and
		/// left to right in each row. Parts of the range outside the table are left out.
		/// </summary>
		internal static IEnumerable<TablePlotCell> GetCells(TablePlotBase plot, CellRange range, AdditionalCellInformation additionalCellInformation)
		{
			DataView2 view = plot.PlotDataModel.View;
			if (range.IsEmpty || view == null)
			{
				yield break;
			}

			int viewRowCount = view.GetRowCount();
			int firstRow = Math.Max(0, range.FirstRowIndex);
			int lastRow = Math.Min(viewRowCount - 1, range.LastRowIndex);
			int firstCol = Math.Max(0, range.FirstColumnIndex);
			int lastCol = Math.Min(plot.TableColumns.Count - 1, range.LastColumnIndex);
			if (firstRow > lastRow || firstCol > lastCol)
			{
				yield break;
			}

			var rows = new IndexSet(viewRowCount, false);
			for (int row = firstRow; row <= lastRow; row++)
			{
				rows[row] = true;
			}

			var builder = new DataRowCursorBuilder(view);
			builder.Where(rows);
			ExpressionCursor<int> rowIndexCursor = builder.CreateRowIndex();

			IDataColumn rowIdColumn;
			ExpressionCursor<int> baseRowCursor = view.TryGetColumn(RowIdColumnName, out rowIdColumn) ? builder.Create<int>(rowIdColumn) : null;
			IDataColumn markingColumn;
			ExpressionCursor<bool> markingCursor = view.TryGetColumn(MarkingColumnName, out markingColumn) ? builder.Create<bool>(markingColumn) : null;

			// A column the view holds is read from the view; any other data column is read from
			// the data table by the row id of the view row.
			var columns = new TableColumn[lastCol - firstCol + 1];
			var valueCursors = new IDataRowCompatibleCursor[columns.Length];
			for (int i = 0; i < columns.Length; i++)
			{
				columns[i] = plot.TableColumns[firstCol + i];
				IDataColumn viewColumn;
				if (columns[i].DataColumn != null && view.TryGetColumn(columns[i].DataColumn.Name, out viewColumn))
				{
					valueCursors[i] = builder.Create(viewColumn);
				}
			}

			// A column with a coloring of the table (found by the column's name) takes its cell
			// colors from it: the background, or the text when the coloring colors the text.
			var colorCursors = new IDataRowCompatibleCursor<ColorInfo>[columns.Length];
			var colorOnText = new bool[columns.Length];
			ColoringCollection colorings = (plot as TablePlot)?.Colorings;
			for (int i = 0; colorings != null && i < columns.Length; i++)
			{
				Coloring coloring = columns[i].VirtualColumn == null ? colorings.GetColoringForCategory(new CategoryKey(columns[i].Name)) : null;
				if (coloring != null)
				{
					colorCursors[i] = coloring.CreateTabularColorCursor(columns[i].Name, 0, false, 0, builder);
					colorOnText[i] = coloring.SetColorOnText;
				}
			}

			using (DataRowCursor2 cursor = builder.Build())
			{
				while (cursor.MoveNext())
				{
					int viewRow = rowIndexCursor.CurrentValue;
					int baseRow = baseRowCursor != null && baseRowCursor.IsCurrentValueValid ? baseRowCursor.CurrentValue : -1;
					bool marked = markingCursor != null && markingCursor.IsCurrentValueValid && markingCursor.CurrentValue;
					for (int i = 0; i < columns.Length; i++)
					{
						TableColumn column = columns[i];
						if (column.VirtualColumn != null)
						{
							yield return new VirtualColumnTablePlotCell(viewRow + 1, firstCol + i, column, baseRow, marked);
							continue;
						}

						DataValue value;
						if (valueCursors[i] != null)
						{
							value = valueCursors[i].CurrentDataValueDoNotUse.Clone();
						}
						else if (column.DataColumn != null && baseRow >= 0)
						{
							value = column.DataColumn.RowValues.GetValue_POOR_PERFORMANCE(baseRow);
						}
						else
						{
							value = DataValue.CreateNullValue();
						}

						var cell = new TablePlotCell(viewRow + 1, firstCol + i, column, baseRow, marked, value);
						if (colorCursors[i] != null)
						{
							if (colorOnText[i])
							{
								cell.TextColor = colorCursors[i].CurrentValue;
							}
							else
							{
								cell.BackgroundColor = colorCursors[i].CurrentValue;
							}
						}

						yield return cell;
					}
				}
			}
		}

		/// <summary>
		/// Reads the values of the cell rows <paramref name="firstRow"/> to <paramref name="lastRow"/>
		/// into <paramref name="columnValues"/>, one array per table column, the first row at index 0.
		/// </summary>
		internal static void GetCellValues(TablePlotBase plot, int firstRow, int lastRow, IList<DataValue[]> columnValues)
		{
			if (lastRow < firstRow || columnValues.Count == 0)
			{
				return;
			}

			var range = new CellRange(firstRow, 0, lastRow, columnValues.Count - 1);
			foreach (TablePlotCell cell in GetCells(plot, range, AdditionalCellInformation.FormattedValue))
			{
				int index = cell.RowIndex - 1 - firstRow;
				DataValue[] values = columnValues[cell.ColIndex];
				if (index >= 0 && index < values.Length)
				{
					values[index] = cell.GetDataValue();
				}
			}
		}
	}
}
