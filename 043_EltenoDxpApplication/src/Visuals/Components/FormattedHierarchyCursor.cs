/*
 * Reads one formatted string per hierarchy level of an axis for the current row and joins them
 * into node paths. Each level's cursor reads the axis label column when the view has it, and
 * otherwise the level column.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Visuals;


namespace Elteno.Dxp.Application.Visuals.Components
{
	internal sealed class FormattedHierarchyCursor
	{
		private readonly IList<ExpressionCursor<string>> cursors;
		private readonly DataLevelCollection levels;

		public FormattedHierarchyCursor(DataRowCursorBuilder cursorBuilder, Axis axis, DataView2 view)
		{
			this.cursors = new List<ExpressionCursor<string>>();
			this.levels = axis.Column.Hierarchy.Levels;
			for (int i = 0; i < levels.Count; i++)
			{
				string axisLabelName = PlotDataModelNames.GetAxisLabelColumnName(axis.Name, i);
				if (view.ContainsColumn(axisLabelName))
					cursors.Add(cursorBuilder.CreateFormatted(view.GetColumn(axisLabelName)));
				else
				{
					string axisLevelName = PlotDataModelNames.GetAxisLevelColumnName(axis.Name, i);
					cursors.Add(cursorBuilder.CreateFormatted(view.GetColumn(axisLevelName)));
				}
			}
		}
		public FormattedHierarchyCursor(DataRowCursorBuilder cursorBuilder, Axis axis)
			: this(cursorBuilder, axis, axis.View)
		{			
		}

		public int LevelCount
		{
			get { return cursors.Count; }
		}

		public string NodePath()
		{
			return NodePath(LevelCount);
		}

		/// <summary>
		/// Joins the values of the first depth levels with the display delimiter; with values A and
		/// B, NodePath(1) gives A, and a depth above the level count takes all levels.
		/// </summary>
		public string NodePath(int depth)
		{
			return string.Join(Properties.Resources.LevelDelimiterDisplayString, cursors.Take(depth).Select(c => c.CurrentValue));
		}

		public string Node(int level)
		{
			return cursors[level].CurrentValue;
		}

		/// <summary>
		/// Reads the last level, so at least one level is needed.
		/// </summary>
		public string Leaf()
		{
			return Node(LevelCount - 1);
		}

		public string LevelName(int level)
		{
			return levels[level].Name;
		}
	}
}
