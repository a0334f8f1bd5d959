/*
 * Builds the plain bar chart visual for a recommendation and supplies the shared title and
 * description logic that the histogram recommendation also calls. CreateVisualCore sets the
 * measures on the Y axis, places the category expressions on the X, color and trellis slots, and
 * adjusts stacking and sorting. GetTitleAndDescription describes the X and color expressions
 * together and picks wording from the number of Y expressions.
 */
using System.Linq;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.PlotHeuristics
{
	/// <summary>
	/// Creates a bar chart recommendation.
	/// </summary>
	internal class BarChartRecommendation : Recommendation
	{
		public BarChartRecommendation(DrillDownInfo drillDownInfo, DataTable dataTable, ColumnPermutation permutation, IRecommendationInput input, BasePlotHeuristics heuristics)
			: base(drillDownInfo, dataTable, permutation, input, heuristics)
		{
		}

		internal override string SkeletonPath
		{
			get { return "Images/Application/Visualizations/Skeleton_barchart.svg"; }
		}

		public static BarChartRecommendation Create(DrillDownInfo drillDownInfo, DataTable dataTable, ColumnPermutation permutation, IRecommendationInput input, BasePlotHeuristics heuristics)
		{
			return new BarChartRecommendation(drillDownInfo, dataTable, permutation, input, heuristics);
		}

		protected override IVisualizationAdapter<T> CreateVisualCore<T>(IVisualizationAdapterFactory<T> factory, out string title, out string description)
		{
			var barChart = factory.CreateBarChart(MainDataTable);

			// All measures come from the first measure group; two or more of them enable stacking
			// and put column names in the color slot.
			var measurePermutation = Permutation.MeasurePermutation[0];
			var multipleMeasures = measurePermutation.Count >= 2;
			var measureExpr = GenerateMeasuresPlotExpression(measurePermutation, useRowCountIfEmpty: true);
			var categoryExpressions = multipleMeasures
				? GenerateCategoricalPlotExpressionsWithColumnNames(Permutation.CategoricalPermutation, columnNameAxis: 1)
				: GenerateCategoricalPlotExpressions(Permutation.CategoricalPermutation);

			barChart.StackMode = multipleMeasures ? StackMode.Stack : StackMode.None;

			barChart.YAxis.AxisMode = AxisMode.Continuous;
			barChart.YAxis.PlotExpression = measureExpr;
			
			// Category expression slots are fixed: 0 is the X axis, 1 is color and 2 is trellis.
			barChart.XAxis.PlotExpression = categoryExpressions[0];

			barChart.ColorAxis.PlotExpression = categoryExpressions[1];

			// 100% of intersection isn't calculated since intersection columns count can be greater then in rule
			// so just checking if single column has standard sort order
			barChart.SortedBars = Permutation.CategoricalPermutation[0].All(column => !column.IsHierarchyColumn && column.IsStandardSortOrder);

			bool areAllMeasureColumnDataTypesNumeric = Permutation.MeasurePermutation[0].All(c => c.DataType.IsNumeric);
			SetTrellisAxis(barChart.Trellis, barChart.YAxis, categoryExpressions[2], areAllMeasureColumnDataTypesNumeric);

			// With no measures, StackMode was set to None above. A tags column on the X or color
			// axis then overrides it to 100% stacking, so this check must follow the earlier
			// assignment.
			if (measurePermutation.Count == 0)
			{
				// check intersections too
				if (Permutation.CategoricalPermutation[0].Any(c => c.Source is TagsColumnImpl) ||
					Permutation.CategoricalPermutation[1].Any(c => c.Source is TagsColumnImpl))
				{
					barChart.StackMode = StackMode.Stack100Percent;
				}				
			}

			barChart.AddDefaultReferenceLines();

			// The title and description are read from the configured axes, so this must run after
			// the axis expressions are set.
			GetTitleAndDescription(this, barChart, out title, out description);

			return barChart;
		}

		[DoNotUseOutsideAssembly]
		internal static void GetTitleAndDescription<T>(Recommendation recommendation, IBarChartAdapter<T> visual, out string title, out string description)
		{
			GetTitleAndDescription(recommendation, visual.XAxis, visual.YAxis, visual.ColorAxis, out title, out description);
		}

		[DoNotUseOutsideAssembly]
		internal static void GetTitleAndDescription(Recommendation recommendation, IAxisAdapter xAxis, IAxisAdapter yAxis, IAxisAdapter colorAxis, out string title, out string description)
		{
			// Union drops duplicate expressions shared by the X and color axes before they are
			// described.
			var expressions = xAxis.PlotExpression.AxisExpressions.Union(colorAxis.PlotExpression.AxisExpressions).ToArray();
			title = Resources.BarChartRecommendation_GetTitleAndDescription_Title;
			var expressionDescription = recommendation.GetExpressionDescription(expressions);
			var measureDescription = recommendation.GetExpressionDescription(yAxis.PlotExpression);
			// An empty measure description gives the distribution wording. One Y expression gives
			// "view" wording, and several give "compare" wording; each has a "per" form when
			// category expressions exist. For example, two measures with an X category produce the
			// compare-per text.
			if (string.IsNullOrEmpty(measureDescription))
			{
				description = Localization.FormatInvariant(Resources.BarChartRecommendation_GetTitleAndDescription_Description_View_the_distribution_of__0__, expressionDescription);
			}
			else if (yAxis.PlotExpression.AxisExpressions.Count == 1)
			{
				if (string.IsNullOrEmpty(expressionDescription))
				{
					description = Localization.FormatInvariant(Resources.BarChartRecommendation_GetTitleAndDescription_Description_View__0__, measureDescription);
				}
				else
				{
					description = Localization.FormatInvariant(Resources.BarChartRecommendation_GetTitleAndDescription_Description_View__0__per__1__, measureDescription, expressionDescription);
				}
			}
			else
			{
				if (string.IsNullOrEmpty(expressionDescription))
				{
					description = Localization.FormatInvariant(Resources.BarChartRecommendation_GetTitleAndDescription_Description_Compare__0__, measureDescription);
				}
				else
				{
					description = Localization.FormatInvariant(Resources.BarChartRecommendation_GetTitleAndDescription_Description_Compare__0__per__1__, measureDescription, expressionDescription);
				}
			}
		}
	}
}
