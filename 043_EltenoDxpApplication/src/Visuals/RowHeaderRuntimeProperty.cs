/*
 * Precomputes which cross table row header cells get a style so that rendering can look one up by
 * row and column. For each row category and each header depth, it resolves the category key for
 * that level and stores any matching style from the plot's row header style map under that cell
 * position.
 */
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Application.Visuals
{
	internal sealed class RowHeaderRuntimeProperty
	{
		private readonly ImmutableDictionary<CellPosition, string> styledCells;

		private RowHeaderRuntimeProperty(ImmutableDictionary<CellPosition, string> styledCells)
		{
			this.styledCells = styledCells;
		}

		public static RowHeaderRuntimeProperty Compute(CrossTablePlot plot)
		{
			var runtimeProp = new ImmutableDictionaryBuilder<CellPosition, string>();

			var cellMap = plot.CellMap;

			if (cellMap.RowCount > 0)
			{
				var hasStyles = plot.RowHeaderStyle.Count > 0;
				int nbrHeadersDepths = cellMap.HeaderColumnCount;

				if (hasStyles)
				{
					// Data rows start below the header rows. For example, with 2 header rows the
					// first row category maps to row 2, the next to row 3.
					int rowIndex = cellMap.HeaderRowCount;
					foreach (var rowCategoryKey in cellMap.GetRowCategories())
					{
						for (int i = 0; i < nbrHeadersDepths; i++)
						{
							CategoryKey matchingKey = CrossTableRowMapper.GetCategoryKeyForLevel(rowCategoryKey, i);

							if (plot.RowHeaderStyle.TryGetValue(matchingKey, out var foundHeaderStyle))
							{
								var headerCellPosition = new CellPosition(rowIndex, i);

								if (!runtimeProp.ContainsKey(headerCellPosition))
								{
									runtimeProp.Add(headerCellPosition, foundHeaderStyle);
								}
							}
						}

						rowIndex++;
					}

					return new RowHeaderRuntimeProperty(runtimeProp.Build());
				}
			}

			// No rows or no styles gives a null map, and TryGetStyle then returns false with an
			// empty string.
			return new RowHeaderRuntimeProperty(null);
		}

		public bool TryGetStyle(int rowIndex, int columnIndex, out string cellStyle)
		{
			if (styledCells == null)
			{
				cellStyle = string.Empty;
				return false;
			}

			return styledCells.TryGetValue(new CellPosition(rowIndex, columnIndex), out cellStyle);
		}
	}
}
