/*
 * Produces waterfall chart recommendations from the selected columns. IsNoneCase rejects
 * selections the chart cannot show; ComputeRank turns that and the measure count into a rank, and
 * CreateRecommendations throws if it holds. Without time columns, categorical columns are spread
 * over three axis slots; with time columns, one fewer column is spread over two slots. The
 * distributions are filtered by DistributionPredicate and crossed with one measure group holding
 * every numerical column. The two nested recommendation classes then build the chart through the
 * adapter factory. They put categories or binned time on X and the measures on a continuous Y,
 * color with a positive and negative scheme linked to Y, and take the trellis from the third
 * categorical expression.
 */
namespace Elteno.Dxp.Application.PlotHeuristics
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Elteno.Dxp.Application.Properties;
    using Elteno.Dxp.Application.Visuals;
    using Elteno.Dxp.Data;
    using Elteno.Dxp.Data.Expressions;
    using Elteno.Dxp.Framework.DocumentModel;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Internal.Utilities;

    [DoNotUseOutsideAssembly]
    internal class WaterfallChartContinuousColorHeuristics : BasePlotHeuristics
    {
        public WaterfallChartContinuousColorHeuristics(SelectedColumns selectedColumns)
            : base(selectedColumns)
        {
        }

        internal override void CreateRecommendations(DrillDown drillDown, List<Recommendation> recommendations, IRecommendationInput input)
        {
            if (IsNoneCase())
            {
                // Rank None and this exception share the same condition, so callers are expected
                // to check the rank before asking for recommendations.
                throw new InvalidOperationException();
            }

            int rank = 0;
            // A single measure group sized to the number of numerical columns, so all measures
            // share one Y axis; with three numerical columns this is {3}.
            var plotMeasureAxesProperties = new[]
                                                {
                                                   this.SelectedColumns.NumericalColumns.Count
                                                };

            if (this.SelectedColumns.TimeColumns.Count == 0)
            {
                // Three slots are available without time; DistributionPredicate then requires slot
                // 1 to stay empty.
                var axisHierarchyOrder = new[]
                                             {
                                                 0, 
                                                 1, 
                                                 2
                                             };
                // Example: two categorical and three numerical columns give every placement of the
                // two columns over the slots, even splits first. Placements that fail the
                // predicate are dropped, and each survivor is crossed with the measure group {3}.
                List<ColumnDistribution> distributions = ColumnDistribution.CrossProduct(
                    BasePlotHeuristics.GenerateAllDistributionsWithEvenDistributionsFirst(
                        BarChartAxes.EmptyDistribution,
                        axisHierarchyOrder,
                        this.SelectedColumns.CategoricalColumns.Count).Where(this.DistributionPredicate),
                        plotMeasureAxesProperties);

                // Each distribution becomes a WaterfallChartRecommendation built by the given
                // Create method, and rank is advanced by reference as recommendations are added.
                CreateRecommendationsForEachDistribution(
                    this.SelectedColumns.DataTable, 
                    this.SelectedColumns.CategoricalColumns, 
                    this.SelectedColumns.NumericalColumns, 
                    drillDown, 
                    distributions, 
                    BarChartAxes.AxesProperties,
                    ref rank,
                    false,
                    recommendations, 
                    input,
                    this,
                    WaterfallChartRecommendation.Create);
            }
            else
            {
                // Slot 0 is left out of the order here because the X axis is fed by a time column
                // passed separately to the recommendation.
                var axesWithABunchOfRulesHierarchyOrder = new[]
                                                              {
                                                                  1,
                                                                  2
                                                              };
                // One time column is held back for X, so one fewer column is distributed. For
                // example, one categorical column plus two time columns gives two columns spread
                // over slots 1 and 2.
                List<ColumnDistribution> continuousAxisDistributions = ColumnDistribution.CrossProduct(
                    BasePlotHeuristics.GenerateAllDistributionsWithEvenDistributionsFirst(
                        BarChartAxes.EmptyDistribution,
                        axesWithABunchOfRulesHierarchyOrder,
                        this.SelectedColumns.CategoricalColumns.Count + this.SelectedColumns.TimeColumns.Count - 1)
                        .Where(this.DistributionPredicate),
                        plotMeasureAxesProperties);

                // The time-aware Create method receives the time column as its own argument, next
                // to the permutation built from these distributions.
                CreateRecommendationsForEachTimeColumn(this.SelectedColumns, drillDown, continuousAxisDistributions, BarChartAxes.AxesProperties.AxisHierarchyOrder, ref rank, recommendations, input, this, WaterfallChartRecommendationWithTime.Create);
            }
        }

        protected override Rank ComputeRank()
        {
            if (IsNoneCase())
            {
                return Rank.None;
            }

            // Example: eleven numerical columns rank Lowest, while two to ten rank Medium,
            // provided no rejection rule applies.
            if (this.SelectedColumns.NumericalColumns.Count > 10)
            {
                return Rank.Lowest;
            }

            return Rank.Medium;
        }

        /// <summary>
        /// Returns true when the selection is unusable, checking in turn: the column count, measure
        /// types, the category count (whose limit depends on time columns), unpivoted string
        /// measures, and distinct-value extremes.
        /// </summary>
        private bool IsNoneCase()
        {
            // Among several other reasons, this one is needed since the visual does not work
            // without any columns selected.
            if (this.SelectedColumns.CategoricalColumns.Count + this.SelectedColumns.TimeColumns.Count == 0
                && this.SelectedColumns.NumericalColumns.Count < 2)
            {
                // For example, a single numerical column with no categorical or time columns is
                // rejected, while two numerical columns alone are allowed.
                return true;
            }

            List<DataColumn> numericalColumns = this.SelectedColumns.NumericalColumns;
            if (numericalColumns.Count > 0)
            {
                // Any selected measure whose data type is not numeric rejects the whole selection.
                if (!numericalColumns.All(dc => dc.DataType.IsNumeric))
                {
                    return true;
                }
            }

            if (this.SelectedColumns.TimeColumns.Count == 0)
            {
                // Without time columns, up to seven categorical columns are accepted; eight or
                // more reject.
                if (this.SelectedColumns.CategoricalColumns.Count > 7)
                {
                    return true;
                }
            }
            else
            {
                // With time columns the limit is on the combined count; for example, three
                // categorical plus three time columns make six, which is over five and rejected.
                if (this.SelectedColumns.CategoricalColumns.Count + this.SelectedColumns.TimeColumns.Count > 5)
                {
                    return true;
                }
            }

            // Among several other reasons, this one is needed since the visual does not work
            // with all strings on the numerical axis
            if (this.SelectedColumns.NumericalColumns.Count > 1)
            {
                // Checked only for two or more measures, since they are unpivoted into one value
                // axis; a string result type rejects.
                if (DataType.GetUnpivotResultType(
                        this.SelectedColumns.NumericalColumns.Select(c => c.DataType).ToList()) == DataType.String)
                {
                    return true;
                }
            }

            // Catching the easy case
            if (this.SelectedColumns.CategoricalColumns.Count > 0)
            {
                // Rejects when any categorical column has more than 60 distinct values, or when
                // every categorical column has fewer than two, as judged by the two helper checks.
                if (this.SelectedColumns.CategoricalColumns.Any(dc => DistinctValueLargerThan(dc, 60)) ||
                    this.SelectedColumns.CategoricalColumns.All(dc => DistinctValueLessThan(dc, 2)))
                {
                    return true;
                }
            }

            return false;
        }

        // This is special for this heuristic, so can't put it in a common method
        private bool DistributionPredicate(int[] distribution)
        {
            // More than one measure counts as needing a categorical column, which makes any
            // distribution applicable on that ground alone.
            bool plotRequiresCategoricalColumn = this.SelectedColumns.NumericalColumns.Count > 1;
            // With one measure and no time columns, slot 0 must hold at least one column. For
            // example, [1,0,0] passes, while [0,0,1] fails because slot 0 is empty.
            bool applicableDistribution = this.SelectedColumns.TimeColumns.Count > 0 || plotRequiresCategoricalColumn || distribution[0] > 0;
            // Slot 1 must always be empty; [1,1,0] fails even though slot 0 is filled.
            bool dofRule = distribution[1] == 0;
            if (applicableDistribution && dofRule)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Recommendation variant used when time columns exist. It keeps its time column through a
        /// document node handle and reads it back through Node when the visual is built.
        /// </summary>
        internal class WaterfallChartRecommendationWithTime : Recommendation
        {
            readonly DocumentNodeHandle<DataColumn> timeColumn;
            public WaterfallChartRecommendationWithTime(
                DrillDownInfo drillDownInfo,
                DataTable dataTable,
                ColumnPermutation permutation,
                DataColumn timeColumn,
                IRecommendationInput input,
                BasePlotHeuristics heuristics)
                : base(drillDownInfo, dataTable, permutation, input, heuristics)
            {
                this.timeColumn = new DocumentNodeHandle<DataColumn>(timeColumn);
            }

            internal override string SkeletonPath
            {
                get
                {
                    return "Images/Application/Visualizations/Skeleton_waterfallchart.svg";
                }
            }

            /// <summary>
            /// Static factory matching the delegate passed to
            /// CreateRecommendationsForEachTimeColumn; new hides the base class Create of the same
            /// name.
            /// </summary>
            public new static WaterfallChartContinuousColorHeuristics.WaterfallChartRecommendationWithTime Create(
                DrillDownInfo drillDownInfo,
                DataTable dataTable,
                ColumnPermutation permutation,
                DataColumn timeColumn,
                IRecommendationInput input,
                BasePlotHeuristics heuristics)
            {
                return new WaterfallChartContinuousColorHeuristics.WaterfallChartRecommendationWithTime(
                    drillDownInfo,
                    dataTable,
                    permutation,
                    timeColumn,
                    input,
                    heuristics);
            }

            /// <summary>
            /// Creates the visual required for this recommendation
            /// </summary>
            /// <param name="factory">A factory creating visualization adapters for some property types. If this value is null only creation of adapters is done </param>
            /// <param name="title">A title that describes the intent of this recommendation</param>
            /// <param name="description">A description of the recommendation that describes how it is optimized</param>
            /// <returns>A instance of the visual</returns>
            protected override IVisualizationAdapter<T> CreateVisualCore<T>(IVisualizationAdapterFactory<T> factory, out string title, out string description)
            {
                IWaterfallChartAdapter<T> visual = factory.CreateWaterfallChart(this.MainDataTable);

                // Only the first measure group is used; CreateRecommendations builds exactly one
                // group holding all numerical columns.
                List<DataColumn> numericalColumns = Permutation.MeasurePermutation[0];

                // With two or more measures, categorical expressions are built with column names,
                // so the measures can be told apart; this variant passes 2 where the non-time
                // variant passes 0.
                bool addColumnName = numericalColumns.Count >= 2;

                PlotExpressionParsed yExpression = GenerateMeasuresPlotExpression(numericalColumns, true);
                PlotExpressionParsed[] categoricalExpressions = addColumnName ? GenerateCategoricalPlotExpressionsWithColumnNames(Permutation.CategoricalPermutation, 2) : GenerateCategoricalPlotExpressions(Permutation.CategoricalPermutation);
                // The time column is binned using the chart's own minimum bin count, then turned
                // categorical for the X axis, which shows the filtered range of categories.
                PlotExpressionParsed xExpression = GenerateTimeLikeExpression(timeColumn.Node, visual.MinNumberOfBinsWhenTimeBinning);

                visual.YAxis.AxisMode = AxisMode.Continuous;
                visual.YAxis.PlotExpression = yExpression;
                visual.XAxis.PlotExpression = xExpression.MakeCategorical();
                visual.XAxis.CategoryMode = CategoryMode.ShowFilteredRange;

                // Coloring follows the continuous Y axis expression; existing colorings are
                // cleared before the positive and negative scheme is set as linked.
                visual.ColorAxis.PlotExpression = PlotExpressionParsed.CreateContinuousAxisThenReferenceExpression("Y");
                visual.ColorAxis.Coloring.Clear();
                visual.ColorAxis.Coloring.SetColoring(ColorSchemeDefinition.PositiveAndNegative.ColorScheme, /*linked*/ true);
                // The total bar level is derived from the first categorical expression. For
                // example, three levels give a TotalBarLevel of 2, while a single level leaves the
                // chart's default.
                if (categoricalExpressions[0].AxisExpressions.Count > 1)
                {
                    visual.TotalBarLevel = categoricalExpressions[0].AxisExpressions.Count - 1;
                }

                // Trellis roll-up is enabled only when every column in the measure group is
                // numeric.
                bool enableTrellisAxisRollUp = Permutation.MeasurePermutation[0].All(c => c.DataType.IsNumeric);
                SetTrellisAxis(visual.Trellis, visual.YAxis, categoricalExpressions[2], enableTrellisAxisRollUp);

                title = Resources.WaterfallChartRecommendationWithTime_CreateVisualCore_Title;
                string yExpressionDescription = GetExpressionDescription(visual.YAxis.PlotExpression);
                // When Y has no description, the text describes only the accumulated distribution
                // over X; otherwise it names Y accumulated over X.
                if (string.IsNullOrEmpty(yExpressionDescription))
                {
                    description = Localization.FormatInvariant( 
                        Resources.WaterfallChartRecommendationWithTime_CreateVisualCore_Description_Show_accumulated_distribution_over__0__, 
                        GetExpressionDescription(visual.XAxis.PlotExpression));
                }
                else
                {
                    description = Localization.FormatInvariant(
                        Resources.WaterfallChartRecommendationWithTime_CreateVisualCore_Description_Show__0__accumulated_over__1__, 
                        yExpressionDescription,
                        GetExpressionDescription(visual.XAxis.PlotExpression));
                }

                return visual;
            }
        }

        /// <summary>
        /// Recommendation variant used when no time columns are selected; X comes from the first
        /// categorical expression instead of a time column.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal class WaterfallChartRecommendation : Recommendation
        {
            public WaterfallChartRecommendation(
                DrillDownInfo drillDownInfo,
                DataTable dataTable,
                ColumnPermutation permutation,
                IRecommendationInput input,
                BasePlotHeuristics heuristics)
                : base(drillDownInfo, dataTable, permutation, input, heuristics)
            {
            }

            internal override string SkeletonPath
            {
                get
                {
                    return "Images/Application/Visualizations/Skeleton_waterfallchart.svg";
                }
            }

            /// <summary>
            /// Static factory matching the delegate passed to
            /// CreateRecommendationsForEachDistribution; new hides the base class Create.
            /// </summary>
            public new static WaterfallChartContinuousColorHeuristics.WaterfallChartRecommendation Create(
                DrillDownInfo drillDownInfo,
                DataTable dataTable,
                ColumnPermutation permutation,
                IRecommendationInput input,
                BasePlotHeuristics heuristics)
            {
                return new WaterfallChartContinuousColorHeuristics.WaterfallChartRecommendation(
                    drillDownInfo,
                    dataTable,
                    permutation,
                    input,
                    heuristics);
            }

            /// <summary>
            /// Creates the visual required for this recommendation
            /// </summary>
            /// <param name="factory">A factory creating visualization adapters for some property types. If this value is null only creation of adapters is done </param>
            /// <param name="title">A title that describes the intent of this recommendation</param>
            /// <param name="description">A description of the recommendation that describes how it is optimized</param>
            /// <returns>A instance of the visual</returns>
            protected override IVisualizationAdapter<T> CreateVisualCore<T>(IVisualizationAdapterFactory<T> factory, out string title, out string description)
            {
                IWaterfallChartAdapter<T> visual = factory.CreateWaterfallChart(this.MainDataTable);

                List<DataColumn> numericalColumns = Permutation.MeasurePermutation[0];

                bool addColumnName = numericalColumns.Count >= 2;

                PlotExpressionParsed yExpression = GenerateMeasuresPlotExpression(numericalColumns, true);
                // The column-name variant is called with 0 here, against 2 in the time variant.
                PlotExpressionParsed[] categoricalExpressions = addColumnName ? GenerateCategoricalPlotExpressionsWithColumnNames(Permutation.CategoricalPermutation, 0) : GenerateCategoricalPlotExpressions(Permutation.CategoricalPermutation);

                visual.YAxis.AxisMode = AxisMode.Continuous;
                visual.YAxis.PlotExpression = yExpression;
                // The first categorical expression goes onto X as it is, with no conversion and no
                // category mode change as in the time variant.
                visual.XAxis.PlotExpression = categoricalExpressions[0];

                visual.ColorAxis.PlotExpression = PlotExpressionParsed.CreateContinuousAxisThenReferenceExpression("Y");
                visual.ColorAxis.Coloring.Clear();
                visual.ColorAxis.Coloring.SetColoring(ColorSchemeDefinition.PositiveAndNegative.ColorScheme, /*linked*/ true);
                if (categoricalExpressions[0].AxisExpressions.Count > 1)
                {
                    visual.TotalBarLevel = categoricalExpressions[0].AxisExpressions.Count - 1;
                }

                bool enableTrellisAxisRollUp = Permutation.MeasurePermutation[0].All(c => c.DataType.IsNumeric);
                SetTrellisAxis(visual.Trellis, visual.YAxis, categoricalExpressions[2], enableTrellisAxisRollUp);

                // Uses the same title resource as the time variant.
                title = Resources.WaterfallChartRecommendationWithTime_CreateVisualCore_Title;
                string xExpressionDescription = GetExpressionDescription(visual.XAxis.PlotExpression);
                string yExpressionDescription = GetExpressionDescription(visual.YAxis.PlotExpression);
                // Three-way choice: an empty X description gives a Y-only text, an empty Y
                // description gives an X-only text, and otherwise both appear. When both are
                // empty, the first branch runs with an empty Y description.
                if (string.IsNullOrEmpty(xExpressionDescription))
                {
                    description = Localization.FormatInvariant(
                        Resources.WaterfallChartRecommendation_CreateVisualCore_Description_Show__0__accumulated_,
                        yExpressionDescription);
                }
                else if (string.IsNullOrEmpty(yExpressionDescription))
                {
                    description = Localization.FormatInvariant(
                        Resources.WaterfallChartRecommendation_CreateVisualCore_Description_Show_accumulated_distribution_of__0__,
                        xExpressionDescription);
                }
                else
                {
                    description = Localization.FormatInvariant(
                        Resources.WaterfallChartRecommendation_CreateVisualCore_Description_Show__0__accumulated_per__1__,
                        yExpressionDescription,
                        xExpressionDescription);
                }

                return visual;
            }
        }
    }
}
