using System;


namespace Elteno.Dxp.Application.Visuals
{
	using Elteno.Dxp.Framework.ImmutableCollections;
	using Elteno.Dxp.Application.Visuals.Components;

	/// <summary>
	/// Calculated properties for cross table column header. The header is made up of column name headers and text value cells per column. 
	/// This supports the styling mechanism so that both names and values of a column can be styled.
	/// And this also supports width setting for each column.
	/// </summary>
	internal sealed class ColumnHeaderRuntimeProperty
	{
		private readonly ImmutableDictionary<int, int> columnWidths;
		private readonly ImmutableDictionary<CellPosition, string> styledCells;

		/// <summary>
		/// Initializes a new instance of the <see cref="ColumnHeaderRuntimeProperty" /> class.
		/// </summary>
		/// <param name="columnWidths">A dictionary that maps column index to column width.</param>
		/// <param name="styledCells">A dictionary that maps cell location via row index and column index to cell style.</param>
		private ColumnHeaderRuntimeProperty(
			ImmutableDictionary<int, int> columnWidths, ImmutableDictionary<CellPosition, string> styledCells)
		{
			this.columnWidths = columnWidths;
			this.styledCells = styledCells;
		}

		/// <summary>
		/// Compute the runtime properties required by the cross table column header from original cross table cell map and style plot properties.
		/// </summary>
		/// <param name="plot">The cross table plot to compute runtime properties on</param>
		public static ColumnHeaderRuntimeProperty Compute(CrossTablePlot plot)
		{
			// Sized to the configured width count, since at most that many columns can get a
			// width.
			var columnWidths = new ImmutableDictionaryBuilder<int, int>(plot.ColumnWidths.Count);
			var styledCells = new ImmutableDictionaryBuilder<CellPosition, string>();
			var cellMap = plot.CellMap;
			if (cellMap.ColCount > 0)
			{
				bool hasColumnWidths = plot.ColumnWidths.Count > 0;
				bool hasColumnStyles = plot.ColumnHeaderStyle.Count > 0;
				int rowCount = cellMap.HeaderRowCount;

				if (hasColumnWidths || hasColumnStyles)
				{
					int columnIndex = 0;

					// This saves us quite a bit of processing on a large cross table since we are using references to existing CategoryKey instead of creating new ones for the plot properties ColumnWidths and ColumnHeaderStyle.
					foreach (CategoryKey category in cellMap.GetColumnCategories())
					{
						// Widths are looked up by category, not position, so the same column keeps
						// its width when the column order changes; columnIndex maps it to where
						// the column is drawn now.
						if (hasColumnWidths && plot.ColumnWidths.ContainsKey(category))
						{
							columnWidths.Add(columnIndex, plot.ColumnWidths[category]);
						}

						if (hasColumnStyles)
						{
							for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
							{
								// Each header row is a category level, so the style lookup uses
								// the column's key cut down to that level, letting one setting
								// style a whole group of columns.
								var keyOfCurrentLevel = CrossTableRowMapper.GetCategoryKeyForLevel(category, rowIndex);
								if (plot.ColumnHeaderStyle.TryGetValue(keyOfCurrentLevel, out string cellStyle))
								{
									var cellPosition = new CellPosition(rowIndex, columnIndex);
									// The first style found for a cell position wins; later
									// matches for the same position are skipped rather than
									// overwriting it.
									if (!styledCells.ContainsKey(cellPosition))
									{
										styledCells.Add(cellPosition, cellStyle);
									}
								}
							}
						}

						// Advanced for every column category, including ones with no width or
						// style, so indexes keep matching the drawn column positions.
						columnIndex++;

						// All widths handled and no styles to apply. Break to save processing.
						if (columnWidths.Count == plot.ColumnWidths.Count && !hasColumnStyles)
						{
							break;
						}
					}

					return new ColumnHeaderRuntimeProperty(columnWidths.Build(), styledCells.Build());
				}
			}

			// Null dictionaries mean "nothing configured", so the Try methods must check for null
			// before looking anything up.
			return new ColumnHeaderRuntimeProperty(null, null);
		}

		/// <summary>
		/// Gets the width setting for a column.
		/// </summary>
		public bool TryGetWidth(int columnIndex, out int width)
		{
			if (this.columnWidths == null)
			{
				width = 0;
				return false;
			}

			return this.columnWidths.TryGetValue(columnIndex, out width);
		}

		/// <summary>
		/// Gets the styling settings per cell.
		/// </summary>
		public bool TryGetStyle(int rowIndex, int columnIndex, out string cellStyle)
		{
			if (this.styledCells == null)
			{
				cellStyle = string.Empty;
				return false;
			}

			return this.styledCells.TryGetValue(new CellPosition(rowIndex, columnIndex), out cellStyle);
		}
	}
}
