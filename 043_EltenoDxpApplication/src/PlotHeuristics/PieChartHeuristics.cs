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
    /// Plot heuristics for the pie chart.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class PieChartHeuristics : BasePlotHeuristics
    {
        // Hierarchy/permutation indices and orders, based on axis precedence.
        private const int ColorAxisIndex = 0;
        private const int TrellisAxisIndex = 1;
        /// <summary>
        /// This is 0, the same value as ColorAxisIndex, but it indexes the measure permutation, not
        /// the categorical one.
        /// </summary>
        private const int SectorSizeAxisIndex = 0;
        private static readonly int[] AxisHierarchyOrder = { TrellisAxisIndex, ColorAxisIndex };

        // Index and permutations are identical.
        private static readonly int[] PrimaryCategoricalAxes = { ColorAxisIndex };
        private static readonly int[] PrimaryMeasureAxes = { SectorSizeAxisIndex };

        public PieChartHeuristics(SelectedColumns selectedColumns)
            : base(selectedColumns)
        {
        }

        internal override void CreateRecommendations(DrillDown drillDown, List<Recommendation> recommendations, IRecommendationInput input)
        {
            int startIndex = 0;

            // Callers should check ComputeRank before this method, because the inputs it rejects
            // below throw instead of returning nothing.
            List<DataColumn> categoricalAndTime = new List<DataColumn>(SelectedColumns.CategoricalColumns);
            categoricalAndTime.AddRange(SelectedColumns.TimeColumns);

            int categoricalAndTimeCount = categoricalAndTime.Count;
            int[] numberOfCategoricalDistribution;

            if (categoricalAndTimeCount == 0)
            {
                // Show warning or it will just not show any pie charts at all.
                throw new InvalidOperationException("Pie chart with no categorical columns is not valid.");
            }

            if (SelectedColumns.NumericalColumns.Count > 1)
            {
                // Show warning or it will just not show any pie charts at all.
                throw new InvalidOperationException("Pie chart with more than one measure is not valid.");
            }

            // We only want the measurement axis with exactly one measurement, therefore no distribution on this axis,
            // since there should only be one.
            // only one or more categotical columns here since we have to group by at least one categorical
            numberOfCategoricalDistribution = new[] { 1, categoricalAndTimeCount - 1 };

            // This is {0} or {1}, since more than one numerical column threw above.
            int[] numberOfMeasuresDistribution = { SelectedColumns.NumericalColumns.Count };

            List<ColumnDistribution> columnDistributions = new List<ColumnDistribution>();
            ColumnDistribution distribution = new ColumnDistribution(numberOfCategoricalDistribution, numberOfMeasuresDistribution);
            columnDistributions.Add(distribution);

            CreateRecommendationsForEachDistribution(SelectedColumns.DataTable, categoricalAndTime, SelectedColumns.NumericalColumns, drillDown,
                    columnDistributions, AxisHierarchyOrder, PrimaryCategoricalAxes, PrimaryMeasureAxes,
                    ref startIndex, false, recommendations, input, this, PieChartRecommendation.Create);
        }

        protected override Rank ComputeRank()
        {
            // no categoricals present or no measurements which is bad for a pie chart
            List<DataColumn> categoricalAndTime = new List<DataColumn>();
            categoricalAndTime.AddRange(SelectedColumns.CategoricalColumns);
            categoricalAndTime.AddRange(SelectedColumns.TimeColumns);

            if (categoricalAndTime.Count == 0)
            {
                return Rank.None;
            }

            // only one measurement supported per pie chart
            if (SelectedColumns.NumericalColumns.Count > 1)
            {
                return Rank.None;
            }

            // style guide says pie chart should have 3-7 categories. 10 is starting point for ignoring it.
            // if we have too many unique values in one column we have a problem
            // so we also compare to one as we want at least two categories
            int distinctValueLimit = 10;
            // A limit of at most 4 categorical plus time columns, checked before the
            // distinct-value scans run over each column.
            if (categoricalAndTime.Count > 4)
            {
                return Rank.None;
            }
            // If any one column has more than 10 distinct values, the whole selection is rejected.
            if (categoricalAndTime.Any(delegate (DataColumn dc) { return DistinctValueLargerThan(dc, distinctValueLimit); }))
            {
                return Rank.None;
            }
            // All columns having a single value is rejected, but one varying column among constant
            // ones passes.
            if (categoricalAndTime.All(dc => DistinctValueLessThan(dc, 2)))
            {
                return Rank.None;
            }

            // only positive measurements are valid, negative measurements are impossible, if the column is empty it avoids this check
            if (SelectedColumns.NumericalColumns.Count == 1 && SelectedColumns.NumericalColumns[0].ImplementationColumn.FindMinNumericValue(null).ValidValue < 0.0)
            {
                return Rank.None;
            }

            // This visualization should never be the best according to heuristics
            // however it is a valid choice for some scenarios so we want it to score at least medium
            return Rank.Medium;
        }

        #region Recommendation

        internal class PieChartRecommendation : Recommendation
        {
            public PieChartRecommendation(DrillDownInfo drillDownInfo, DataTable dataTable, ColumnPermutation permutation, IRecommendationInput input,
                    BasePlotHeuristics heuristics)
                    : base(drillDownInfo, dataTable, permutation, input, heuristics)
            {
            }

            public static PieChartRecommendation Create(DrillDownInfo drillDownInfo, DataTable dataTable, ColumnPermutation permutation, IRecommendationInput input,
                    BasePlotHeuristics heuristics)
            {
                return new PieChartRecommendation(drillDownInfo, dataTable, permutation, input, heuristics);
            }

            internal override string SkeletonPath { get { return "Images/Application/Visualizations/Skeleton_piechart.svg"; } }

            protected override IVisualizationAdapter<T> CreateVisualCore<T>(IVisualizationAdapterFactory<T> factory, out string title, out string description)
            {
                var adapter = factory.CreatePieChart(MainDataTable);

                // Get plot expressions.
                List<DataColumn> measurements = Permutation.MeasurePermutation[0];
                // With no measure column the expression may describe as empty, and the description
                // below handles that.
                PlotExpressionParsed sectorSizePlotExpression = GenerateMeasuresPlotExpression(measurements, true);

                PlotExpressionParsed[] categoricalExpressions = GenerateCategoricalPlotExpressions(Permutation.CategoricalPermutation);

                // Use plot expressions.
                adapter.SectorSizeAxis.PlotExpression = sectorSizePlotExpression;
                adapter.ColorAxis.PlotExpression = categoricalExpressions[ColorAxisIndex];

                SetTrellisAxis(adapter.Trellis, null, categoricalExpressions[TrellisAxisIndex], true);

                title = Resources.PieChartRecommendation_CreateVisualCore_Title;
                string sectorSizeExpressionDescription = GetExpressionDescription(adapter.SectorSizeAxis.PlotExpression);
                // An empty measure description switches the text to the "distribution of" form,
                // which has only one placeholder.
                if (string.IsNullOrEmpty(sectorSizeExpressionDescription))
                {
                    description = Resources.PieChartRecommendation_CreateVisualCore_Description_View_distribution_of__0__.FormatInvariant(
                        GetExpressionDescription(adapter.ColorAxis.PlotExpression.AxisExpressions.Union(categoricalExpressions[TrellisAxisIndex].AxisExpressions)));
                }
                else
                {
                    description = Resources.PieChartRecommendation_CreateVisualCore_Description_Compare__0__per__1__.FormatInvariant(
                        sectorSizeExpressionDescription,
                        GetExpressionDescription(adapter.ColorAxis.PlotExpression.AxisExpressions.Union(categoricalExpressions[TrellisAxisIndex].AxisExpressions)));
                }

                return adapter;
            }
        }

        #endregion Recommendation
    }
}
