/*
 * Recommends line charts that plot measures over a time column. The heuristics first rank the
 * selection: a selection with too many dimensions, or with measures that cannot share one
 * continuous Y axis, gets no rank at all. Otherwise the rank is high when a time column is present
 * and lowest when none is. CreateRecommendations spreads the remaining categorical and time
 * columns over the color and trellis axes and pairs each spread with the full set of measures. It
 * then builds one recommendation per time column through LineChartRecommendationWithTime.
 * CreateVisualCore in that class maps the chosen permutation onto a line chart's Y, X, color and
 * trellis axes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.PlotHeuristics
{
	[DoNotUseOutsideAssembly]
	internal class LineChartHeuristics : BasePlotHeuristics
	{
		/// <summary>
		/// The color and trellis slots index both the distribution arrays and the expression array
		/// returned for the categorical permutation.
		/// </summary>
		private const int ColorAxisIndex = 0;
		private const int TrellisAxisIndex = 1;
		private const int MeasureYAxisIndex = 0;

		public LineChartHeuristics(SelectedColumns selectedColumns)
			: base(selectedColumns)
		{
		}

		/// <summary>
		/// Selections rejected by IsNoneCase get Rank.None; the rest rank High when at least one
		/// time column exists and Lowest otherwise.
		/// </summary>
		protected override Rank ComputeRank()
		{
			if (IsNoneCase())
			{
				return Rank.None;
			}

			return SelectedColumns.TimeColumns.Count > 0 ? Rank.High : Rank.Lowest;
		}

		/// <summary>
		/// Callers must only call this for selections that ComputeRank did not rank as None;
		/// otherwise it throws.
		/// </summary>
		internal override void CreateRecommendations(DrillDown drillDown, List<Recommendation> recommendations, IRecommendationInput input)
		{
			if (IsNoneCase())
			{
				throw new InvalidOperationException();
			}

			int totalCount = 0;
			int[] dimensionAxisHierarchyOrder = { ColorAxisIndex, TrellisAxisIndex };
			// One of the dimension columns goes to the X axis as the time column, so one fewer is
			// distributed. For example, 2 categorical plus 1 time column leaves 2 columns to
			// spread over color and trellis, and DistributionPredicate then drops the spreads that
			// break its color-axis limit.
			var distributions = BasePlotHeuristics.GenerateAllDistributionsWithEvenDistributionsFirst(EmptyDistribution, dimensionAxisHierarchyOrder, SelectedColumns.CategoricalColumns.Count + SelectedColumns.TimeColumns.Count - 1).Where(DistributionPredicate);
			// All numerical columns go to the single measure slot, so every distribution is paired
			// with the same measure set.
			var columnDistributions = ColumnDistribution.CrossProduct(distributions, new[] { SelectedColumns.NumericalColumns.Count });
			BasePlotHeuristics.CreateRecommendationsForEachTimeColumn(SelectedColumns, drillDown, columnDistributions, AxisHierarchyOrder, ref totalCount, recommendations, input, this, LineChartRecommendationWithTime.Create);
		}

		/// <summary>
		/// A selection is rejected when it has more than four categorical and time columns. With
		/// several measures, it is rejected only if unpivoting their data types together would
		/// produce String values. With one or no measure, it is rejected when it has no time
		/// column.
		/// </summary>
		private bool IsNoneCase()
		{
			if (SelectedColumns.CategoricalColumns.Count + SelectedColumns.TimeColumns.Count > 4)
			{
				return true;
			}

			if (SelectedColumns.NumericalColumns.Count > 1)
			{
				return DataType.GetUnpivotResultType(SelectedColumns.NumericalColumns.Select(c => c.DataType).ToList()) == DataType.String;
			}

			return SelectedColumns.TimeColumns.Count == 0;
		}

		/// <summary>
		/// With at most one measure, the color axis may take up to one dimension column. With
		/// several measures, the color axis must stay empty because it is used to tell the measures
		/// apart by column name.
		/// </summary>
		private bool DistributionPredicate(int[] distribution)
		{
			if (SelectedColumns.NumericalColumns.Count <= 1)
			{
				return distribution[ColorAxisIndex] <= 1;
			}

			return distribution[ColorAxisIndex] == 0;
		}

		/// <summary>
		/// There are two slots, color and trellis, and both start at zero columns.
		/// </summary>
		private static readonly int[] EmptyDistribution = new int[2];
		/// <summary>
		/// Trellis comes before color here, which is the reverse of the order used when the
		/// distributions are generated.
		/// </summary>
		private static readonly int[] AxisHierarchyOrder = { TrellisAxisIndex, ColorAxisIndex };

		internal class LineChartRecommendationWithTime : Recommendation
		{
			/// <summary>
			/// Only a handle is stored; it is resolved through Node when the visual is built.
			/// </summary>
			private readonly DocumentNodeHandle<DataColumn> timeColumn;

			public LineChartRecommendationWithTime(DrillDownInfo drillDownInfo, DataTable dataTable, ColumnPermutation permutation, DataColumn timeColumn, IRecommendationInput input, BasePlotHeuristics heuristics)
				: base(drillDownInfo, dataTable, permutation, input, heuristics)
			{
				this.timeColumn = new DocumentNodeHandle<DataColumn>(timeColumn);
			}

			public static LineChartRecommendationWithTime Create(DrillDownInfo drillDownInfo, DataTable dataTable, ColumnPermutation permutation, DataColumn timeColumn, IRecommendationInput input, BasePlotHeuristics heuristics)
			{
				return new LineChartRecommendationWithTime(drillDownInfo, dataTable, permutation, timeColumn, input, heuristics);
			}

			internal override string SkeletonPath
			{
				get
				{
					return "Images/Application/Visualizations/Skeleton_linechart.svg";
				}
			}

			/// <summary>
			/// The chart takes the Y axis from the measures, with row count used when there are
			/// none. The X axis comes from the time column, binned with the chart's minimum bin
			/// count. The color and trellis axes come from the categorical permutation.
			/// </summary>
			protected override IVisualizationAdapter<T> CreateVisualCore<T>(IVisualizationAdapterFactory<T> factory, out string title, out string description)
			{
				ILineChartAdapter<T> lineChartVisualization = factory.CreateLineChart(this.MainDataTable);

				var measures = this.Permutation.MeasurePermutation[MeasureYAxisIndex];
				bool multipleMeasures = measures.Count >= 2;
				PlotExpressionParsed yPlotExpression = GenerateMeasuresPlotExpression(measures, useRowCountIfEmpty: true);
				// When there are two or more measures, the color axis gets an expression that
				// includes column names, so each measure becomes its own line.
				PlotExpressionParsed[] colorAndTrellisExpressions = multipleMeasures ? GenerateCategoricalPlotExpressionsWithColumnNames(this.Permutation.CategoricalPermutation, ColorAxisIndex) : GenerateCategoricalPlotExpressions(this.Permutation.CategoricalPermutation);
				PlotExpressionParsed xPlotExpression = GenerateTimeLikeExpression(this.timeColumn.Node, lineChartVisualization.MinNumberOfBinsWhenTimeBinning);

				bool isAllNumeric = this.Permutation.MeasurePermutation[0].All(c => c.DataType.IsNumeric);

				// Per-color Y scaling is set only when every measure is numeric and nothing is
				// trellised, and only if UseIndividualScalingOnY agrees for these measures.
				if (isAllNumeric && colorAndTrellisExpressions[TrellisAxisIndex].IsEmpty && UseIndividualScalingOnY(measures))
				{
					lineChartVisualization.YAxis.IndividualScaling = true;
					lineChartVisualization.YAxis.IndividualScalingMode = Visuals.IndividualScalingMode.Color;
				}

				lineChartVisualization.YAxis.AxisMode = Visuals.AxisMode.Continuous;
				lineChartVisualization.YAxis.PlotExpression = yPlotExpression;
				lineChartVisualization.XAxis.PlotExpression = xPlotExpression;
				lineChartVisualization.XAxis.CategoryMode = Visuals.CategoryMode.ShowFilteredRange;

				lineChartVisualization.ColorAxis.PlotExpression = colorAndTrellisExpressions[ColorAxisIndex];

				SetTrellisAxis(lineChartVisualization.Trellis, lineChartVisualization.YAxis, colorAndTrellisExpressions[TrellisAxisIndex], isAllNumeric);

				lineChartVisualization.AddDefaultReferenceLines();

				title = Resources.LineChartRecommendationWithTime_CreateVisualCore_Title;

				// GetExpressionDescription can return null here; in that case the row-count text
				// is used so the formatted description still has a Y term.
				string yPlotExpressionDescription = GetExpressionDescription(lineChartVisualization.YAxis.PlotExpression) ?? Resources.BaseRecommendation_CreateVisualCore_row_count;
				// The description names the trellis expression only when there is one, which
				// chooses between the "over" and the "over … per" resource formats.
				if (colorAndTrellisExpressions[TrellisAxisIndex].IsEmpty)
				{
					description = Localization.FormatInvariant(Resources.LineChartRecommendationWithTime_CreateVisualCore_View__0__over__1_, yPlotExpressionDescription, GetExpressionDescription(lineChartVisualization.XAxis.PlotExpression));
				}
				else
				{
					description = Localization.FormatInvariant(Resources.LineChartRecommendationWithTime_CreateVisualCore_View__0__over__1__per__2_, yPlotExpressionDescription, GetExpressionDescription(lineChartVisualization.XAxis.PlotExpression), GetExpressionDescription(colorAndTrellisExpressions[TrellisAxisIndex]));
				}

				return lineChartVisualization;
			}
		}
	}
}
