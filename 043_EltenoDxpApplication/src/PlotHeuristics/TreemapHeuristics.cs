/*
 * Builds treemap recommendations. All selected categorical and time columns go on one hierarchy
 * axis, and at most two numerical columns become size and color measures. ComputeRank calls
 * IsNoneCase, which rejects unsuitable selections and also fills measureColumnsValidForSizeAxis
 * with the columns that may size rectangles. CreateRecommendations then reads that field to decide
 * how the measures are spread over size and color, and hands the same list to each
 * TreemapRecommendation. A TreemapRecommendation turns a column permutation into treemap axis
 * expressions, an optional coloring rule, a title and a description.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Properties = Elteno.Dxp.Application.Properties;

namespace Elteno.Dxp.Application.PlotHeuristics
{
	[DoNotUseOutsideAssembly]
	internal class TreemapHeuristics : BasePlotHeuristics
	{
		/// <summary>
		/// Slot of the size axis in measure distributions and in MeasurePermutation.
		/// HierarchyAxisIndex shares the value 0 and is used both for the categorical permutation
		/// and, in CreateVisualCore, against MeasurePermutation.
		/// </summary>
		private const int SizeAxisIndex = 0;
		private const int ColorAxisIndex = 1;
		private const int HierarchyAxisIndex = 0;
		/// <summary>
		/// Separates hierarchy levels when the hierarchy expression is turned into description
		/// text.
		/// </summary>
		private const string HierarchyDelimiter = " ≫ ";
		/// <summary>
		/// Assigned only by IsNoneCase, which runs from ComputeRank. It is read in
		/// GenerateMeasureDistributionAndMeasureColumns and in the recommendation factory, so
		/// ComputeRank has to run before CreateRecommendations.
		/// </summary>
		private List<DataColumn> measureColumnsValidForSizeAxis;

		private static readonly int[] AxisHierarchyOrder = { HierarchyAxisIndex };

		/// <summary>
		/// No categorical axis is primary; the size axis is the only primary measure axis.
		/// </summary>
		private static readonly int[] PrimaryCategoricalAxes = { };

		private static readonly int[] PrimaryMeasureAxes = { SizeAxisIndex };

		public TreemapHeuristics(SelectedColumns selectedColumns)
			: base(selectedColumns)
		{
		}

		protected override Rank ComputeRank()
		{
			if (IsNoneCase(SelectedColumns, out measureColumnsValidForSizeAxis))
			{
				return Rank.None;
			}

			// Counts every selected column. For example, two categorical, one time and one
			// numerical column give 4, so the rank is High; one categorical and two numerical
			// columns give 3, so it is Medium.
			int columnCount = SelectedColumns.TimeColumns.Count + SelectedColumns.CategoricalColumns.Count + SelectedColumns.NumericalColumns.Count;

			return columnCount > 3 ? Rank.High : Rank.Medium;
		}

		internal override void CreateRecommendations(DrillDown drillDown, List<Recommendation> recommendations, IRecommendationInput input)
		{
			int rankedRecommendationCount = 0;

			// Time columns are treated as categorical, so both kinds can feed the hierarchy.
			List<DataColumn> categoricalColumns = new List<DataColumn>();
			categoricalColumns.AddRange(SelectedColumns.CategoricalColumns);
			categoricalColumns.AddRange(SelectedColumns.TimeColumns);

			// A single hierarchy axis takes every categorical and time column; for example, three
			// columns give { 3 }.
			int[] axisHierarchyDistribution = { categoricalColumns.Count };
			List<DataColumn> measureColumns;
			int[] measureDistribution = GenerateMeasureDistributionAndMeasureColumns(out measureColumns);

			List<ColumnDistribution> hierarchyDistributions = new List<ColumnDistribution> { new ColumnDistribution(axisHierarchyDistribution, measureDistribution) };
			// The factory lambda ignores its own heuristics argument and passes this instance plus
			// the size-axis list set by ComputeRank.
			CreateRecommendationsForEachDistribution(SelectedColumns.DataTable, categoricalColumns, measureColumns, drillDown, hierarchyDistributions, AxisHierarchyOrder, PrimaryCategoricalAxes, PrimaryMeasureAxes, ref rankedRecommendationCount, false, recommendations, input, this, (drillDownInfo, dataTable, permutation, input2, heuristics) => TreemapRecommendation.Create(drillDownInfo, dataTable, permutation, measureColumnsValidForSizeAxis, input2, this));
		}

		/// <summary>
		/// Returns true when no treemap fits. In every path it also sets the list of columns that
		/// may size the rectangles, which is empty whenever the result is true.
		/// </summary>
		private static bool IsNoneCase(SelectedColumns selectedColumns, out List<DataColumn> measureColumnsValidForSizeAxis)
		{
			// Rejects non-numeric measures other than TimeSpan, more than two measures, or no
			// column to build the hierarchy from.
			if (selectedColumns.NumericalColumns.Any(column => column.DataType.IsNumeric == false && column.DataType != DataType.TimeSpan) ||
				selectedColumns.NumericalColumns.Count > 2 ||
				selectedColumns.CategoricalColumns.Count + selectedColumns.TimeColumns.Count == 0)
			{
				measureColumnsValidForSizeAxis = new List<DataColumn>();
				return true;
			}

			if (selectedColumns.CategoricalColumns.Count + selectedColumns.TimeColumns.Count > 8)
			{
				measureColumnsValidForSizeAxis = new List<DataColumn>();
				return true;
			}

			// When any measure has a negative minimum, only the columns that
			// TryGetMeasureColumnsWithOnlyPositiveGroupingValues returns may be used for size. If
			// that call fails, the case is rejected.
			if (selectedColumns.NumericalColumns.Any(col => col.ImplementationColumn.FindMinNumericValue(null).ValidValue < 0))
			{
				List<DataColumn> potentialMeasureColumns;
				if (Recommendation.TryGetMeasureColumnsWithOnlyPositiveGroupingValues(selectedColumns, out potentialMeasureColumns))
				{
					measureColumnsValidForSizeAxis = potentialMeasureColumns;
					return false;
				}
				
				measureColumnsValidForSizeAxis = new List<DataColumn>();
				return true;
			}

			// With no negative minimum, every numerical column may size the rectangles.
			measureColumnsValidForSizeAxis = selectedColumns.NumericalColumns;
			return false;
		}

		/// <summary>
		/// The returned array holds the number of measure columns on the size axis and on the color
		/// axis, in that order. The axis constants are used here for their values 1 and 0.
		/// </summary>
		private int[] GenerateMeasureDistributionAndMeasureColumns(out List<DataColumn> measureColumns)
		{
			int[] distribution;

			if (this.SelectedColumns.NumericalColumns.Count == 0)
			{
				measureColumns = this.SelectedColumns.NumericalColumns;
				// No measures gives { 0, 0 }, and CreateVisualCore then uses the row count on both
				// axes.
				distribution = new[] { 0, 0 };
			}
			else if (this.SelectedColumns.NumericalColumns.Count == 1 && measureColumnsValidForSizeAxis.Count == 1)
			{
				measureColumns = measureColumnsValidForSizeAxis;
				// One valid measure gives { 1, 0 }: the column goes on size and CreateVisualCore
				// reuses it for color.
				distribution = new[] { ColorAxisIndex, SizeAxisIndex };
			}
			else if (this.SelectedColumns.NumericalColumns.Count == 2 && measureColumnsValidForSizeAxis.Count == 2)
			{
				measureColumns = this.SelectedColumns.NumericalColumns;
				// Two valid measures give { 1, 1 }: one goes on size and one on color.
				distribution = new[] { ColorAxisIndex, ColorAxisIndex };
			}
			else if (this.SelectedColumns.NumericalColumns.Count == 2 && measureColumnsValidForSizeAxis.Count == 1)
			{
				// Two measures with only one valid for size: only the other column is permuted,
				// with { 0, 1 } putting it on color. The size column is taken from
				// columnsReservedForSizeAxis in CreateVisualCore.
				measureColumns = this.SelectedColumns.NumericalColumns.Where(c => c.Equals(measureColumnsValidForSizeAxis[0]) == false).ToList();
				distribution = new[] { SizeAxisIndex, ColorAxisIndex };
			}
			else
			{
				// Reached by any other mix of counts, for example two numerical columns with no
				// valid size column.
				throw new InvalidOperationException();
			}

			return distribution;
		}

		internal class TreemapRecommendation : Recommendation
		{
			private readonly List<DocumentNodeHandle<DataColumn>> columnsReservedForSizeAxis;

			public TreemapRecommendation(DrillDownInfo drillDownInfo, DataTable dataTable, ColumnPermutation permutation, List<DataColumn> columnsReservedForSizeAxis, IRecommendationInput input, BasePlotHeuristics heuristics)
				: base(drillDownInfo, dataTable, permutation, input, heuristics)
			{
				// Stores document node handles instead of the columns; CreateVisualCore reads a
				// column back through Node.
				this.columnsReservedForSizeAxis = columnsReservedForSizeAxis.ConvertAll(column => new DocumentNodeHandle<DataColumn>(column));
			}

			public static TreemapRecommendation Create(DrillDownInfo drillDownInfo, DataTable dataTable, ColumnPermutation permutation, List<DataColumn> columnsReservedForSizeAxis, IRecommendationInput input, BasePlotHeuristics heuristics)
			{
				return new TreemapRecommendation(drillDownInfo, dataTable, permutation, columnsReservedForSizeAxis, input, heuristics);
			}

			internal override string SkeletonPath
			{
				get
				{
					return "Images/Application/Visualizations/Skeleton_treemap.svg";
				}
			}

			/// <summary>
			/// Chooses size and color expressions from how many measures sit in permutation slots 0
			/// and 1. If no branch matches, this method assigns no size or color expression.
			/// </summary>
			protected override IVisualizationAdapter<T> CreateVisualCore<T>(IVisualizationAdapterFactory<T> factory, out string title, out string description)
			{
				ITreemapAdapter<T> treemap = factory.CreateTreemap(MainDataTable);

				// Slot 0 is tested through HierarchyAxisIndex, which has the same value as
				// SizeAxisIndex. With no measures, the rectangles are sized and colored by row
				// count.
				if (Permutation.MeasurePermutation[HierarchyAxisIndex].Count == 0 && Permutation.MeasurePermutation[ColorAxisIndex].Count == 0)
				{
					treemap.SizeAxis.PlotExpression = PlotExpressionParsed.RowCountContinuous;
					treemap.ColorAxis.PlotExpression = PlotExpressionParsed.RowCountContinuous;
				}
				else if (Permutation.MeasurePermutation[HierarchyAxisIndex].Count == 1 && Permutation.MeasurePermutation[ColorAxisIndex].Count == 0)
				{
					// With one size measure, the same expression drives both size and color.
					PlotExpressionParsed expression = GenerateMeasurePlotExpression(this.Permutation.MeasurePermutation[SizeAxisIndex].First(), null);

					treemap.SizeAxis.PlotExpression = expression;
					treemap.ColorAxis.PlotExpression = expression;
				}
				else if (Permutation.MeasurePermutation[HierarchyAxisIndex].Count == 1 && Permutation.MeasurePermutation[ColorAxisIndex].Count == 1)
				{
					PlotExpressionParsed sizeExpression = GenerateMeasurePlotExpression(this.Permutation.MeasurePermutation[SizeAxisIndex].First(), null);
					PlotExpressionParsed colorExpression = GenerateMeasurePlotExpression(this.Permutation.MeasurePermutation[ColorAxisIndex].First(), null);

					treemap.SizeAxis.PlotExpression = sizeExpression;
					treemap.ColorAxis.PlotExpression = colorExpression;
				}
				else if (Permutation.MeasurePermutation[HierarchyAxisIndex].Count == 0 && Permutation.MeasurePermutation[ColorAxisIndex].Count == 1 && columnsReservedForSizeAxis.Count == 1)
				{
					// The size measure comes from the reserved column, not from the permutation.
					PlotExpressionParsed sizeExpression = GenerateMeasurePlotExpression(this.columnsReservedForSizeAxis[0].Node, null);
					PlotExpressionParsed colorExpression = GenerateMeasurePlotExpression(this.Permutation.MeasurePermutation[ColorAxisIndex].First(), null);

					treemap.SizeAxis.PlotExpression = sizeExpression;
					treemap.ColorAxis.PlotExpression = colorExpression;

					// Replaces the coloring with a continuous rule that has Max, 0 and Min
					// breakpoints. The If expressions keep the outer breakpoints strictly on each
					// side of 0: for example, if every color value is positive, Min falls back to
					// -0.001, so 0 still lies between Min and Max.
					treemap.ColorAxis.Coloring.Clear();
					var rule = treemap.ColorAxis.Coloring.AddContinuousColorRule();
					rule.Breakpoints.Add(Visuals.ConditionalColoring.ConditionValue.CreateExpression("If(Max([Axis.Color]) > 0, Max([Axis.Color]), 0.001)"), System.Drawing.Color.FromArgb(255, 65, 197, 114)).ManualDisplayName = "Max";
					rule.Breakpoints.Add(Visuals.ConditionalColoring.ConditionValue.CreateLiteral(0), System.Drawing.Color.FromArgb(255, 201, 201, 201));
					rule.Breakpoints.Add(Visuals.ConditionalColoring.ConditionValue.CreateExpression("If(Min([Axis.Color]) < 0, Min([Axis.Color]), -0.001)"), System.Drawing.Color.FromArgb(255, 240, 80, 80)).ManualDisplayName = "Min";
				}

				// The hierarchy always comes from categorical permutation slot 0, whichever
				// measure branch ran above.
				treemap.HierarchyAxis.PlotExpression = GenerateCategoricalPlotExpression(this.Permutation.CategoricalPermutation[HierarchyAxisIndex], false);

				title = Properties.Resources.TreemapRecommendation_CreateVisualCore_Title;

				// A lone row-count size expression gets the distribution wording; any other size
				// expression gets the wording of size per hierarchy.
				if (treemap.SizeAxis.PlotExpression.IsSingle && treemap.SizeAxis.PlotExpression.AxisExpressions[HierarchyAxisIndex].IsRowCount)
				{
					description = Localization.FormatInvariant(Properties.Resources.TreemapRecommendation_CreateVisualCore_Description_View_distibution_of__0__, GetExpressionDescription(treemap.HierarchyAxis.PlotExpression, HierarchyDelimiter));
				}
				else
				{
					description = Localization.FormatInvariant(Properties.Resources.TreemapRecommendation_CreateVisualCore_Description_View__0__per__1__, GetExpressionDescription(treemap.SizeAxis.PlotExpression, null), GetExpressionDescription(treemap.HierarchyAxis.PlotExpression, HierarchyDelimiter));
				}

				return treemap;
			}
		}
	}
}
