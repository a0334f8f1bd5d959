/*
 * Extension and helper methods shared by the K-means tools for working with line charts.
 * IsCalculatable decides whether a chart can feed the calculation, and GetCalculatableLineCharts
 * gathers every such chart in a document. SetupResultTrellisByPanels rearranges a chart to show
 * clusters. RemoveReferences strips a column from every axis, and TrellisPanelColumns resolves
 * panel axis names to table columns.
 */
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Collections.Generic;
using Elteno.Dxp.Application.Visuals;
using System.Linq;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Calculations
{
	internal static class KMeansLineSimilarityToolHelper
	{
		/// <summary>
		/// Rewrites eight axes: color, line-by, X, Y and the four trellis axes. It removes every
		/// expression that names the column.
		/// </summary>
		public static void RemoveReferences(this LineChart lineChart, DataColumn column)
		{
			List<IDataAxis> axes = new List<IDataAxis>();
			axes.Add(lineChart.ColorAxis);
			axes.Add(lineChart.LineByAxis);
			axes.Add(lineChart.XAxis);
			axes.Add(lineChart.YAxis);
			axes.Add(lineChart.Trellis.RowAxis);
			axes.Add(lineChart.Trellis.PageAxis);
			axes.Add(lineChart.Trellis.PanelAxis);
			axes.Add(lineChart.Trellis.ColumnAxis);
			QualifiedName columnName = column.QualifiedName;
			foreach (var axis in axes)
			{
				// A table-qualified name must equal the column's qualified name. A bare name
				// matches case-insensitively, so "cluster" matches a column named "Cluster".
				axis.PlotExpressionParsed = axis.PlotExpressionParsed.RemoveAll(e => e.ColumnNamesQualified.Any(name => name.HasTableName ? name.Equals(columnName) : name.Name.Equals(column.Name, StringComparison.OrdinalIgnoreCase)));
			}
		}

		/// <summary>
		/// Runs a chain of checks and returns false at the first one that fails. It rejects a null
		/// chart or empty view, an external or missing base table, and a view without "X" and "Y"
		/// columns. It also rejects an X axis with fewer than two values and a missing "Feature"
		/// map. Further rejections cover unsupported unpivot levels, subsets-name expressions and
		/// mismatched individual Y scaling.
		/// </summary>
		public static bool IsCalculatable(this LineChart lineChart)
		{
			if (lineChart == null || lineChart.PlotDataModel == null || lineChart.PlotDataModel.HasEmptyView)
			{
				return false;
			}

			DataTable table = lineChart.PlotDataModel.BaseTable;
			if (table == null || table.IsExternal)
			{
				return false;
			}
			DataView2WithHierarchies view = lineChart.PlotDataModel.View;
			if (view == null)
			{
				return false;
			}

			if (!view.ContainsColumn("X") || !view.ContainsColumn("Y"))
			{
				return false;
			}

			var xAxisColumn = view.GetColumn("X");

			var cxxColumn = DataColumn.GetImplementationColumn(xAxisColumn);
			// A continuous X axis must be backed by a real column.
			if (lineChart.XAxis.AxisMode.Equals(AxisMode.Continuous) && cxxColumn == null)
			{
				return false;
			}

			if (cxxColumn == null)
			{
				var hierarcy = DataColumn.GetImplementationHierarchy(xAxisColumn);
				// Without a column, X needs a hierarchy with at least two nodes. If no hierarchy
				// is found either, this check passes.
				if (hierarcy != null && hierarcy.NodeCount < 2)
				{
					return false;
				}
			}
			else
			{
				// One distinct X value, or none, is rejected.
				if (cxxColumn.DistinctValues.HasCountLessThan(2))
				{
					return false;
				}
			}
			FeatureMap featureMap;
			if (!view.TryGetFeatureMap("Feature", out featureMap))
			{
				return false;
			}

			// With more than one unpivot category, the pruned "Feature" definition must exist, and
			// none of its axes may contain a column-names or subsets-name level.
			if (lineChart.DataConfiguration.UnpivotCategories.Count > 1)
			{
				FeatureMapDefinition fmDef;
				if (!lineChart.DataConfiguration.PrunedFeatureMapDefinitionsMap.TryGetValue("Feature", out fmDef))
				{
					return false;
                }

				foreach (var pda in fmDef.AxisNames)
				{
					var pdaConf = lineChart.DataConfiguration.GetAxisConfiguration(pda);
					if (pdaConf != null && pdaConf.ContainsColumnNamesLevel)
					{
						return false;
					}
					if (pdaConf != null && pdaConf.ContainsSubsetsNameLevel)
					{ 
						return false;
					}
				}
			}
			// Any axis expression that uses a subsets name disqualifies the chart.
			if (lineChart.GetAxes().Any(idataAxis => idataAxis.PlotExpressionParsed.AxisExpressions.Any(axisExpression => axisExpression.IsSubsetsName)))
			{
				return false;
			}
			// With individual Y scaling, IndexedTransformType and IndexedReversed must each pass
			// ContainsSameValue.
			if (lineChart.YAxis.IndividualScaling)
			{
				if (!lineChart.YAxis.IndexedTransformType.ContainsSameValue() || !lineChart.YAxis.IndexedReversed.ContainsSameValue())
				{
					return false;
				}
			}

			return true;
		}

		public static IList<LineChart> GetCalculatableLineCharts(Document document)
		{
			// Scans every visual on every page and keeps only line chart content that passes
			// IsCalculatable.
			return (from l in document.Pages.SelectMany(p => p.Visuals).Select(v => v.InternalContent).OfType<LineChart>() where l.IsCalculatable() select l).ToList();
		}

		public static HashSet<DataColumn> TrellisPanelColumns(LineChart lc)
		{
			// Reference equality, so a column found through both a column name and a hierarchy
			// name is stored once.
			var columns = new HashSet<DataColumn>(ReferenceEqualityComparer<DataColumn>.Default);
			PlotExpressionParsed pe = lc.Trellis.PanelAxis.PlotExpression;
			foreach (QualifiedName n in pe.ColumnNamesQualified)
			{
				// Names are looked up by bare name in the chart's own table. Names not found there
				// are skipped.
				if (lc.Data.DataTableReference.Columns.Contains(n.Name))
				{
					columns.Add(lc.Data.DataTableReference.Columns[n.Name]);
				}
			}
			foreach (QualifiedName n in pe.DataTableHierarchyNames)
			{
				if (lc.Data.DataTableReference.Columns.Contains(n.Name))
				{
					columns.Add(lc.Data.DataTableReference.Columns[n.Name]);
				}
			}
			return columns;
		}

		/// <summary>
		/// First adds the current trellis expressions to the line-by axis, so existing splits stay
		/// visible. Then it panels the chart by the result column. For example, with panels on
		/// &lt;Region&gt; and result column Cluster, lines are split by Region and panels come from
		/// Cluster.
		/// </summary>
		public static void SetupResultTrellisByPanels(LineChart lineChart, string resultColumnName)
		{
			// Wraps the escaped column name in angle brackets to form the panel axis expression.
			String newColumnEscaped = "<" + ExpressionUtilities.EscapeIdentifier(resultColumnName) + ">";
			if (lineChart.Trellis.TrellisMode == TrellisMode.Panels)
			{
				lineChart.LineByAxis.PlotExpression = lineChart.LineByAxis.PlotExpression.Add(lineChart.Trellis.PanelAxis.PlotExpression);
			}
			else if (TrellisMode.RowsColumns == lineChart.Trellis.TrellisMode)
			{
				// Adds the row, column and page expressions, in that order.
				lineChart.LineByAxis.PlotExpression = lineChart.LineByAxis.PlotExpression.Add(lineChart.Trellis.RowAxis.PlotExpression);
				lineChart.LineByAxis.PlotExpression = lineChart.LineByAxis.PlotExpression.Add(lineChart.Trellis.ColumnAxis.PlotExpression);
				lineChart.LineByAxis.PlotExpression = lineChart.LineByAxis.PlotExpression.Add(lineChart.Trellis.PageAxis.PlotExpression);
			}

			lineChart.Trellis.TrellisMode = TrellisMode.Panels;
			lineChart.Trellis.PanelAxis.Expression = newColumnEscaped;
		}
	}
}
