/*
 * Recommends line charts that work like histograms: one numeric or TimeSpan column is binned on
 * the X axis, and the Y axis shows either the remaining measures or the sum of the binned column.
 * ComputeRank returns None while Enabled is false, which is its only value here, and otherwise
 * ranks valid selections Low. CreateRecommendations treats categorical and time columns together
 * as dimensions and spreads them over the color and trellis axes. It splits the numerical columns
 * so that the first goes to the X measure slot and the rest go to the Y measure slot. Each
 * resulting permutation becomes a LineChartHistogramRecommendation, which builds the chart in
 * CreateVisualCore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.PlotHeuristics
{
	[DoNotUseOutsideAssembly]
	internal class LineChartHistogramHeuristics : BasePlotHeuristics
	{
		private const int ColorAxisIndex = 0;
		private const int TrellisAxisIndex = 1;
		private const int MeasureXAxisIndex = 0;
		private const int MeasureYAxisIndex = 1;
		/// <summary>
		/// When this is set, the recommendations put the sum of the binned X column on Y.
		/// IsNoneCase then allows only one numerical column.
		/// </summary>
		private readonly bool useBinningMeasureOnYAxis;

		public LineChartHistogramHeuristics(SelectedColumns selectedColumns, bool useBinningMeasureOnYAxis)
			: base(selectedColumns)
		{
			this.useBinningMeasureOnYAxis = useBinningMeasureOnYAxis;
		}

		internal static bool Enabled => false;

		protected override Rank ComputeRank()
		{
			if (!Enabled)
			{
				return Rank.None;
			}

			if (IsNoneCase())
			{
				return Rank.None;
			}

			return Rank.Low;
		}

		internal override void CreateRecommendations(DrillDown drillDown, List<Recommendation> recommendations, IRecommendationInput input)
		{
			int totalCount = 0;
			// Time columns are appended after the categorical ones, so here they are permuted as
			// ordinary dimensions rather than placed on X.
			var premutationOrder = SelectedColumns.CategoricalColumns.ToList();
			premutationOrder.AddRange(SelectedColumns.TimeColumns);
			// With more than two numerical columns, dimensions may go only to the trellis axis
			// (index 1). Otherwise both color and trellis may take them.
			var axes = SelectedColumns.NumericalColumns.Count > 2 ? new[] { 1 } : new[] { 0, 1 };

			var dimensionDistributions = BasePlotHeuristics.GenerateAllDistributionsWithEvenDistributionsFirst(new int[2], axes, premutationOrder.Count).Where(DistributionPredicate);

			// For example, with three numerical columns the split is {1, 2}: one column is binned
			// on X and two are measured on Y. With a single column the split is {1, 0}, so Y falls
			// back to row count.
			var columnSplitDistributions = new[] { 1, SelectedColumns.NumericalColumns.Count - 1 };
			var columnDistributions = ColumnDistribution.CrossProduct(dimensionDistributions, columnSplitDistributions);

			// The lambda reorders the arguments for Create and passes useBinningMeasureOnYAxis on
			// as forceXMeasureOnYAxis.
			BasePlotHeuristics.CreateRecommendationsForEachDistribution(SelectedColumns.DataTable, premutationOrder, SelectedColumns.NumericalColumns, drillDown, columnDistributions, AxisHierarchyOrder, PrimaryCategoricalAxes, PrimaryMeasureAxes, ref totalCount, false, recommendations, input, this, (permutation, dataTable, drillDownInfo, input2, heuristics) => LineChartHistogramRecommendation.Create(permutation, dataTable, drillDownInfo, useBinningMeasureOnYAxis, input2, heuristics));
		}

		/// <summary>
		/// A selection is rejected when it has no numerical column, or when any numerical column is
		/// neither numeric nor TimeSpan, or when a column's category does not imply numeric data.
		/// It is also rejected when the binning-on-Y mode has more than one numerical column. It is
		/// rejected too when there are more than four dimensions, or when more than two numerical
		/// columns would unpivot to String.
		/// </summary>
		private bool IsNoneCase()
		{
			if (SelectedColumns.NumericalColumns.Count == 0 || SelectedColumns.NumericalColumns.Any(dc => (!dc.DataType.IsNumeric && dc.DataType != DataType.TimeSpan) || !BasePlotHeuristics.DataColumnCategoryImpliesNumericData(dc)))
			{
				return true;
			}

			if (useBinningMeasureOnYAxis && SelectedColumns.NumericalColumns.Count > 1)
			{
				return true;
			}

			if (SelectedColumns.CategoricalColumns.Count + SelectedColumns.TimeColumns.Count > 4)
			{
				return true;
			}

			if (SelectedColumns.NumericalColumns.Count > 2)
			{
				return DataType.GetUnpivotResultType(SelectedColumns.NumericalColumns.Select(c => c.DataType).ToList()) == DataType.String;
			}

			return false;
		}

		/// <summary>
		/// Two numerical columns leave exactly one Y measure, so the color axis may take one
		/// dimension. With more columns, the color axis is kept free to tell the Y measures apart.
		/// </summary>
		private bool DistributionPredicate(int[] distribution)
		{
			if (SelectedColumns.NumericalColumns.Count <= 2)
			{
				return distribution[ColorAxisIndex] <= 1;
			}

			return distribution[ColorAxisIndex] == 0;
		}

		private static readonly int[] AxisHierarchyOrder = { TrellisAxisIndex, ColorAxisIndex };
		private static readonly int[] PrimaryCategoricalAxes = Array.Empty<int>();
		/// <summary>
		/// Both measure slots, X (0) and Y (1), are primary, while no categorical axis is primary.
		/// </summary>
		private static readonly int[] PrimaryMeasureAxes = { 0, 1 };

		internal class LineChartHistogramRecommendation : Recommendation
		{
			private readonly bool forceXMeasureOnYAxis;

			public LineChartHistogramRecommendation(DrillDownInfo drillDownInfo, DataTable dataTable, ColumnPermutation permutation, bool forceXMeasureOnYAxis, IRecommendationInput input, BasePlotHeuristics heuristics)
				: base(drillDownInfo, dataTable, permutation, input, heuristics)
			{
				this.forceXMeasureOnYAxis = forceXMeasureOnYAxis;
			}

			public static LineChartHistogramRecommendation Create(DrillDownInfo drillDownInfo, DataTable dataTable, ColumnPermutation permutation, bool forceXMeasureOnYAxis, IRecommendationInput input, BasePlotHeuristics heuristics)
			{
				return new LineChartHistogramRecommendation(drillDownInfo, dataTable, permutation, forceXMeasureOnYAxis, input, heuristics);
			}

			internal override string SkeletonPath
			{
				get
				{
					return "Images/Application/Visualizations/Skeleton_linechart.svg";
				}
			}

			/// <summary>
			/// The chart's Y measures come from slot 1. The X column, which is the single column in
			/// slot 0, is binned: TimeSpan columns are binned by time span with 20 as the bin
			/// argument, and other columns are binned continuously into 10 bins. Color and trellis
			/// come from the categorical permutation.
			/// </summary>
			protected override IVisualizationAdapter<T> CreateVisualCore<T>(IVisualizationAdapterFactory<T> factory, out string title, out string description)
			{
				ILineChartAdapter<T> chart = factory.CreateLineChart(this.MainDataTable);

				var measuresPermutation = this.Permutation.MeasurePermutation[MeasureYAxisIndex];
				bool hasMultipleMeasuresInMeasurePermutation = measuresPermutation.Count > 1;
				PlotExpressionParsed[] colorAndTrellisExpressions = (hasMultipleMeasuresInMeasurePermutation) ? GenerateCategoricalPlotExpressionsWithColumnNames(this.Permutation.CategoricalPermutation, ColorAxisIndex) : GenerateCategoricalPlotExpressions(this.Permutation.CategoricalPermutation);

				DataColumn timecol = this.Permutation.MeasurePermutation[MeasureXAxisIndex][0];
				PlotExpressionParsed xPlotExpression;
				if (timecol.Properties.DataType == DataType.TimeSpan)
				{
					xPlotExpression = GenerateBinByTimeSpanExpression(timecol, 20);
				}
				else
				{
					xPlotExpression = PlotExpressionParsed.BinnedColumnLevelContinuous(timecol.QualifiedName, 10, false);
				}

				// In forced mode, Y is the Sum of the same column that is binned on X, giving the
				// total per bin. Otherwise Y is the slot-1 measures, or row count when that slot
				// is empty, which gives a count per bin.
				if (forceXMeasureOnYAxis)
				{
					PlotExpressionParsed yPlotExpression = GenerateMeasurePlotExpression(this.Permutation.MeasurePermutation[MeasureXAxisIndex][0], "Sum");
					chart.YAxis.PlotExpression = yPlotExpression;
				}
				else
				{
					PlotExpressionParsed yPlotExpression = GenerateMeasuresPlotExpression(measuresPermutation, useRowCountIfEmpty: true);
					chart.YAxis.PlotExpression = yPlotExpression;
				}

				chart.YAxis.AxisMode = Visuals.AxisMode.Continuous;

				chart.XAxis.PlotExpression = xPlotExpression;
				chart.ColorAxis.PlotExpression = colorAndTrellisExpressions[ColorAxisIndex];

				// Both measure slots must be all numeric, since the X column may be a TimeSpan.
				bool isAllNumeric = this.Permutation.MeasurePermutation[0].All(c => c.DataType.IsNumeric) && this.Permutation.MeasurePermutation[1].All(c => c.DataType.IsNumeric);
				SetTrellisAxis(chart.Trellis, chart.YAxis, colorAndTrellisExpressions[TrellisAxisIndex], isAllNumeric);

				chart.AddDefaultReferenceLines();

				// The title is fixed text and not a localized resource, and no description is
				// produced.
				title = "Create histogram line chart";
				description = string.Empty;

				return chart;
			}
		}
	}
}
