using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.PlotHeuristics
{
    /// <summary>
    /// Plot heuristics for the parallel coordinate plot.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class ParallelCoordinatePlotHeuristics : BasePlotHeuristics
    {
        // Hierarchy/permutation indices.
        private const int ColorAxisIndex = 0;
        /// <summary>
        /// Both charts index the categorical expressions with these constants, so color always
        /// takes the first slot and trellis the second.
        /// </summary>
        private const int TrellisAxisIndex = 1;

        // Hierarchy/permutation orders, based on axis precedence.
        private static readonly int[] AxisHierarchyOrder = { TrellisAxisIndex, ColorAxisIndex };

        // Index and permutations are identical.
        private static readonly int[] PrimaryCategoricalAxes = { ColorAxisIndex };

        // No primary measure axes.
        private static readonly int[] PrimaryMeasureAxes = { };

        // Encapsulates the recommendation creator depending on the configuration.
        private readonly bool generateAggregatedPlots;

        /// <summary>
        /// The flag is fixed for the lifetime of the instance, so one heuristics object yields only
        /// aggregated or only non-aggregated plots, never both.
        /// </summary>
        public ParallelCoordinatePlotHeuristics(SelectedColumns columns, bool generateAggregatedPlots) : base(columns)
        {
            this.generateAggregatedPlots = generateAggregatedPlots;
        }

        internal override void CreateRecommendations(DrillDown drillDown, List<Recommendation> recommendations,
            IRecommendationInput input)
        {
            // Passed by ref to the base class, which may advance it as recommendations are made;
            // it always starts from zero for each call.
            int startIndex = 0;

            // We need to create a distribution that we can use when generating the combinations.
            // For aggregated plots we want at least one categorical.
            List<DataColumn> categoricalAndTime = new List<DataColumn>();
            categoricalAndTime.AddRange(SelectedColumns.CategoricalColumns);
            categoricalAndTime.AddRange(SelectedColumns.TimeColumns);

            // Two slots, one per categorical axis (color, trellis). With no categorical or time
            // columns both stay zero, so plots with measures only are produced.
            int[] numberOfCategoricalDistribution = new int[2];
            // we have categorical
            if (categoricalAndTime.Count > 0)
            {
                if(generateAggregatedPlots)
                {
                    // for aggregated plots we should have 1 categorical at minimum
                    numberOfCategoricalDistribution[0] = 1;
                    // With three categoricals this gives {1, 2}: one column on color and the
                    // remaining two for trellis.
                    numberOfCategoricalDistribution[1] = categoricalAndTime.Count - 1;
                }
                else
                {
                    // for non aggregated plots 0 categoricals are allowed but max should be all of them
                    if (categoricalAndTime.Count <= 1)
                    {
                        // for only on categorical as input we should only generate a result with that column
                        numberOfCategoricalDistribution[0] = 0;
                        // Count is 0 or 1 here, so this is {0, 0} or {0, 1}, which means no color
                        // column and at most one trellis column.
                        numberOfCategoricalDistribution[1] = categoricalAndTime.Count;
                    }
                    else
                    {
                        // for more than one categorical input we should generate results with less than all of them. Having all of them is never useful for the parallel coordinate plot
                        numberOfCategoricalDistribution[0] = 1;
                        numberOfCategoricalDistribution[1] = categoricalAndTime.Count - 1;
                    }
                }
            }

            // One measure axis that takes every numerical column at once, since each one becomes
            // its own vertical axis in the plot.
            int[] numberOfMeasuresDistribution = { SelectedColumns.NumericalColumns.Count };
            List<ColumnDistribution> columnDistributions = new List<ColumnDistribution>
            {
                new ColumnDistribution(numberOfCategoricalDistribution, numberOfMeasuresDistribution)
            };

            // The factory reads the flag at the time each recommendation is built, so it picks the
            // same recommendation type for every permutation.
            CreateRecommendationsForEachDistribution(SelectedColumns.DataTable, categoricalAndTime, SelectedColumns.NumericalColumns, drillDown,
                columnDistributions, AxisHierarchyOrder, PrimaryCategoricalAxes, PrimaryMeasureAxes,
                ref startIndex, false, recommendations, input, this,
                (drillDownInfo, dataTable, permutation, input2, heuristics) => generateAggregatedPlots
                    ? (Recommendation)AggregatedParallelCoordinatePlotRecommendation.Create(drillDownInfo, dataTable, permutation, input2, heuristics)
                    : NonAggregatedParallelCoordinatePlotRecommendation.Create(drillDownInfo, dataTable, permutation, input2, heuristics));
        }

        /// <summary>
        /// The checks run in order and the first one that matches decides the rank, so moving them
        /// around changes the results.
        /// </summary>
        protected override Rank ComputeRank()
        {
            // Needs at least 2 numeric columns
            if (SelectedColumns.NumericalColumns.Count < 2)
            {
                // A single numeric column gives one axis with nothing to draw lines to.
                return Rank.None;
            }

            // don't show any parallel coordinate plots when categorics aren't present for creating aggregated versions of the viz
            if (generateAggregatedPlots && (SelectedColumns.CategoricalColumns.Count + SelectedColumns.TimeColumns.Count == 0))
            {
                return Rank.None;
            }

            // don't render too many categoricals
            if ((SelectedColumns.CategoricalColumns.Count + SelectedColumns.TimeColumns.Count)
                > 4)
            {
                // Categorical and time columns are counted together, so 3 categoricals and 2 time
                // columns (5) are rejected.
                return Rank.None;
            }

            // Too many numericals is bad for parallel coordinate plot.
            if (SelectedColumns.NumericalColumns.Count > 20)
            {
                // 21 or more numerical columns still ranks, just at Low, ahead of the row-count
                // and categorical checks.
                return Rank.Low;
            }
            if (SelectedColumns.NumericalColumns.Count >= 3)
            {
                // datasets that have a lot of rows is better aggregated
                // also aggregated plots typically are the most "interesting" since they can show comparsions
                if (generateAggregatedPlots || SelectedColumns.DataTable.RowCount > 50000)
                {
                    // Aggregated plots always stop here when there are 3 to 20 numeric columns, so
                    // the checks below only apply to non-aggregated plots.
                    return Rank.Medium;
                }

                // comparison of measurements between two categoricals is typically
                // what this visualization is the best at doing
                if ((SelectedColumns.CategoricalColumns.Count + SelectedColumns.TimeColumns.Count) > 1)
                {
                    return Rank.Medium;
                }
                // Only reached with at most one categorical or time column and 50000 rows or
                // fewer.
                if (SelectedColumns.NumericalColumns.Count > 4)
                {
                    return Rank.Highest;
                }
                return Rank.High;
            }
            // Only reached with exactly 2 numeric columns.
            if (SelectedColumns.CategoricalColumns.Count + SelectedColumns.TimeColumns.Count <= 2)
            {
                return Rank.Low;
            }

            return Rank.Lowest;
        }

        /// <summary>
        /// The 1000 is always written out, even when the return value is false for aggregated
        /// plots.
        /// </summary>
        protected override bool TryGetPreviewRowCountLimitCore(out int rowCount)
        {
            // Only non aggregated plots limit the number of rows in the preview.
            rowCount = 1000;
            return !generateAggregatedPlots;
        }

        #region Recommendation

        internal class AggregatedParallelCoordinatePlotRecommendation : Recommendation
        {
            public AggregatedParallelCoordinatePlotRecommendation(DrillDownInfo drillDownInfo, DataTable dataTable, ColumnPermutation permutation, IRecommendationInput input,
                    BasePlotHeuristics heuristics)
                    : base(drillDownInfo, dataTable, permutation, input, heuristics)
            {
            }

            public static AggregatedParallelCoordinatePlotRecommendation Create(DrillDownInfo drillDownInfo, DataTable dataTable, ColumnPermutation permutation, IRecommendationInput input,
                    BasePlotHeuristics heuristics)
            {
                return new AggregatedParallelCoordinatePlotRecommendation(drillDownInfo, dataTable, permutation, input, heuristics);
            }

            internal override string SkeletonPath { get { return "Images/Application/Visualizations/Skeleton_parallel_coordinate_plot.svg"; } }

            protected override IVisualizationAdapter<T> CreateVisualCore<T>(IVisualizationAdapterFactory<T> factory, out string title, out string description)
            {
                // Every step below sets properties on this adapter, and the description reads the
                // color expression back from it.
                var adapter = factory.CreateParallelCoordinatePlot(MainDataTable);

                PlotExpressionParsed[] categoricalExpressions = GenerateCategoricalPlotExpressions(Permutation.CategoricalPermutation);

                // The parallel coordinate chart only supports one color axis as of now. Not using multiple even if we have more than one.
                adapter.ColorAxis.PlotExpression = categoricalExpressions[ColorAxisIndex];

                // Line by should always be empty for aggregated plots, but set it to empty anyway.
                adapter.LineByAxis.PlotExpression = PlotExpressionParsed.EmptyCategorical;

                // More col categoricals for trellis.
                SetTrellisAxis(adapter.Trellis, null, categoricalExpressions[TrellisAxisIndex], true);

                // Only slot 0 exists, because the heuristics define exactly one measure axis.
                List<DataColumn> numericalColumns = Permutation.MeasurePermutation[0]; // only one measurement axis

                // Add each numerical column to the chart.
                foreach (var numericalColumn in numericalColumns)
                {
                    // Aggregated columns use the shared measure expression, unlike the raw
                    // continuous column used by the non-aggregated plot.
                    PlotExpressionParsed measurePlotExpression = GenerateMeasurePlotExpression(numericalColumn);

                    adapter.Columns.Add(new ParallelCoordinatePlotColumn(measurePlotExpression));
                }

                title = Resources.AggregatedParallellCoordinatePlotRecommendation_CreateVisualCore_Title;
                // The categories named in the description are the union of the color and trellis
                // expressions, so a column appears at most once.
                description = Resources.AggregatedParallellCoordinatePlotRecommendation_CreateVisualCore_Description_Compare__0__over__1__.FormatInvariant(
                    GetExpressionDescription(GenerateMeasuresPlotExpression(numericalColumns, true)),
                    GetExpressionDescription(adapter.ColorAxis.PlotExpression.AxisExpressions.Union(categoricalExpressions[TrellisAxisIndex].AxisExpressions)));

                return adapter;
            }
        }

        internal class NonAggregatedParallelCoordinatePlotRecommendation : Recommendation
        {
            public NonAggregatedParallelCoordinatePlotRecommendation(DrillDownInfo drillDownInfo, DataTable dataTable, ColumnPermutation permutation, IRecommendationInput input,
                    BasePlotHeuristics heuristics)
                    : base(drillDownInfo, dataTable, permutation, input, heuristics)
            {
            }

            public static NonAggregatedParallelCoordinatePlotRecommendation Create(DrillDownInfo drillDownInfo, DataTable dataTable, ColumnPermutation permutation, IRecommendationInput input,
                    BasePlotHeuristics heuristics)
            {
                return new NonAggregatedParallelCoordinatePlotRecommendation(drillDownInfo, dataTable, permutation, input, heuristics);
            }

            internal override string SkeletonPath { get { return "Images/Application/Visualizations/Skeleton_parallel_coordinate_plot.svg"; } }

            protected override IVisualizationAdapter<T> CreateVisualCore<T>(IVisualizationAdapterFactory<T> factory, out string title, out string description)
            {
                var adapter = factory.CreateParallelCoordinatePlot(MainDataTable);

                PlotExpressionParsed[] categoricalExpressions = GenerateCategoricalPlotExpressions(Permutation.CategoricalPermutation);

                // The parallel coordinate chart only supports one color axis as of now. Not using multiple even if we have more than one.
                adapter.ColorAxis.PlotExpression = categoricalExpressions[ColorAxisIndex];

                // we need to create a rownumber dimension for LineByAxis since none provided will just treat the first
                // column as such and that does not work for our case as the we are dealing with numeric columns,
                // rownumber will guarantee uniqueness
                adapter.LineByAxis.PlotExpression = PlotExpressionParsed.RowNumberCategorical;

                // More col categoricals for trellis.
                SetTrellisAxis(adapter.Trellis, null, categoricalExpressions[TrellisAxisIndex], true);

                List<DataColumn> numericalColumns = Permutation.MeasurePermutation[0]; // only one measurement axis

                // Add each numerical column to the chart.
                foreach (DataColumn numericalColumn in numericalColumns)
                {
                    // This is a raw column reference with no aggregation, so each row keeps its
                    // own value and becomes a line through the axes.
                    PlotExpressionParsed measurePlotExpression = PlotExpressionParsed.ColumnContinuous(new QualifiedName(numericalColumn.Name));

                    adapter.Columns.Add(new ParallelCoordinatePlotColumn(measurePlotExpression));
                }

                // Both plot kinds share this resource on purpose, so the two variants get the same
                // title.
                title = Resources.AggregatedParallellCoordinatePlotRecommendation_CreateVisualCore_Title; // intentionally using same title as for aggregated plot
                // With no trellis column, the "over" description falls back to a form that names
                // only the measures.
                if (categoricalExpressions[TrellisAxisIndex].IsEmpty)
                {
                    description = Resources.NonAggregatedParallellCoordinatePlotRecommendation_Description_CreateVisualCore_Compare__0__.FormatInvariant(
                        GetExpressionDescription(GenerateMeasuresPlotExpression(numericalColumns, true)));
                } else
                {
                    description = Resources.AggregatedParallellCoordinatePlotRecommendation_CreateVisualCore_Description_Compare__0__over__1__.FormatInvariant(
                        GetExpressionDescription(GenerateMeasuresPlotExpression(numericalColumns, true)),
                        GetExpressionDescription(adapter.ColorAxis.PlotExpression.AxisExpressions.Union(categoricalExpressions[TrellisAxisIndex].AxisExpressions)));
                }

                return adapter;
            }
        }

        #endregion Recommendation
    }
}
