using System.Collections.Generic;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// The background and text colors of the value cells of a cross table, one cursor pair per
	/// measure, read along with the other cursors of the value rows. The colors come from the
	/// colorings of the plot: by the color category when the table colors by a category,
	/// otherwise from the coloring of each measure, which colors either the cell or its text.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class CrossTableColorCursor
	{
		private readonly IDataRowCompatibleCursor<ColorInfo>[] backgroundCursors;
		private readonly IDataRowCompatibleCursor<ColorInfo>[] textCursors;

		private CrossTableColorCursor(int measureCount)
		{
			this.backgroundCursors = new IDataRowCompatibleCursor<ColorInfo>[measureCount];
			this.textCursors = new IDataRowCompatibleCursor<ColorInfo>[measureCount];
		}

		/// <summary>
		/// Creates the color cursors of all measures on <paramref name="cursorBuilder"/>, before it
		/// is built.
		/// </summary>
		internal static CrossTableColorCursor Create(CrossTablePlot plot, DataRowCursorBuilder cursorBuilder)
		{
			var measures = plot.MeasureAxis.PlotExpression.AxisExpressions;
			var result = new CrossTableColorCursor(measures.Count);
			IList<IDataColumn> measureColumns = plot.GetMeasureColumns();
			DataView2WithHierarchies view = plot.PlotDataModel.View;

			IDataColumn levelColumn = null;
			if (!CategoryKey.Empty.Equals(plot.ColorCategory) && view != null)
			{
				PlotDataAxisConfiguration categoryAxis;
				int level;
				ColoringCollection.GetColorCategoryInfo(plot.ColorCategory,
					plot.DataConfiguration.GetAxisConfiguration(plot.ColumnAxis.Name),
					plot.DataConfiguration.GetAxisConfiguration(plot.RowAxis.Name),
					out categoryAxis, out level);
				if (categoryAxis != null && !categoryAxis.IsEmpty)
				{
					levelColumn = ((DataView2)view).GetColumn(PlotDataModelNames.GetAxisLevelColumnName(categoryAxis.Name, level));
				}
			}

			for (int i = 0; i < measures.Count && i < measureColumns.Count; i++)
			{
				if (levelColumn != null)
				{
					result.backgroundCursors[i] = plot.Colorings.CreateColorCursorForColorByCategories(levelColumn, measureColumns[i], false, 0, cursorBuilder, false);
					result.textCursors[i] = plot.Colorings.CreateColorCursorForColorByCategories(levelColumn, measureColumns[i], false, 0, cursorBuilder, true);
				}
				else
				{
					string measureName = measures[i].GetDisplayName();
					Coloring coloring = plot.Colorings.GetColoringForCategory(new CategoryKey(measureName));
					var cursor = coloring?.CreateTabularColorCursor(measureName, i, false, 0, cursorBuilder);
					if (coloring != null && coloring.SetColorOnText)
					{
						result.textCursors[i] = cursor;
					}
					else
					{
						result.backgroundCursors[i] = cursor;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Gets the background color of the current row's cell of the measure; the default cell
		/// background when the measure is not colored.
		/// </summary>
		internal ColorInfo CurrentBackGroundColor(int measureIndex)
		{
			var cursor = measureIndex < backgroundCursors.Length ? backgroundCursors[measureIndex] : null;
			return cursor == null ? CrossTableCell.DefaultBackgroundColor : cursor.CurrentValue;
		}

		/// <summary>
		/// Gets the text color of the current row's cell of the measure; transparent (meaning the
		/// default text color) when the measure's text is not colored.
		/// </summary>
		internal ColorInfo CurrentTextColor(int measureIndex)
		{
			var cursor = measureIndex < textCursors.Length ? textCursors[measureIndex] : null;
			return cursor == null ? ColorInfo.Transparent : cursor.CurrentValue;
		}
	}
}
