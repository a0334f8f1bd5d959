/*
 * Ranks how well a column selection suits a plot type and produces its recommendations. Derived
 * classes supply ComputeRank and CreateRecommendations. The rank is computed once, on first read,
 * and then cached. The capability checks (text columns, selection size, large grouping, long/lat,
 * geometry blobs, images, preview row limit) are internal wrappers over protected virtual Core
 * methods, and derived classes override those to opt in. Static helpers build ColumnConstraints
 * for the categorical and measure columns and hand permutation enumeration to the primary axes;
 * one variant runs that once per time column.
 */
using System.Collections.Generic;
using System.Linq;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.PlotHeuristics
{
	[DoNotUseOutsideAssembly]
	internal abstract class BasePlotHeuristics
	{
		private readonly SelectedColumns columns;
		/// <summary>
		/// NotComputed (-1) only marks the cache as empty. The other members count up from None (0)
		/// to Highest (5).
		/// </summary>
		internal enum Rank
		{
			NotComputed = -1,
			None,
			Lowest,
			Low,
			Medium,
			High,
			Highest
		};
		/// <summary>
		/// Starts at NotComputed, so the first read of RecommendationRank calls ComputeRank. Later
		/// reads return the stored value.
		/// </summary>
		private Rank rank = Rank.NotComputed;

		protected BasePlotHeuristics(SelectedColumns selectedColumns)
		{
			columns = selectedColumns;
		}

		protected SelectedColumns SelectedColumns
		{
			get { return columns; }
		}

		internal Rank RecommendationRank
		{
			get
			{
				if (rank == Rank.NotComputed)
				{
					rank = ComputeRank();
					// If ComputeRank itself answers NotComputed, None is stored instead. Without
					// this the cache would look empty and ComputeRank would run again on every
					// read.
					if (rank == Rank.NotComputed)
					{
						rank = Rank.None;
					}
				}
				return rank;
			}
		}

		internal abstract void CreateRecommendations(DrillDown drillDown, List<Recommendation> recommendations, IRecommendationInput input);

		protected abstract Rank ComputeRank();

		internal bool CanHandleTextColumns()
		{
			return CanHandleTextColumnsCore();
		}

		internal bool CanHandleSelection(SelectedColumns selectedColumns)
		{
			return CanHandleColumnSelectionCore(selectedColumns);
		}

		internal bool CanHandleLargeGrouping()
		{
			return CanHandleLargeGroupingCore();
		}

		internal bool TryGetPreviewRowCountLimit(out int rowCount)
		{
			return TryGetPreviewRowCountLimitCore(out rowCount);
		}

		internal bool CanHandleLongLat()
		{
			return CanHandleLongLatCore();
		}

		internal bool CanHandleGeometryBlobs()
		{
			return CanHandleGeometryBlobsCore();
		}

		internal bool CanHandleImages()
		{
			return CanHandleImagesCore();
		}

		protected internal static bool DataColumnCategoryImpliesNumericData(DataColumn dataColumn)
		{
			return ColumnCategories.CategoryImpliesNumericData(ColumnCategories.GetCategory(dataColumn));
		}

		/// <summary>
		/// A column with no ImplementationColumn counts as exceeding the limit, so this returns
		/// true for it.
		/// </summary>
		protected internal static bool DistinctValueLargerThan(DataColumn dataColumn, int maxCountForDistinctValues)
		{
			return dataColumn.ImplementationColumn == null || dataColumn.ImplementationColumn.DistinctValues.HasCountLargerThan(maxCountForDistinctValues);
		}

		/// <summary>
		/// As with DistinctValueLargerThan, a missing ImplementationColumn makes this return true,
		/// so such a column passes both distinct-count tests.
		/// </summary>
		protected internal static bool DistinctValueLessThan(DataColumn dataColumn, int minCountForDistinctValues)
		{
			return dataColumn.ImplementationColumn == null || dataColumn.ImplementationColumn.DistinctValues.HasCountLessThan(minCountForDistinctValues);
		}

		/// <summary>
		/// The constraints are built against the axis hierarchy order, and the primary axes then
		/// enumerate their permutations. The bool they return is passed through unchanged, and
		/// CreateRecommendationsForEachTimeColumn stops its loop when it is true.
		/// </summary>
		protected static bool CreateRecommendationsForEachDistribution(DataTable dataTable, List<DataColumn> categoricalColumns, List<DataColumn> measureColumns, DrillDown drillDown, List<ColumnDistribution> columnDistributions, AxesProperties axesProperties, ref int plotSubTypeIndex, bool suppressDrillThroughSingleRecommendation, List<Recommendation> recommendations, IRecommendationInput input, BasePlotHeuristics heuristics, CreateRecommendationDelegate createRecommendationDelegate)
		{
			ColumnConstraints constraints = ColumnConstraints.Create(dataTable, categoricalColumns, measureColumns, axesProperties.AxisHierarchyOrder);

			return axesProperties.PrimaryAxes.CreateRecommendationsForEachPrimaryAxesPermutation(dataTable, drillDown, columnDistributions, constraints, ref plotSubTypeIndex, suppressDrillThroughSingleRecommendation, recommendations, input , heuristics, createRecommendationDelegate);
		}

		/// <summary>
		/// Wraps the raw arrays in AxesProperties and PrimaryAxes and calls the overload above.
		/// </summary>
		protected static bool CreateRecommendationsForEachDistribution(DataTable dataTable, List<DataColumn> categoricalColumns, List<DataColumn> measureColumns, DrillDown drillDown, List<ColumnDistribution> columnDistributions, int[] axisHierarchyOrder, int[] primaryCategoricalAxes, int[] primaryMeasureAxes, ref int plotSubTypeIndex, bool suppressDrillThroughSingleRecommendation, List<Recommendation> recommendations, IRecommendationInput input, BasePlotHeuristics heuristics, CreateRecommendationDelegate createRecommendationDelegate)
		{
			return CreateRecommendationsForEachDistribution(dataTable, categoricalColumns, measureColumns, drillDown, columnDistributions, new AxesProperties(axisHierarchyOrder, new PrimaryAxes(primaryCategoricalAxes, primaryMeasureAxes)), ref plotSubTypeIndex, suppressDrillThroughSingleRecommendation, recommendations, input, heuristics, createRecommendationDelegate);
		}

		internal delegate Recommendation CreateRecommendationWithTimeDelegate(DrillDownInfo drillDownInfo, DataTable dataTable, ColumnPermutation axes, DataColumn timeColumn, IRecommendationInput input, BasePlotHeuristics heuristics);
		/// <summary>
		/// Each time column takes its turn as the time axis while the other time columns join the
		/// categorical columns. For example, with categorical C and time columns T0 and T1, pass 0
		/// uses [C, T1] with T0 as the time column and pass 1 uses [C, T0]. The numerical columns
		/// are the measures, and the primary axis arrays are empty.
		/// </summary>
		protected static void CreateRecommendationsForEachTimeColumn(SelectedColumns selectedColumns, DrillDown drillDown, List<ColumnDistribution> distributions, int[] axisHierarchyOrder, ref int plotSubTypeIndex, List<Recommendation> recommendations, IRecommendationInput input, BasePlotHeuristics heuristics, CreateRecommendationWithTimeDelegate createRecommendationWithTimeDelegate)
		{
			// The drill-through single-recommendation suppression flag is set only when there is
			// more than one time column.
			bool suppressDrillThroughSingleRecommendation = selectedColumns.TimeColumns.Count > 1;
			for (int timeIndex = 0; timeIndex < selectedColumns.TimeColumns.Count; timeIndex++)
			{
				DataColumn timeColumn = selectedColumns.TimeColumns[timeIndex];
				List<DataColumn> categoricalColumns = new List<DataColumn>();
				categoricalColumns.AddRange(selectedColumns.CategoricalColumns);
				categoricalColumns.AddRange(selectedColumns.TimeColumns.Where((column, index) => index != timeIndex));

				// timeColumn is declared inside the loop, so each lambda captures the column for
				// its own pass. A true result ends all remaining passes.
				if (CreateRecommendationsForEachDistribution(selectedColumns.DataTable, categoricalColumns, selectedColumns.NumericalColumns, drillDown, distributions, axisHierarchyOrder, new int[0], new int[0], ref plotSubTypeIndex, suppressDrillThroughSingleRecommendation, recommendations, input, heuristics, (drillDownInfo, dt, permutation, input2, heuristics2) => createRecommendationWithTimeDelegate(drillDownInfo, dt, permutation, timeColumn, input, heuristics2)))
				{
					return;
				}
			}
		}

		protected static List<int[]> GenerateAllDistributionsWithEvenDistributionsFirst(int[] axes, int[] axisOrder, int columnCount)
		{
			return ColumnDistribution.GenerateAllDistributionsWithEvenDistributionsFirst(axes, axisOrder, columnCount);
		}

		protected virtual bool CanHandleTextColumnsCore()
		{
			return false;
		}

		/// <summary>
		/// The limits are inclusive. For example, 30 numerical columns pass and 31 fail; 10
		/// categorical, text or time columns pass and 11 fail.
		/// </summary>
		protected virtual bool CanHandleColumnSelectionCore(SelectedColumns selectedColumns)
		{
			// By default reject recommendations for any column selection that has ridiculously high number of categorical or measure columns.
			if (selectedColumns.NumericalColumns.Count > 30 ||
				selectedColumns.CategoricalColumns.Count > 10 ||
				selectedColumns.TextColumns.Count > 10 ||
				selectedColumns.TimeColumns.Count > 10)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// All capability defaults below return false, so a derived class handles these cases only
		/// if it overrides the matching Core method.
		/// </summary>
		protected virtual bool CanHandleLargeGroupingCore()	 { return false; }

		protected virtual bool TryGetPreviewRowCountLimitCore(out int rowCount)
		{
			// With no limit, rowCount is still set to 0 because an out parameter must be assigned.
			rowCount = 0;
			return false;
		}

		protected virtual bool CanHandleLongLatCore() { return false; }

		protected virtual bool CanHandleGeometryBlobsCore() { return false; }

		protected virtual bool CanHandleImagesCore() { return false; }
	}
}
