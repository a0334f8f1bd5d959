/*
 * Builds bar chart recommendations from the selected columns, choosing between a plain
 * category-based bar chart and one with a time column on the X axis. CreateRecommendations first
 * rejects selections that IsNoneCase rules out. It then filters candidate category distributions
 * with DistributionPredicate, crosses them with a single group holding every numeric column, and
 * hands them to a base-class loop. That loop creates either BarChartRecommendation or the nested
 * BarChartRecommendationWithTime. ComputeRank also consults IsNoneCase and then grades the result
 * by how many numeric columns are selected.
 */
using System;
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
	/// A <see cref="BasePlotHeuristics"/> subclass, encaps5ulates all heuristics and logic for bar chart recommendations
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class BarChartHeuristics : BasePlotHeuristics
	{
		public BarChartHeuristics(SelectedColumns selectedColumns)
			: base(selectedColumns) { }

		internal override void CreateRecommendations(DrillDown drillDown, List<Recommendation> recommendations,
			IRecommendationInput input)
		{
			// Callers must only reach this when IsNoneCase is false, which ComputeRank reports as
			// Rank.None; otherwise this throws instead of returning an empty list.
			if (IsNoneCase())
				throw new InvalidOperationException();
			int recommendationCount = 0;
			// One measure group holding every numeric column, so a recommendation reads all
			// measures from MeasurePermutation[0].
			int[] constants = new int[] { SelectedColumns.NumericalColumns.Count };
			if (SelectedColumns.TimeColumns.Count == 0)
			{
				// Types 0, 1 and 2 match the three category expression slots that
				// BarChartRecommendation reads: X axis, color and trellis.
				int[] categoryTypes = new int[] { 0, 1, 2 };
				List<ColumnDistribution> allDistributions = ColumnDistribution.CrossProduct(
					GenerateAllDistributionsWithEvenDistributionsFirst(BarChartAxes.EmptyDistribution, categoryTypes, SelectedColumns.CategoricalColumns.Count).Where(DistributionPredicate), constants);

				CreateRecommendationsForEachDistribution(
					SelectedColumns.DataTable, SelectedColumns.CategoricalColumns, SelectedColumns.NumericalColumns, drillDown, allDistributions, BarChartAxes.AxesProperties,
					ref recommendationCount, false, recommendations, input, this, BarChartRecommendation.Create);
			}
			else
			{
				// timelikes treated like nominal, draw if we have timelikes and no nominals
				int[] categoryTypes = new int[] { 1, 2 };
				// Only types 1 and 2 are offered, and the column count is one less than
				// categorical plus time. This matches BarChartRecommendationWithTime, which puts a
				// time column on the X axis and reads only category expressions 1 and 2.
				List<ColumnDistribution> allDistributions = ColumnDistribution.CrossProduct(
					GenerateAllDistributionsWithEvenDistributionsFirst(BarChartAxes.EmptyDistribution, categoryTypes, SelectedColumns.CategoricalColumns.Count + SelectedColumns.TimeColumns.Count - 1).Where(DistributionPredicate), constants);
				CreateRecommendationsForEachTimeColumn(
					SelectedColumns, drillDown, allDistributions, BarChartAxes.AxesProperties.AxisHierarchyOrder, ref recommendationCount, recommendations, input, this, BarChartRecommendationWithTime.Create);
			}
		}

		///<summary>
		/// <inheritdoc cref="BasePlotHeuristics.DistributionPredicate"/>
		///</summary>
		private bool DistributionPredicate(int[] distribution)
		{
			bool moreThanOneNumerical = SelectedColumns.NumericalColumns.Count > 1;
			// A distribution with nothing in slot 0 is kept only if there is a time column or more
			// than one numeric column. For example, one numeric, two categoricals and no time
			// column needs distribution[0] of at least 1.
			bool condition1 = SelectedColumns.TimeColumns.Count > 0 || moreThanOneNumerical || distribution[0] > 0;
			// With two or more numerics, slot 1 must stay empty; with at most one, slot 1 may take
			// one column.
			bool condition2 = moreThanOneNumerical ? distribution[1] == 0 : distribution[1] <= 1;

			return condition1 && condition2;
		}

		/// <inheritdoc cref="BasePlotHeuristics.ComputeRank"/>
		protected override BasePlotHeuristics.Rank ComputeRank()
		{
			if (IsNoneCase())
				return Rank.None;

			// 21 or more numerics give Lowest, 11 to 20 give Low, and anything else gives Medium.
			if (SelectedColumns.NumericalColumns.Count > 20)
				return Rank.Lowest;
			if (SelectedColumns.NumericalColumns.Count > 10)
				return Rank.Low;
			return Rank.Medium;
		}

		/// <inheritdoc cref="BasePlotHeuristics.IsNoneCase"/>
		private bool IsNoneCase()
		{
			// Without time columns, up to 7 categoricals are allowed; with time columns,
			// categoricals plus time columns may not exceed 5.
			if (SelectedColumns.TimeColumns.Count == 0)
			{
				if (SelectedColumns.CategoricalColumns.Count > 7)
					return true;
			}
			else if (
					SelectedColumns.CategoricalColumns.Count + SelectedColumns.TimeColumns.Count
					> 5)
			{
				return true;
			}
			if (SelectedColumns.NumericalColumns.Count > 1)
				// unpivoting cannot handle multiple numeric data types
				return
					DataType.GetUnpivotResultType(SelectedColumns.NumericalColumns.Select(c => c.DataType).ToList()) ==
					DataType.String;
			// Reached only with at most one numeric column. A selection with no categorical or
			// time column is rejected, for example a lone numeric column or an empty selection.
			return SelectedColumns.CategoricalColumns.Count + SelectedColumns.TimeColumns.Count == 0 &&
				SelectedColumns.NumericalColumns.Count < 2;
		}
		/// <summary>
		/// Creates a bar chart recommendation with time.
		/// </summary>
		internal class BarChartRecommendationWithTime : Recommendation
		{
			/// <summary>
			/// The time column is kept behind a document handle and read through Node when the
			/// visual and its description are built.
			/// </summary>
			private readonly DocumentNodeHandle<DataColumn> timeColumn;

			public BarChartRecommendationWithTime(DrillDownInfo drillDownInfo, DataTable dataTable,
				ColumnPermutation permutation, DataColumn timeColumn, IRecommendationInput input, BasePlotHeuristics heuristics)
				: base(drillDownInfo, dataTable, permutation, input, heuristics)
			{
				this.timeColumn = new DocumentNodeHandle<DataColumn>(timeColumn);
			}

			internal override string SkeletonPath
			{
				get { return "Images/Application/Visualizations/Skeleton_barchart.svg"; }
			}

			public static BarChartRecommendationWithTime Create(DrillDownInfo drillDownInfo, DataTable dataTable, ColumnPermutation permutation, DataColumn timeColumn,
				IRecommendationInput input, BasePlotHeuristics heuristics)
			{
				return new BarChartRecommendationWithTime(drillDownInfo, dataTable, permutation, timeColumn, input, heuristics);
			}

			protected override IVisualizationAdapter<T> CreateVisualCore<T>(IVisualizationAdapterFactory<T> factory, out string title, out string description)
			{
				var barChart = factory.CreateBarChart(MainDataTable);

				var measurePermutation = Permutation.MeasurePermutation[0];
				// Two or more measures switch on stacking, and the column names are then carried
				// by the color slot (columnNameAxis 1).
				var multipleMeasures = measurePermutation.Count >= 2;
				var measureExpr = GenerateMeasuresPlotExpression(measurePermutation, useRowCountIfEmpty: true);
				var categoryExpressions = multipleMeasures
					? GenerateCategoricalPlotExpressionsWithColumnNames(Permutation.CategoricalPermutation, columnNameAxis: 1)
					: GenerateCategoricalPlotExpressions(Permutation.CategoricalPermutation);
				// The time column becomes the X axis, using the chart's own minimum bin count for
				// time binning.
				var timeExpression = GenerateTimeLikeExpression(timeColumn.Node, barChart.MinNumberOfBinsWhenTimeBinning);

				barChart.StackMode = multipleMeasures ? StackMode.Stack : StackMode.None;

				barChart.YAxis.AxisMode = AxisMode.Continuous;
				barChart.YAxis.PlotExpression = measureExpr;

				barChart.XAxis.PlotExpression = timeExpression;
				barChart.XAxis.CategoryMode = CategoryMode.ShowFilteredRange;

				barChart.ColorAxis.PlotExpression = categoryExpressions[1];

				bool areAllMeasureColumnDataTypesNumeric = Permutation.MeasurePermutation[0].All(c => c.DataType.IsNumeric);
				SetTrellisAxis(barChart.Trellis, barChart.YAxis, categoryExpressions[2], areAllMeasureColumnDataTypesNumeric);

				barChart.AddDefaultReferenceLines();

				title = Resources.BarChartRecommendationWithTime_CreateVisualCore_Title;
				var measureDescription = GetExpressionDescription(measureExpr);
				// The description is chosen by case: several measures give the compare text, an
				// empty measure description gives the distribution text, and otherwise a single
				// measure is shown over the time column.
				if (multipleMeasures)
				{
					description = Localization.FormatInvariant(Resources.BarChartRecommendationWithTime_CreateVisualCore_Description_Compare__0__over__1__,
						measureDescription, timeColumn.Node.Name);
				}
				else if (string.IsNullOrEmpty(measureDescription))
				{
					description = Localization.FormatInvariant(Resources.BarChartRecommendationWithTime_CreateVisualCore_Description_View_distribution_over__0__, timeColumn.Node.Name);
				}
				else
				{
					description = Localization.FormatInvariant(Resources.BarChartRecommendationWithTime_CreateVisualCore_Description_View__0__over__1__, measureDescription, timeColumn.Node.Name);
				}

				return barChart;
			}
		}
	}
}
