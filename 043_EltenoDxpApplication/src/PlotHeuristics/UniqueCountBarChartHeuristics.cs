/*
 * Builds low-ranked bar chart recommendations from categorical-only selections. For each split,
 * some non-hierarchy columns become measures alongside the large group-by columns, and the
 * remaining columns are spread over the bar chart axes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.PlotHeuristics
{
	[DoNotUseOutsideAssembly]
	internal class UniqueCountBarChartHeuristics : BasePlotHeuristics
	{
		public UniqueCountBarChartHeuristics(SelectedColumns selectedColumns)
			: base(selectedColumns)
		{
		}

		internal override void CreateRecommendations(DrillDown drillDown, List<Recommendation> recommendations, IRecommendationInput input)
		{
			// Recommendations are only valid for selections that ComputeRank did not rank as None.
			if (IsNoneCase(SelectedColumns))
			{
				throw new InvalidOperationException();
			}

			List<DataColumn> nameAndColorColumns = new List<DataColumn>();
			List<DataColumn> hierarchyColumns = new List<DataColumn>();

			// Hierarchy columns always stay categorical; only the other small group-by columns can
			// be moved to measures.
			foreach (DataColumn column in SelectedColumns.ColumnsThatGenerateSmallGroupBy)
			{
				if (column.IsHierarchyColumn)
				{
					hierarchyColumns.Add(column);
				}
				else
				{
					nameAndColorColumns.Add(column);
				}
			}

			List<DataColumn> largeGroupByColumns = SelectedColumns.ColumnsThatGenerateLargeGroupBy;
			// With no large group-by columns, at least one small column must become a measure, so
			// the count starts at 1. Otherwise the large columns already supply measures and it
			// starts at 0.
			int minHierarchyColumnCount = largeGroupByColumns.Count <= 0 ? 1 : 0;
			int maximumNumberOfMeasureColumns = nameAndColorColumns.Count;

			int rankedRecommendationCount = 0;
			// Ranking is shown only when the loop runs more than once.
			bool showRankRecommendations = maximumNumberOfMeasureColumns > minHierarchyColumnCount;

			int numberOfDistributions = 0;
			for (int hierarchyColumnCount = minHierarchyColumnCount; hierarchyColumnCount <= maximumNumberOfMeasureColumns; hierarchyColumnCount++)
			{
				List<DataColumn> categoricalColumns = new List<DataColumn>();
				categoricalColumns.AddRange(hierarchyColumns);

				// The last hierarchyColumnCount entries of nameAndColorColumns become measures.
				// For example, with [A, B, C] and a count of 1, A and B stay categorical and C
				// becomes a measure; with a count of 3, all three become measures.
				int numberOfColumnsToSwitchToMeasureColumns = nameAndColorColumns.Count - hierarchyColumnCount;
				categoricalColumns.AddRange(nameAndColorColumns.Take(numberOfColumnsToSwitchToMeasureColumns));

				List<DataColumn> measureColumns = new List<DataColumn>(largeGroupByColumns); // important operation: copy, so that the large group-by columns are not modified
				measureColumns.AddRange(nameAndColorColumns.GetRange(numberOfColumnsToSwitchToMeasureColumns, hierarchyColumnCount)); // hierarchyColumnCount is used to return the second half of the nameAndColorColumns

				int[] hierarchyDistribution = {measureColumns.Count};
				int[] trellisCategoricalUsageCategories = {0, 1, 2};

				IEnumerable<int[]> distributions = GenerateAllDistributionsWithEvenDistributionsFirst(BarChartAxes.EmptyDistribution, trellisCategoricalUsageCategories, categoricalColumns.Count).Where(CreateDistributionPredicate(measureColumns.Count));
				List<ColumnDistribution> columnDistributions = ColumnDistribution.CrossProduct(distributions, hierarchyDistribution);

				// In drill-to-best mode only the first split produces recommendations, but the
				// counter still advances.
				if (drillDown.IsDrillToBest == false || numberOfDistributions == 0)
				{
					CreateRecommendationsForEachDistribution(SelectedColumns.DataTable, categoricalColumns, measureColumns, drillDown, columnDistributions, BarChartAxes.AxesProperties, ref rankedRecommendationCount, showRankRecommendations, recommendations, input, this, BarChartRecommendation.Create);
				}

				numberOfDistributions++;
			}
		}

		protected override Rank ComputeRank()
		{
			if (IsNoneCase(SelectedColumns))
			{
				return Rank.None;
			}

			return Rank.Low;
		}

		protected override bool CanHandleLargeGroupingCore()
		{
			return true;
		}

		/// <summary>
		/// Values 0 and 1 of a distribution are the number of categorical columns on the first two
		/// bar chart axes. With one measure, axis 0 must be non-empty and axis 1 may take at most
		/// one column; with more measures, axis 1 must stay empty.
		/// </summary>
		private static Func<int[], bool> CreateDistributionPredicate(int measureColumnsCount)
		{
			return distribution =>
			{
				bool nonEmptyHeightAxis = measureColumnsCount > 1 || distribution[0] > 0;

				bool barChartEmptyAxis = measureColumnsCount > 1
											  ? distribution[1] == 0
											  : distribution[1] <= 1;
				return nonEmptyHeightAxis && barChartEmptyAxis;
			};
		}

		/// <summary>
		/// Accepts only two to seven categorical columns with no time or numerical columns, at
		/// least one of them non-hierarchy, and no hierarchy column among the large group-by
		/// columns.
		/// </summary>
		private static bool IsNoneCase(SelectedColumns columns)
		{
			if (columns.CategoricalColumns.Count + columns.TimeColumns.Count > 7)
			{
				return true;
			}

			if (columns.ColumnsThatGenerateLargeGroupBy.Any(column => column.IsHierarchyColumn))
			{
				return true;
			}

			if (columns.CategoricalColumns.Count(column => column.IsHierarchyColumn == false) == 0)
			{
				return true;
			}

			if (columns.CategoricalColumns.Count < 2)
			{
				return true;
			}

			// Exclude cases with numericals or time columns selected
			if (columns.TimeColumns.Count > 0 || columns.NumericalColumns.Count > 0)
			{
				return true;
			}

			return false;
		}
	}
}
