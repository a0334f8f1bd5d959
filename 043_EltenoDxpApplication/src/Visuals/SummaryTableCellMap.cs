using System;
using System.Drawing;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// The cells of a <see cref="SummaryTable"/>. The first row holds the column headers: the
	/// "columns" header, one header per level of the category axis, and one header per measure.
	/// Below it each visible data column has one row, or one row per category when the table
	/// is grouped by the category axis; such a row starts with the name of the data column
	/// (spanning all its rows) and the category labels, followed by one value cell per measure.
	/// Value cells are computed on demand by <see cref="SummaryTable.CalculateValue"/>.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class SummaryTableCellMap
	{
		private const int HeaderRowCount = 1;

		private readonly SummaryTableCell[,] cells;
		private readonly int columnHeaderCount;

		/// <summary>
		/// Builds the cells for the current columns, measures and categories of the table.
		/// </summary>
		internal SummaryTableCellMap(SummaryTable table)
		{
			bool grouped = !table.CategoryAxis.PlotExpression.IsEmpty;
			int levelCount = grouped && table.DataConfiguration.IsValid ? table.DataConfiguration.GetAxisLevelCount(table.CategoryAxis.Name) : 0;
			// A grouped table with no categories still gives each column one row.
			int rowsPerColumn = grouped ? Math.Max(table.GroupCount, 1) : 1;
			int columnCount = table.Columns.Count;
			int measureCount = table.Aggregations.Count;

			this.columnHeaderCount = 1 + levelCount;
			this.cells = new SummaryTableCell[HeaderRowCount + columnCount * rowsPerColumn, columnHeaderCount + measureCount];

			// Header row.
			this.cells[0, 0] = new SummaryTableHeaderColumnCell(Resources.SummaryTableColumnsHeader, 0);
			for (int level = 0; level < levelCount; level++)
			{
				this.cells[0, 1 + level] = new SummaryTableHeaderColumnCell(GetLevelName(table, level), level);
			}

			for (int measure = 0; measure < measureCount; measure++)
			{
				SummaryTableAggregationColumn aggregation = table.Aggregations[measure];
				string name = aggregation.DisplayName ?? aggregation.MethodName;
				this.cells[0, columnHeaderCount + measure] = new SummaryTableHeaderRowCell(name, measure);
			}

			CategoryMapper categoryMapper = grouped ? table.CategoryAxis.RowMapper as CategoryMapper : null;
			for (int column = 0; column < columnCount; column++)
			{
				int firstRow = HeaderRowCount + column * rowsPerColumn;

				// The column name spans all rows of the column.
				var nameCell = new SummaryTableHeaderColumnCell(table.Columns[column].DataColumnName, column);
				nameCell.CoveredRange = new Rectangle(0, firstRow, 0, rowsPerColumn - 1);

				for (int group = 0; group < rowsPerColumn; group++)
				{
					int row = firstRow + group;
					this.cells[row, 0] = nameCell;

					string[] labels = categoryMapper != null && group < categoryMapper.CategoryCount ? categoryMapper.GetFormattedLeafValues(group) : null;
					for (int level = 0; level < levelCount; level++)
					{
						string label = labels != null && level < labels.Length ? labels[level] : string.Empty;
						this.cells[row, 1 + level] = new SummaryTableHeaderColumnCell(label, level);
					}

					for (int measure = 0; measure < measureCount; measure++)
					{
						this.cells[row, columnHeaderCount + measure] = new SummaryTableValueCell(table, measure, column);
					}
				}
			}
		}

		/// <summary>
		/// Gets the number of rows, header row included.
		/// </summary>
		internal int RowCount
		{
			get { return this.cells.GetLength(0); }
		}

		/// <summary>
		/// Gets the number of columns, header columns included.
		/// </summary>
		internal int ColumnCount
		{
			get { return this.cells.GetLength(1); }
		}

		/// <summary>
		/// Gets the number of header rows (the row of measure names).
		/// </summary>
		internal int RowHeaderCount
		{
			get { return HeaderRowCount; }
		}

		/// <summary>
		/// Gets the number of header columns: the column names and one per category level.
		/// </summary>
		internal int ColumnHeaderCount
		{
			get { return this.columnHeaderCount; }
		}

		/// <summary>
		/// Gets the cell at a position.
		/// </summary>
		internal SummaryTableCell this[int row, int column]
		{
			get { return GetCellInternal(row, column); }
		}

		/// <summary>
		/// Gets the cell at a position; a position outside the table throws.
		/// </summary>
		internal SummaryTableCell GetCellInternal(int row, int column)
		{
			return this.cells[row, column];
		}

		/// <summary>
		/// Gets the cells covered by the cell at a position, as (column, row, extra columns,
		/// extra rows): a column name covers all rows of its data column, any other cell only
		/// itself.
		/// </summary>
		internal Rectangle GetCoveredRange(int row, int column)
		{
			Rectangle? covered = GetCellInternal(row, column).CoveredRange;
			if (covered.HasValue && covered.Value != Rectangle.Empty)
			{
				return covered.Value;
			}

			return new Rectangle(column, row, 0, 0);
		}

		/// <summary>
		/// Gets the width set for a column: the first column and the category columns have stored
		/// widths; a measure column gives -1, meaning its width is measured.
		/// </summary>
		internal static int GetColWidth(SummaryTable plot, int column)
		{
			if (column == 0)
			{
				return plot.FirstColumnWidth;
			}

			if (column - 1 < plot.CategoryHeaderWidths.Count)
			{
				return plot.CategoryHeaderWidths[column - 1];
			}

			return -1;
		}

		/// <summary>
		/// Sets the width of the first column or of a category column; measure columns keep their
		/// measured width.
		/// </summary>
		internal static void SetColWidth(SummaryTable plot, int column, int width)
		{
			if (column == 0)
			{
				plot.FirstColumnWidth = width;
			}
			else if (column - 1 < plot.CategoryHeaderWidths.Count)
			{
				plot.CategoryHeaderWidths[column - 1] = width;
			}
		}

		private static string GetLevelName(SummaryTable table, int level)
		{
			var expressions = table.CategoryAxis.PlotExpression.AxisExpressions;
			return level < expressions.Count ? expressions[level].GetDisplayName(null, false, false, null) : ((IDataAxis)table.CategoryAxis).DisplayName;
		}
	}
}
