/*
 * Builds histogram-style bar chart recommendations. The first numeric column is binned on the X
 * axis, and the remaining numerics, or a row count, go on the Y axis. Categorical and time columns
 * are pooled and distributed over color and trellis by the base-class distribution generator,
 * filtered by DistributionPredicate. The constructor flag useBinningMeasureOnYAxis is passed to
 * every recommendation, which then plots the sum of the binned column on the Y axis. IsNoneCase
 * gates only ComputeRank here; CreateRecommendations itself does not check it.
 */
using System.Collections.Generic;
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
	/// A <see cref="BasePlotHeuristics"/> subclass, encaps5ulates all heuristics and logic for bar chart histogram recommendations
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class BarChartHistogramHeuristics : BasePlotHeuristics
	{
		/// <summary>
		/// ColorAxisIndex and TrellisAxisIndex index the category expressions, while
		/// MeasureXAxisIndex and MeasureYAxisIndex index the two measure groups in
		/// MeasurePermutation.
		/// </summary>
		private const int ColorAxisIndex = 0;
		private const int MeasureXAxisIndex = 0;
		private const int MeasureYAxisIndex = 1;
		private const int TrellisAxisIndex = 1;

		private static readonly int[] AxisHierarchyOrder = { 1, 0 };
		private static readonly int[] PrimaryCategoricalAxes = { };
		private static readonly int[] PrimaryMeasureAxes = { MeasureXAxisIndex, MeasureYAxisIndex };
		private readonly bool useBinningMeasureOnYAxis;

		public BarChartHistogramHeuristics(SelectedColumns selectedColumns, bool useBinningMeasureOnYAxis)
			: base(selectedColumns)
		{
			this.useBinningMeasureOnYAxis = useBinningMeasureOnYAxis;
		}

		internal override void CreateRecommendations(DrillDown drillDown, List<Recommendation> recommendations,
			IRecommendationInput input)
		{
			int recommendationCount = 0;

			// Despite its name, this list holds the categorical columns followed by the time
			// columns, all treated as categories.
			List<DataColumn> timelikeColumns = new List<DataColumn>(SelectedColumns.CategoricalColumns);
			timelikeColumns.AddRange(SelectedColumns.TimeColumns);

			// move direction for measure and trellis
			int[] directionTypes = SelectedColumns.NumericalColumns.Count > 2 ? new[] { 1 } : new[] { 0, 1 };
			IEnumerable<int[]> distributionsCandidate = GenerateAllDistributionsWithEvenDistributionsFirst(new[] { 0, 0 }, directionTypes, timelikeColumns.Count).Where(DistributionPredicate);
			// Exactly one numeric column goes to the X group and the rest to the Y group. For
			// example, 3 numerics give {1, 2}, and 1 numeric gives {1, 0}, leaving Y empty.
			int[] otherDistribution = new[] { 1, SelectedColumns.NumericalColumns.Count - 1};

			List<ColumnDistribution> finalDistributions = ColumnDistribution.CrossProduct(distributionsCandidate, otherDistribution);

			CreateRecommendationsForEachDistribution(
				SelectedColumns.DataTable, timelikeColumns, SelectedColumns.NumericalColumns, drillDown, finalDistributions,
				AxisHierarchyOrder, PrimaryCategoricalAxes,
				PrimaryMeasureAxes, ref recommendationCount, false, recommendations, input, this, (di, dt, p, im, h) => BarChartHistogramRecommendation.Create(di, dt, p, useBinningMeasureOnYAxis, im, h));
		}

		///<summary>
		/// <inheritdoc cref="BasePlotHeuristics.DistributionPredicate"/>
		///</summary>
		private bool DistributionPredicate(int[] distribution)
		{
			// More than two numerics means at least two Y measures, so column names occupy the
			// color slot (columnNameAxis 0) and it must take no category; otherwise color may take
			// one column.
			if (SelectedColumns.NumericalColumns.Count > 2)
				return distribution[0] == 0;

			return distribution[0] <= 1;
		}

		/// <inheritdoc cref="BasePlotHeuristics.ComputeRank"/>
		protected override BasePlotHeuristics.Rank ComputeRank()
		{
			if (IsNoneCase())
				return Rank.None;

			// A single numeric column with no categories is the classic histogram and ranks
			// highest.
			if (SelectedColumns.TimeColumns.Count + SelectedColumns.CategoricalColumns.Count == 0
			    && SelectedColumns.NumericalColumns.Count == 1)
				return Rank.Medium;

			if (SelectedColumns.NumericalColumns.Count > 10)
				return Rank.Lowest;
			return Rank.Low;
		}

		/// <inheritdoc cref="BasePlotHeuristics.IsNoneCase"/>
		private bool IsNoneCase()
		{
			// Every numeric column must be numeric or TimeSpan and must pass
			// DataColumnCategoryImpliesNumericData; one failing column rules out the whole chart.
			if (SelectedColumns.NumericalColumns.Count == 0 || SelectedColumns.NumericalColumns.Any(dc =>
				(!dc.DataType.IsNumeric && dc.DataType != DataType.TimeSpan) ||
				(!DataColumnCategoryImpliesNumericData(dc))))
				return true;
			// The Y-axis binning mode works only with exactly one numeric column, so the Y measure
			// group is empty in that mode.
			if (useBinningMeasureOnYAxis && SelectedColumns.NumericalColumns.Count > 1)
				return true;

			// More than 4 categorical plus time columns rules the chart out.
			if (SelectedColumns.CategoricalColumns.Count + SelectedColumns.TimeColumns.Count > 4)
			{
				return true;
			}
			if (SelectedColumns.NumericalColumns.Count > 2)
			{
				// unpivoting cannot handle multiple numerical data types
				return DataType.GetUnpivotResultType(SelectedColumns.NumericalColumns.Select(c => c.DataType).ToList()) ==
							 DataType.String;
			}
			return false;
		}

		/// <summary>
		/// Creates a bar chart histogram recommendation.
		/// </summary>
		internal class BarChartHistogramRecommendation : Recommendation
		{
			/// <summary>
			/// When set, the Y axis shows the Sum of the binned X column instead of the Y measure
			/// group.
			/// </summary>
			private readonly bool forceXMeasureOnYAxis;

			public BarChartHistogramRecommendation(DrillDownInfo drillDownInfo, DataTable dataTable,
				ColumnPermutation permutation, bool forceXMeasureOnYAxis, IRecommendationInput input, BasePlotHeuristics heuristics)
				: base(drillDownInfo, dataTable, permutation, input, heuristics)
			{
				this.forceXMeasureOnYAxis = forceXMeasureOnYAxis;
			}

			internal override string SkeletonPath
			{
				get { return "Images/Application/Visualizations/Skeleton_histogram.svg"; }
			}

			public static BarChartHistogramRecommendation Create(DrillDownInfo drillDownInfo, DataTable dataTable, ColumnPermutation permutation, bool forceXMeasureOnYAxis,
				IRecommendationInput input, BasePlotHeuristics heuristics)
			{
				return new BarChartHistogramRecommendation(drillDownInfo, dataTable, permutation, forceXMeasureOnYAxis, input, heuristics);
			}

			protected override IVisualizationAdapter<T> CreateVisualCore<T>(IVisualizationAdapterFactory<T> factory, out string title, out string description)
			{
				var barChart = factory.CreateBarChart(MainDataTable);

				// Multiple measures exist only when the Y group has two or more columns, that is,
				// more than two numerics in total.
				var multipleMeasures = Permutation.MeasurePermutation[MeasureYAxisIndex].Count > 1;
				var categoryExpressions = multipleMeasures
					? GenerateCategoricalPlotExpressionsWithColumnNames(Permutation.CategoricalPermutation, columnNameAxis: 0)
					: GenerateCategoricalPlotExpressions(Permutation.CategoricalPermutation);

				// The first column of the X measure group is the one binned on the X axis.
				var selectedDataColumn = Permutation.MeasurePermutation[MeasureXAxisIndex][MeasureXAxisIndex];
				PlotExpressionParsed measureXPlotExpr;
				// TimeSpan columns need a time-span binning expression; other columns use the
				// continuous binned-column expression.
				if (DataType.TimeSpan == selectedDataColumn.Properties.DataType)
				{
					measureXPlotExpr = GenerateBinByTimeSpanExpression(selectedDataColumn, 20);
				}
				else
				{
					measureXPlotExpr = PlotExpressionParsed.BinnedColumnLevelContinuous(selectedDataColumn.QualifiedName, 10, false);
				}
				
				if (forceXMeasureOnYAxis)
				{
					var measureYPlotExpr = GenerateMeasurePlotExpression(Permutation.MeasurePermutation[MeasureXAxisIndex][MeasureXAxisIndex], "Sum");
					barChart.YAxis.PlotExpression = measureYPlotExpr;
				}
				else
				{
					var measureYPlotExpr = GenerateMeasuresPlotExpression(Permutation.MeasurePermutation[MeasureYAxisIndex], useRowCountIfEmpty: true);
					barChart.YAxis.PlotExpression = measureYPlotExpr;
				}
				barChart.YAxis.AxisMode = AxisMode.Continuous;

				barChart.XAxis.PlotExpression = measureXPlotExpr;

				barChart.ColorAxis.PlotExpression = categoryExpressions[ColorAxisIndex];

				// The trellis setup receives false if any column in either the X or the Y group is
				// not IsNumeric.
				bool areAllMeasureXColumnDataTypesNumeric = Permutation.MeasurePermutation[MeasureXAxisIndex].All(c => c.DataType.IsNumeric);
				bool areAllMeasureYColumnDataTypesNumeric = Permutation.MeasurePermutation[MeasureYAxisIndex].All(c => c.DataType.IsNumeric);
				bool areAllMeasureColumnDataTypesNumeric = areAllMeasureXColumnDataTypesNumeric && areAllMeasureYColumnDataTypesNumeric;
				SetTrellisAxis(barChart.Trellis, barChart.YAxis, categoryExpressions[TrellisAxisIndex], areAllMeasureColumnDataTypesNumeric);

				barChart.AddDefaultReferenceLines();

				// Only a Y axis holding a single row-count expression gets the histogram title
				// naming the binned column. The Sum Y axis and measure Y axes fall back to the
				// shared bar-chart wording.
				if (barChart.YAxis.PlotExpression.IsSingle && barChart.YAxis.PlotExpression.AxisExpressions[0].IsRowCount)
				{
					title = Resources.BarChartHistogramRecommendation_CreateVisualCore_Title;
					description = Localization.FormatInvariant(Resources.BarChartHistogramRecommendation_CreateVisualCore_Description, selectedDataColumn.Name);
				}
				else
				{
					BarChartRecommendation.GetTitleAndDescription(this, barChart, out title, out description);
				}

				return barChart;
			}
		}
	}
}
