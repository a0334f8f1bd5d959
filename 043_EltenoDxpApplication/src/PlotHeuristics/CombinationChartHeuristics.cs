/*
 * Ranks and builds combination chart recommendations that put a time column on the X axis, show
 * the numerical columns as line series plus one bar series, and can place categorical columns on
 * the trellis. IsNoneCase drives both entry points: ComputeRank returns None or High from it, and
 * CreateRecommendations throws when it holds. CreateRecommendations crosses the categorical
 * distributions with a fixed line/bar measure split. It then hands them, with the Create factory,
 * to the shared per-time-column routine. Each CombinationChartRecommendation later configures the
 * chart adapter in CreateVisualCore.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.PlotHeuristics
{
    /// <summary>
    /// A combination chart creation heuristics.    
    /// </summary>
    [DoNotUseOutsideAssembly]
    [SuppressMessage("Microsoft.Design", "CA1005", Justification = "Will be removed in future release.")]
    internal class CombinationChartHeuristics : BasePlotHeuristics
    {
        /// <summary>
        /// There is one slot per categorical axis (index 0 is the X axis, index 1 the trellis
        /// axis), and both start at zero as the seed for distribution generation.
        /// </summary>
        public static readonly int[] EmptyDistribution = new int[2];
        public static readonly int[] AxisHierarchyOrder = new[] { 1, 0 };
        public static readonly int[] PrimaryCategoricalAxes = new[] { 0 };
        public static readonly int[] PrimaryMeasureAxes = new[] { 0, 1 };
        public static readonly AxesProperties AxesProperties = new AxesProperties(AxisHierarchyOrder, new PrimaryAxes(PrimaryCategoricalAxes, PrimaryMeasureAxes));
        /// <summary>
        /// Measure axis 0 holds the line series and axis 1 the bar series. CreateVisualCore appends
        /// axis 1 after axis 0 and marks the last expression as Bar.
        /// </summary>
        public const int MeasureLineYAxisIndex = 0;
        public const int MeasureBarYAxisIndex = 1;
        public const int TrellisAxisIndex = 1;
        public const int XAxisIndex = 0;


        /// <summary>
        /// Constructs an instance.
        /// </summary>
        /// <param name="selectedColumns">Columns to base the recommendations on</param>
        public CombinationChartHeuristics(SelectedColumns selectedColumns) : base(selectedColumns)
        {
        }

        /// <summary>
        /// Creates a list of recommendations.
        /// </summary>
        /// <param name="drillDown">DrillDown object</param>
        /// <param name="recommendations">List of current recommendations</param>
        /// <param name="input">List of input options</param>
        internal override void CreateRecommendations(DrillDown drillDown, List<Recommendation> recommendations, IRecommendationInput input)
        {
            if (IsNoneCase())
            {
                // Recommendations may only be requested when ComputeRank is not None, because the
                // same test drives both.
                throw new InvalidOperationException();
            }

            int numberOfRecommendations = 0;

            // All but one numerical column go to the line axis and exactly one goes to the bar
            // axis; for example, 3 numerical columns give {2, 1}. IsNoneCase requires at least 2
            // numerical columns, so the first entry is at least 1.
            var measureDistributions = new[] { SelectedColumns.NumericalColumns.Count - 1, 1 }; 

            // Only axis 1 is offered to the generator. One column is subtracted because each
            // recommendation receives a time column separately for the X axis; for example, 1 time
            // and 1 categorical column leave 1 column to distribute.
            var distributions = GenerateAllDistributionsWithEvenDistributionsFirst(EmptyDistribution, new[] { 1 }, SelectedColumns.CategoricalColumns.Count + SelectedColumns.TimeColumns.Count - 1);

            var distributionsWithMeasureDistributions = ColumnDistribution.CrossProduct(distributions, measureDistributions);
            CreateRecommendationsForEachTimeColumn(SelectedColumns, drillDown, distributionsWithMeasureDistributions, AxesProperties.AxisHierarchyOrder, ref numberOfRecommendations, recommendations, input, this, CombinationChartRecommendation.Create);
        }

        /// <summary>
        /// Gets rank of this heuristics.
        /// </summary>
        /// <returns>The rank</returns>
        protected override Rank ComputeRank()
        { 
            if (IsNoneCase())
            {
                return Rank.None;
            }
            return Rank.High;

        }

        /// <summary>
        /// Returns true when no recommendation can be made. That is the case with no time column,
        /// with more than 3 categorical plus time columns, with fewer than 2 numerical columns, or
        /// when the unpivot result type of the numerical data types is String. For example, 1 time,
        /// 1 categorical and 2 numerical columns pass the first three tests and then depend only on
        /// the unpivot check.
        /// </summary>
        private bool IsNoneCase()
        {
            bool res = SelectedColumns.TimeColumns.Count == 0;
            if (res)
            {
                return true;
            }
            int primaryVariablesCount = SelectedColumns.CategoricalColumns.Count + SelectedColumns.TimeColumns.Count;
            if (primaryVariablesCount > 3)
            {
                return true;
            }
            if (SelectedColumns.NumericalColumns.Count > 1)
            {
                return DataType.GetUnpivotResultType(SelectedColumns.NumericalColumns.Select(c => c.DataType).ToList()) == DataType.String;
            }
            return true;
        }

        /// <summary>
        /// Creates <see cref="CombinationChartRecommendation" />s.
        /// </summary>
        internal class CombinationChartRecommendation : Recommendation
        {
            /// <summary>
            /// The time column is kept as a handle and read back through Node when the visual is
            /// built.
            /// </summary>
            private readonly DocumentNodeHandle<DataColumn> timeColumn;

            public CombinationChartRecommendation(DrillDownInfo drillDownInfo, DataTable dataTable, ColumnPermutation permutation, DataColumn timeColumn, 
                IRecommendationInput input, BasePlotHeuristics heuristics)
                : base(drillDownInfo, dataTable, permutation, input, heuristics)
            {
                this.timeColumn = new DocumentNodeHandle<DataColumn>(timeColumn);
            }

            /// <summary>
            /// Gets the path of the skeleton resource.
            /// </summary>
            internal override string SkeletonPath
            {
                get { return "Images/Application/Visualizations/Skeleton_combination_chart.svg"; }
            }

            /// <summary>
            /// Creates a combination chart recommendation.
            /// </summary>
            /// <param name="drillDownInfo">Drill down object</param>
            /// <param name="dataTable">Data table reference</param>
            /// <param name="permutation">The recommendation permutation</param>
            /// <param name="timeColumn">Data column to be used</param>
            /// <param name="input">Recommendation input</param>
            /// <param name="heuristics">Heuristics instance creating this recommendation</param>
            public static CombinationChartRecommendation Create(DrillDownInfo drillDownInfo, DataTable dataTable, ColumnPermutation permutation, DataColumn timeColumn, IRecommendationInput input, BasePlotHeuristics heuristics)
            {
                return new CombinationChartRecommendation(drillDownInfo, dataTable, permutation, timeColumn, input, heuristics);
            }

            protected override IVisualizationAdapter<T> CreateVisualCore<T>(IVisualizationAdapterFactory<T> factory, out string title, out string description)
            {
                ICombinationChartAdapter<T> visualizationAdapter = factory.CreateCombinationChart(MainDataTable);

                // Common to categorical and numerical columns
                List<DataColumn> measurePermutation = Permutation.MeasurePermutation[0];
                // Axis 1's column follows axis 0's columns in this combined list, so the bar
                // measure becomes the last axis expression, which is the one marked as Bar below.
                measurePermutation.AddRange(Permutation.MeasurePermutation[1]);
                PlotExpressionParsed plotExpression = GenerateMeasuresPlotExpression(measurePermutation, true);
                PlotExpressionParsed[] categoricalPlotExpressions = GenerateCategoricalPlotExpressions(Permutation.CategoricalPermutation);

                // The time axis binning uses the adapter's own minimum bin count.
                PlotExpressionParsed timeAxisExpression = GenerateTimeLikeExpression(timeColumn.Node, visualizationAdapter.MinNumberOfBinsWhenTimeBinning);                

                bool allColumnsNumeric = measurePermutation.All(c => c.DataType.IsNumeric);
                // Individual Y scaling by color is set only when every measure is numeric, the
                // trellis expression (categorical axis 1) is empty, and UseIndividualScalingOnY
                // agrees.
                if (allColumnsNumeric && categoricalPlotExpressions[1].IsEmpty && UseIndividualScalingOnY(measurePermutation))
                {
                    visualizationAdapter.YAxis.IndividualScaling = true;

                    visualizationAdapter.YAxis.IndividualScalingMode = IndividualScalingMode.Color;                    
                }

                visualizationAdapter.YAxis.AxisMode = AxisMode.Continuous;
                visualizationAdapter.YAxis.PlotExpression = plotExpression;
                visualizationAdapter.XAxis.PlotExpression = timeAxisExpression;
                // Coloring by column names makes each measure its own series. That is what lets
                // one series be keyed by its display name below.
                visualizationAdapter.SeriesByAxis.PlotExpression = PlotExpressionParsed.ColumnNamesCategorical;
                visualizationAdapter.XAxis.CategoryMode = CategoryMode.ShowFilteredRange;


                SetTrellisAxis(visualizationAdapter.Trellis, visualizationAdapter.YAxis, categoricalPlotExpressions[1], allColumnsNumeric);

                // Every series defaults to Line. Then only the series whose category key is the
                // last measure's display name is switched to Bar.
                visualizationAdapter.SeriesType = CombinationChartSeriesType.Line;
                string columnsBarChart = plotExpression.AxisExpressions.Last().GetDisplayName(MainDataTable);
                visualizationAdapter.IndexedSeriesType[new CategoryKey(columnsBarChart)] = CombinationChartSeriesType.Bar;
                visualizationAdapter.AddDefaultReferenceLines();

                // Only the description from the bar chart helper is kept; its title is replaced
                // right after by the combination chart resource.
                BarChartRecommendation.GetTitleAndDescription(this, visualizationAdapter.XAxis, visualizationAdapter.YAxis, visualizationAdapter.SeriesByAxis, out title, out description);
                title = Resources.CombinationChartRecommendation_CreateVisualCore_Title;
                
                
                return visualizationAdapter;
            }
        }

    }
}
