/*
 * Decides whether scatter plots suit the selected columns and builds the candidates, in either an
 * aggregated mode or a non-aggregated mode in which markers are by row number; the mode is fixed
 * at construction. CreateRecommendations turns the counts of numeric and categorical/time columns
 * into ColumnDistribution entries, which say how many columns go on each measure axis and each
 * category axis. It hands these to the base class, which calls back into one of the two nested
 * Recommendation classes; those classes then place the permuted columns on the scatter plot's
 * axes. IsNoneCase rules out column sets that cannot be used, and ComputeRank scores the rest.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Properties;

namespace Elteno.Dxp.Application.PlotHeuristics
{
    [DoNotUseOutsideAssemblyAttribute]
    internal class ScatterPlotHeuristics : BasePlotHeuristics
    {
        /// <summary>
        /// Picks between the two nested recommendation classes and changes the allowed axes, the
        /// column limits and the preview row cap.
        /// </summary>
        private readonly bool generateAggregatedPlots;

        public ScatterPlotHeuristics(SelectedColumns selectedColumns, bool generateAggregatedPlots)
            : base(selectedColumns)
        {
            this.generateAggregatedPlots = generateAggregatedPlots;
        }

        //Measure axes indices are considered primary, so that small or zero length measure distributions are removed
        //before small category distributions
        const int TrellisAxisIndex = 3;
        /// <summary>
        /// These constants index two separate arrays: categorical distributions have four slots
        /// (marker 0, color 1, shape 2, trellis 3) and measure distributions have three (Y 0, X 1,
        /// size 2), so 1 means color in one array and X in the other.
        /// </summary>
        const int ColorAxisIndex = 1;
        const int MeasureXAxisIndex = 1;
        const int MeasureYAxisIndex = 0;
        const int MarkerAxisIndex = 0;
        const int MeasureSizeAxisIndex = 2;
        const int ShapeAxisIndex = 2;

        /// <summary>
        /// Trellis, color, shape, then marker; passed unchanged to the base class together with the
        /// two arrays below.
        /// </summary>
        private static readonly int[] AxisHierarchyOrder = new[] { TrellisAxisIndex, ColorAxisIndex, ShapeAxisIndex, MarkerAxisIndex };
        /// <summary>
        /// Empty: no category axis is primary, only the X and Y measure axes.
        /// </summary>
        private static readonly int[] PrimaryCategoricalAxes = new int[0];
        private static readonly int[] PrimaryMeasureAxes = { MeasureXAxisIndex, MeasureYAxisIndex };

        /// <summary>
        /// ComputeRank returns Rank.None exactly when IsNoneCase holds, and in that case this
        /// method throws, so callers must not call it for an unranked column set.
        /// </summary>
        internal override void CreateRecommendations(DrillDown drillDown, List<Recommendation> recommendations, IRecommendationInput input)
        {
            if (IsNoneCase())
            {
                throw new System.InvalidOperationException();
            }

            // Time columns are treated as categories, appended after the categorical ones.
            List<DataColumn> categorical = new List<DataColumn>();
            categorical.AddRange(SelectedColumns.CategoricalColumns);
            categorical.AddRange(SelectedColumns.TimeColumns);

            List<ColumnDistribution> distributionPermutations = new List<ColumnDistribution>();

            // Generate the distributions of columns to each axis

            if (SelectedColumns.NumericalColumns.Count == 2)
            {
                // All the permutations in this case will use the two measure columns, so it would be redundant to generate
                // a matrix of all measure distributions.
                int[] measureDistribution = { 1, 1, 0 };

                // Measures go one to Y, one to X and none to size. Aggregated mode may use the
                // marker axis as well, but the filter rejects trellis-only layouts, e.g.
                // {0,0,0,2}; both modes allow at most one column each on marker, color and shape,
                // so {0,2,0,0} is rejected while {1,1,0,0} passes.
                List<int[]> categoricalDistributions;
                if (generateAggregatedPlots)
                {
                    categoricalDistributions = BasePlotHeuristics.GenerateAllDistributionsWithEvenDistributionsFirst(new int[4], new[] { MarkerAxisIndex, ColorAxisIndex, TrellisAxisIndex, ShapeAxisIndex }, categorical.Count)
                        .Where(TrellisIsNotTheOnlyAxisUsedAndOnlyOneColumnOnSomeAxes).ToList();
                }
                else
                {
                    categoricalDistributions = BasePlotHeuristics.GenerateAllDistributionsWithEvenDistributionsFirst(new int[4], new[] { ColorAxisIndex, TrellisAxisIndex, ShapeAxisIndex }, categorical.Count)
                        .Where(OnlyOneColumnOnSomeAxes).ToList();
                }
                // Every categorical layout is paired with the same measure layout.
                distributionPermutations.AddRange(categoricalDistributions.Select(categoricalDistribution => new ColumnDistribution(categoricalDistribution, measureDistribution)));
            }
            else if (SelectedColumns.NumericalColumns.Count > 2)
            {
                // Two families of layouts are made. With 4 numeric columns, the first puts 2 on Y,
                // 1 on X and 1 on size; the second puts 3 on Y, 1 on X and none on size.
                int nonYMeasures = SelectedColumns.NumericalColumns.Count - 2;

                int[] yMeasureDistribution = { nonYMeasures, 1, 1 };
                // Color is left out when Y holds more than one column, because CreateVisualCore
                // then uses color for column names. With 3 numeric columns the first family has 1
                // on Y and keeps color.
                IEnumerable<int[]> categoricalDistributions = DistributeCategoricalColumns(nonYMeasures > 1, categorical.Count);
                distributionPermutations.AddRange(categoricalDistributions.Select(categoricalDistribution => new ColumnDistribution(categoricalDistribution, yMeasureDistribution)));

                int[] plusOneMeasureDistribution = { SelectedColumns.NumericalColumns.Count - 1, 1, 0 };
                int numMeasuresB = SelectedColumns.NumericalColumns.Count - 1;
                // The second family always has at least 2 columns on Y here, so color is always
                // left out.
                IEnumerable<int[]> categoricalDistributionsB = DistributeCategoricalColumns(numMeasuresB > 1, categorical.Count);
                distributionPermutations.AddRange(categoricalDistributionsB.Select(categoricalDistribution => new ColumnDistribution(categoricalDistribution, plusOneMeasureDistribution)));
            }

            // Passed by ref so the base call can update one running value across all
            // distributions.
            int importance = 0;

            CreateRecommendationsForEachDistribution(SelectedColumns.DataTable, categorical,
                SelectedColumns.NumericalColumns, drillDown, distributionPermutations,
                AxisHierarchyOrder, PrimaryCategoricalAxes, PrimaryMeasureAxes, ref importance, false, recommendations, input, this,
                (drillDownInfo, dataTable, permutation, inp, heuristics) =>
                {
                    // Chooses the nested recommendation class by mode for each permutation the
                    // base class produces.
                    if (generateAggregatedPlots)
                    {
                        return AggregatedScatterPlotRecommendation.Create(drillDownInfo, dataTable, permutation, inp, heuristics);
                    }
                    else
                    {
                        return NonAggregatedScatterPlotRecommendation.Create(drillDownInfo, dataTable, permutation, inp, heuristics);
                    }
                });
        }

        /// <summary>
        /// A single column set gets one of five outcomes. With 3 or fewer numeric columns the rank
        /// depends on row count: 30,000 rows gives High, 100,000 gives Medium and exactly 200,000
        /// gives Low. More than 3 numeric columns always gives Lowest.
        /// </summary>
        protected override Rank ComputeRank()
        {
            if (IsNoneCase())
            {
                return Rank.None;
            }

            if (SelectedColumns.NumericalColumns.Count > 3)
            {
                return Rank.Lowest;
            }

            int rowCount = SelectedColumns.DataTable.RowCount;
            if (rowCount < 50_000)
            {
                return Rank.High;
            }

            if (rowCount < 200_000)
            {
                return Rank.Medium;
            }

            return Rank.Low;
        }

        /// <summary>
        /// The limit of 10,000 is always written, but only aggregated mode returns true, so only
        /// aggregated previews are capped.
        /// </summary>
        protected override bool TryGetPreviewRowCountLimitCore(out int rowCount)
        {
            rowCount = 10_000;
            return generateAggregatedPlots;
        }

        private static bool TrellisIsNotTheOnlyAxisUsedAndOnlyOneColumnOnSomeAxes(int[] distribution)
        {
            // At least one of color, marker or shape must hold a column, so trellis is never the
            // only category axis in use.
            return ((distribution[ColorAxisIndex] + distribution[MarkerAxisIndex] + distribution[ShapeAxisIndex]) > 0)
                &&
                (OnlyOneColumnOnSomeAxes(distribution));
        }

        /// <summary>
        /// Marker, color and shape each take at most one column; trellis may take several.
        /// </summary>
        private static bool OnlyOneColumnOnSomeAxes(int[] distribution)
        {
            return distribution[ColorAxisIndex] <= 1 && distribution[ShapeAxisIndex] <= 1 && distribution[MarkerAxisIndex] <= 1;
        }

        /// <summary>
        /// Without color the aggregated layouts are not filtered at all; non-aggregated layouts
        /// never use the marker axis, since markers there are by row number.
        /// </summary>
        private IEnumerable<int[]> DistributeCategoricalColumns(bool doNotUseColor, int columnCount)
        {
            if (generateAggregatedPlots)
            {
                if (doNotUseColor)
                {
                    return BasePlotHeuristics.GenerateAllDistributionsWithEvenDistributionsFirst(new int[4], new[] { MarkerAxisIndex, TrellisAxisIndex, ShapeAxisIndex }, columnCount);
                }
                else
                {
                    return BasePlotHeuristics.GenerateAllDistributionsWithEvenDistributionsFirst(new int[4], new[] { MarkerAxisIndex, ColorAxisIndex, TrellisAxisIndex, ShapeAxisIndex }, columnCount)
                        .Where(TrellisIsNotTheOnlyAxisUsedAndOnlyOneColumnOnSomeAxes);
                }
            }
            else
            {
                if (doNotUseColor)
                {
                    return BasePlotHeuristics.GenerateAllDistributionsWithEvenDistributionsFirst(new int[4], new[] { TrellisAxisIndex, ShapeAxisIndex }, columnCount);
                }
                else
                {
                    return BasePlotHeuristics.GenerateAllDistributionsWithEvenDistributionsFirst(new int[4], new[] { ColorAxisIndex, TrellisAxisIndex, ShapeAxisIndex }, columnCount);
                }
            }
        }

        private bool IsNoneCase()
        {
            // Fewer than two numeric columns leaves nothing to put on X and Y.
            if (SelectedColumns.NumericalColumns.Count < 2)
            {
                return true;
            }


            // In regular scatter plot drill down we only allow up to 5 categorical columns.
            // In agg scatter plot case we only allow max 8 to keep parity with bar chart.
            if (generateAggregatedPlots)
            {
                if (SelectedColumns.CategoricalColumns.Count + SelectedColumns.TimeColumns.Count > 8)
                {
                    return true;
                }
            }
            else
            {
                if (SelectedColumns.CategoricalColumns.Count + SelectedColumns.TimeColumns.Count > 5)
                {
                    return true;
                }
            }

            // More than 20 numeric columns is refused outright.
            if (SelectedColumns.NumericalColumns.Count > 20)
            {
                return true;
            }

            // With 4 to 20 numeric columns the result depends only on whether unpivoting their
            // types yields String; the zero-category check below is not reached in that range.
            if (SelectedColumns.NumericalColumns.Count > 3)
                return DataType.GetUnpivotResultType(SelectedColumns.NumericalColumns.Select(c => c.DataType).ToList()) == DataType.String;

            // In aggregated mode, 2 or 3 numeric columns also need at least one categorical or
            // time column.
            if (generateAggregatedPlots && SelectedColumns.CategoricalColumns.Count + SelectedColumns.TimeColumns.Count == 0)
                return true;

            return false;
        }

        /// <summary>
        /// Aggregated variant: markers come from the marker category slot, and measures use
        /// GenerateMeasuresPlotExpressions.
        /// </summary>
        internal class AggregatedScatterPlotRecommendation : Recommendation
        {
            public AggregatedScatterPlotRecommendation(DrillDownInfo drillDownInfo, DataTable dataTable, ColumnPermutation permutation, IRecommendationInput input, BasePlotHeuristics heuristics)
                : base(drillDownInfo, dataTable, permutation, input, heuristics)
            {
            }

            public static AggregatedScatterPlotRecommendation Create(DrillDownInfo drillDownInfo, DataTable dataTable, ColumnPermutation permutation, IRecommendationInput input, BasePlotHeuristics heuristics)
            {
                return new AggregatedScatterPlotRecommendation(drillDownInfo, dataTable, permutation, input, heuristics);
            }

            internal override string SkeletonPath
            {
                get { return "Images/Application/Visualizations/Skeleton_scatterplot.svg"; }
            }

            protected override IVisualizationAdapter<T> CreateVisualCore<T>(IVisualizationAdapterFactory<T> factory, out string title,
                out string description)
            {
                IScatterPlotAdapter<T> visual = factory.CreateScatterPlot(MainDataTable);

                PlotExpressionParsed[] measuresPlotExpressions = GenerateMeasuresPlotExpressions(Permutation.MeasurePermutation);

                // The measure array follows the Y 0, X 1, size 2 slot order, so X reads slot 1 and
                // Y reads slot 0.
                visual.XAxis.PlotExpression = measuresPlotExpressions[MeasureXAxisIndex];
                visual.YAxis.PlotExpression = measuresPlotExpressions[MeasureYAxisIndex];
                visual.SizeAxis.PlotExpression = measuresPlotExpressions[MeasureSizeAxisIndex];

                PlotExpressionParsed[] categoricalPlotExpressions = GenerateCategoricalPlotExpressions(Permutation.CategoricalPermutation);

                visual.MarkerByAxis.PlotExpression = categoricalPlotExpressions[MarkerAxisIndex];
                // With two or more Y columns, color shows the column names instead of a category;
                // DistributeCategoricalColumns has left the color slot empty for that case.
                if (Permutation.MeasurePermutation[MeasureYAxisIndex].Count >= 2)
                {
                    visual.ColorAxis.PlotExpression = PlotExpressionParsed.ColumnNamesCategorical;
                }
                else
                {
                    visual.ColorAxis.PlotExpression = categoricalPlotExpressions[ColorAxisIndex];
                }
                visual.ShapeAxis.PlotExpression = categoricalPlotExpressions[ShapeAxisIndex];
                // True when every Y column has a numeric data type; used when placing the trellis
                // category.
                bool trellisIsNumericAxis = Permutation.MeasurePermutation[MeasureYAxisIndex].All(c => c.DataType.IsNumeric);
                SetTrellisAxis(visual.Trellis, visual.YAxis, categoricalPlotExpressions[TrellisAxisIndex], trellisIsNumericAxis);

                visual.AddDefaultReferenceLines();

                title = Resources.AggregatedScatterPlotRecommendation_CreateVisualCore_Title;
                // The description names Y, then X, then the marker-by expression.
                description = Resources.AggregatedScatterPlotRecommendation_CreateVisualCore_Description_View__0__vs___1__for__2__.FormatInvariant(
                    GetExpressionDescription(visual.YAxis.PlotExpression),
                    GetExpressionDescription(visual.XAxis.PlotExpression),
                    GetExpressionDescription(visual.MarkerByAxis.PlotExpression));
                return visual;
            }
        }

        /// <summary>
        /// Non-aggregated variant: every row gets its own marker, and measures use
        /// GenerateContinuousNonAggregatingPlotExpressions.
        /// </summary>
        internal class NonAggregatedScatterPlotRecommendation : Recommendation
        {
            public NonAggregatedScatterPlotRecommendation(DrillDownInfo drillDownInfo, DataTable dataTable, ColumnPermutation permutation, IRecommendationInput input, BasePlotHeuristics heuristics)
                : base(drillDownInfo, dataTable, permutation, input, heuristics)
            {
            }

            public static NonAggregatedScatterPlotRecommendation Create(DrillDownInfo drillDownInfo, DataTable dataTable, ColumnPermutation permutation, IRecommendationInput input, BasePlotHeuristics heuristics)
            {
                return new NonAggregatedScatterPlotRecommendation(drillDownInfo, dataTable, permutation, input, heuristics);
            }

            internal override string SkeletonPath
            {
                get { return "Images/Application/Visualizations/Skeleton_scatterplot.svg"; }
            }

            protected override IVisualizationAdapter<T> CreateVisualCore<T>(IVisualizationAdapterFactory<T> factory, out string title,
                out string description)
            {
                IScatterPlotAdapter<T> visual = factory.CreateScatterPlot(MainDataTable);

                PlotExpressionParsed[] measuresPlotExpressions = GenerateContinuousNonAggregatingPlotExpressions(Permutation.MeasurePermutation);

                visual.XAxis.PlotExpression = measuresPlotExpressions[MeasureXAxisIndex];
                visual.YAxis.PlotExpression = measuresPlotExpressions[MeasureYAxisIndex];
                visual.SizeAxis.PlotExpression = measuresPlotExpressions[MeasureSizeAxisIndex];
                // The marker category slot is never read here; markers are by row number instead.
                visual.MarkerByAxis.PlotExpression = PlotExpressionParsed.RowNumberCategorical;

                PlotExpressionParsed[] categoricalPlotExpressions = GenerateCategoricalPlotExpressions(Permutation.CategoricalPermutation);

                // The same rule as in the aggregated class: several Y columns take over the color
                // axis for column names.
                if (Permutation.MeasurePermutation[MeasureYAxisIndex].Count >= 2)
                {
                    visual.ColorAxis.PlotExpression = PlotExpressionParsed.ColumnNamesCategorical;
                }
                else
                {
                    visual.ColorAxis.PlotExpression = categoricalPlotExpressions[ColorAxisIndex];
                }
                visual.ShapeAxis.PlotExpression = categoricalPlotExpressions[ShapeAxisIndex];
                bool trellisIsNumericAxis = Permutation.MeasurePermutation[MeasureYAxisIndex].All(c => c.DataType.IsNumeric);
                SetTrellisAxis(visual.Trellis, visual.YAxis, categoricalPlotExpressions[TrellisAxisIndex], trellisIsNumericAxis);

                visual.AddDefaultReferenceLines();

                // Uses the aggregated title resource; only the description differs between the two
                // classes.
                title = Resources.AggregatedScatterPlotRecommendation_CreateVisualCore_Title;
                // Uses the first column name from the Y and X expressions; it is null when an
                // expression has none.
                description = Resources.NonAggregatedScatterPlotRecommendation_CreateVisualCore_Description_View__0__vs___1__.FormatInvariant(
                    visual.YAxis.PlotExpression.AxisExpressions.FirstOrDefault()?.FirstColumnNameQualified?.Name,
                    visual.XAxis.PlotExpression.AxisExpressions.FirstOrDefault()?.FirstColumnNameQualified?.Name);
                return visual;
            }
        }
    }
}
