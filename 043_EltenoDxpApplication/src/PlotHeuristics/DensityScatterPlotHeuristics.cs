/*
 * Decides whether a density scatter plot fits the selected columns and builds it: two numeric or
 * TimeSpan measures become binned X and Y axes, and up to three categorical or time columns share
 * the trellis. ComputeRank and CreateRecommendations share the IsNoneCase test, so a selection
 * ranked None is also one that makes CreateRecommendations throw. CreateRecommendations hands a
 * single column distribution to the shared base routine, which calls
 * DensityScatterPlotRecommendation.Create per permutation. CreateVisualCore then sets up a scatter
 * plot of tiles colored by row count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System.Diagnostics.CodeAnalysis;

namespace Elteno.Dxp.Application.PlotHeuristics
{
    [DoNotUseOutsideAssembly]
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    internal class DensityScatterPlotHeuristics : BasePlotHeuristics
    {
        /// <summary>
        /// The axis indexes are consts, so these arrays get their values even though the consts are
        /// declared further down. Index 0 means the trellis axis here but the X measure axis below;
        /// they index different permutations.
        /// </summary>
        private static readonly int[] AxisHierarchyOrder = new[] { TrellisAxisIndex };
        private static readonly int[] PrimaryCategoricalAxes = new int[] { };
        private static readonly int[] PrimaryMeasureAxes = new[] { MeasureXAxisIndex, MeasureYAxisIndex };
        private const int TrellisAxisIndex = 0;
        private const int MeasureXAxisIndex = 0;
        private const int MeasureYAxisIndex = 1;

        public DensityScatterPlotHeuristics(SelectedColumns selectedColumns)
           : base(selectedColumns)
        {
        }

        /// <summary>
        /// Precondition: the selection must not be a none case, or InvalidOperationException is
        /// thrown before any recommendation is added.
        /// </summary>
        internal override void CreateRecommendations(DrillDown drillDown, List<Recommendation> recommendations, IRecommendationInput input)
        {
            if (IsNoneCase())
            {
                throw new InvalidOperationException();
            }
            // Categorical and time columns are pooled and all go to the one trellis axis; two
            // categorical plus one time column give a trellis count of 3.
            var axisColumns = new List<DataColumn>();
            axisColumns.AddRange(SelectedColumns.CategoricalColumns);
            axisColumns.AddRange(SelectedColumns.TimeColumns);
            var trellis = new int[] { axisColumns.Count };
            // One column on each of the two measure axes, X and Y.
            int[] hierarchies = new int[] { 1, 1 };
            ColumnDistribution distribution = new ColumnDistribution(trellis, hierarchies);
            List<ColumnDistribution> expectedDistributions = new List<ColumnDistribution>() { distribution };
            // Passed by ref so the shared routine can advance it across the recommendations it
            // numbers.
            var currentRecommendationIndex = 0;
            CreateRecommendationsForEachDistribution(
                SelectedColumns.DataTable,
                axisColumns,
                SelectedColumns.NumericalColumns,
                drillDown,
                expectedDistributions,
                AxisHierarchyOrder,
                PrimaryCategoricalAxes,
                PrimaryMeasureAxes,
                ref currentRecommendationIndex,
                false,
                recommendations,
                input,
                this,
                DensityScatterPlotRecommendation.Create);
        }

		/// <summary>
		/// Two measures with at most one categorical or time column rank High; two or three such
		/// columns rank Medium, e.g. one categorical plus one time column gives 2 &gt; 1.
		/// </summary>
		protected override Rank ComputeRank()
        {
            if (IsNoneCase())
            {
                return Rank.None;
            }
            if (SelectedColumns.CategoricalColumns.Count + SelectedColumns.TimeColumns.Count > 1)
            {
                return Rank.Medium;
            }
            return Rank.High;
        }

        /// <summary>
        /// Each check returns early; false only when all four pass.
        /// </summary>
        private bool IsNoneCase()
        {
            // Exactly two measures, one per axis; one or three numerical columns rule the plot
            // out.
            if (SelectedColumns.NumericalColumns.Count != 2)
            {
                return true;
            }

            // These are the two kinds CreateVisualCore bins: numeric columns with AutoBinNumeric,
            // TimeSpan columns with BinByEvenIntervals.
            if (SelectedColumns.NumericalColumns.Any(dc => !dc.DataType.IsNumeric && dc.DataType != DataType.TimeSpan))
            {
                return true;
            }

            // Columns categorized as Time are rejected as measures even when their data type
            // passed the check above.
            if (SelectedColumns.NumericalColumns.Any(dc => ColumnCategories.GetCategory(dc) == Data.Columns.ColumnCategory.Time))
            {
                return true;
            }

            // Three trellis columns is the largest accepted count.
            if (SelectedColumns.CategoricalColumns.Count + SelectedColumns.TimeColumns.Count > 3)
            {
                return true;
            }

            return false;
        }

        internal class DensityScatterPlotRecommendation : Recommendation
        {

            public DensityScatterPlotRecommendation(DrillDownInfo drillDownInfo, DataTable dataTable, ColumnPermutation permutation, IRecommendationInput input, BasePlotHeuristics heuristics)
                : base(drillDownInfo, dataTable, permutation, input, heuristics)
            {
            }

            public static DensityScatterPlotRecommendation Create(DrillDownInfo drillDownInfo, DataTable dataTable, ColumnPermutation permutation, IRecommendationInput input, BasePlotHeuristics heuristics)
            {
                return new DensityScatterPlotRecommendation(drillDownInfo, dataTable, permutation, input, heuristics);
            }

            internal override string SkeletonPath
            {
                get { return "Images/Application/Visualizations/Skeleton_density_scatter_plot.svg"; }
            }

            protected override IVisualizationAdapter<T> CreateVisualCore<T>(IVisualizationAdapterFactory<T> factory, out string previewTitle, out string previewDescription)
            {
                var scatterPlotAdapter = factory.CreateScatterPlot(MainDataTable);

                var categoricalPlotExpressions = GenerateCategoricalPlotExpressions(Permutation.CategoricalPermutation);
                // Bins per axis: 20 when there is no trellis column, 10 when the plot is split
                // into panels, so each panel gets coarser tiles.
                int noOfBins = categoricalPlotExpressions[0].IsEmpty ? 20 : 10;

                var column0 = Permutation.MeasurePermutation[MeasureXAxisIndex][0];
                // Numeric columns use AutoBinNumeric; the only other case IsNoneCase admits,
                // TimeSpan, uses BinByEvenIntervals.
                var xExpression = PlotExpressionParsed.BinnedColumnLevelContinuousWithMethod(
                    column0.DataType.IsNumeric ? "AutoBinNumeric" : "BinByEvenIntervals",
                    column0.QualifiedName,
                    noOfBins,
                    false,
                    null);

                var column1 = Permutation.MeasurePermutation[MeasureYAxisIndex][0];
                var yExpression = PlotExpressionParsed.BinnedColumnLevelContinuousWithMethod(
                    column1.DataType.IsNumeric ? "AutoBinNumeric" : "BinByEvenIntervals",
                    column1.QualifiedName,
                    noOfBins,
                    false,
                    null);

                scatterPlotAdapter.XAxis.PlotExpression = xExpression;
                scatterPlotAdapter.XAxis.EvaluationMode = AxisEvaluationMode.FilteredData;
                scatterPlotAdapter.YAxis.PlotExpression = yExpression;
                scatterPlotAdapter.YAxis.EvaluationMode = AxisEvaluationMode.FilteredData;
                // With no marker-by expression and row count as color, each tile's color shows how
                // many rows fall into its pair of bins.
                scatterPlotAdapter.MarkerByAxis.PlotExpression = PlotExpressionParsed.EmptyCategorical;
                scatterPlotAdapter.ColorAxis.PlotExpression = PlotExpressionParsed.RowCountContinuous;

                ContinuousColorRule rule = scatterPlotAdapter.ColorAxis.Coloring.GetContinuousColorRule();
                // Only the breakpoint at the minimum value is recolored; with no continuous rule
                // or no such breakpoint the default coloring stays.
                ColorBreakpoint breakPoint = rule?.Breakpoints?.FirstOrDefault(p => p.Value == ConditionValue.MinValue);
                if (breakPoint != null)
                {
                    breakPoint.Color = ColorPalette.DefaultColors[27];
                }
                scatterPlotAdapter.MarkerClass = MarkerClass.Tile;
                // The index 0 expression is empty when there are no categorical or time columns,
                // which is also the 20-bin case.
                SetTrellisAxis(scatterPlotAdapter.Trellis, null, categoricalPlotExpressions[0], true);
                scatterPlotAdapter.AddDefaultReferenceLines();
                previewTitle = Resources.DensityScatterPlotRecommendation_CreateVisualCore_Title;
                // Y comes first: the format's first placeholder takes the Y expression, the second
                // the X expression.
                previewDescription = Localization.FormatInvariant(Resources.DensityScatterPlotRecommendation_CreateVisualCore_View_distribution_of__0__per__1__, GetExpressionDescription(yExpression), GetExpressionDescription(xExpression));
                return scatterPlotAdapter;
            }
        }
    }
}
