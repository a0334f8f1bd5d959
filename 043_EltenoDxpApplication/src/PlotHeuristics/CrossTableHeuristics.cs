/*
 * Ranks and builds cross-table recommendations. Categorical and time columns are pooled and spread
 * over the column and row axes, and every kept distribution puts at least one column on rows. All
 * numerical columns go together onto the single measure axis. CreateRecommendations passes these
 * distributions and the Create factory to the shared base routine. Each resulting
 * CrossTableRecommendation then builds the visual in CreateVisualCore, setting the three axis
 * expressions and choosing one of four localized description templates. ComputeRank scores the
 * same column counts on its own.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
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
    /// A cross table creation heuristics.    
    /// </summary>
    [DoNotUseOutsideAssembly]
    [SuppressMessage("Microsoft.Design", "CA1005", Justification = "Will be removed in future release.")]
    internal class CrossTableHeuristics : BasePlotHeuristics
    {
        /// <summary>
        /// Row and Column are constants, so these initializers see their values even though they
        /// are declared below. The hierarchy order is {1, 0} and the primary categorical axes are
        /// {0, 1}.
        /// </summary>
        private static readonly int[] AxisHierarchyOrder = new[] {Row, Column};
        private static readonly int[] PrimaryCategoricalAxes = new[] {Column, Row};
        private static readonly int[] PrimaryMeasureAxes = new[] {Measure};
        private const int Column = 0;
        private const int Row = 1;       
        private const int Measure = 0;      
        /// <summary>
        /// Joins hierarchy levels in descriptions of the column axis, and of the row axis when both
        /// axes are described. A row axis described alone is joined with "&gt;" instead.
        /// </summary>
        private const string HierarchyDelimiter = " ≫ ";

        /// <summary>
        /// Constructs an instance.
        /// </summary>
        /// <param name="columns">
        /// Columns to base the recommendations on
        /// </param>
        /// <seealso cref="SelectedColumns" />
        public CrossTableHeuristics(SelectedColumns columns) : base(columns)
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
            int numberOfRecommendations = 0;

            var categoricalColumns = new List<DataColumn>();
            categoricalColumns.AddRange(SelectedColumns.CategoricalColumns);
            // Time columns are treated as extra categorical columns and placed after the
            // categorical ones.
            categoricalColumns.AddRange(SelectedColumns.TimeColumns);

            int[] axisHierarchyOrder = { Row, Column };
            // Distributions with no row columns are dropped. For example, with 2 columns, {2, 0}
            // (both on the column axis) is discarded, while splits with at least one row column
            // remain.
            IEnumerable<int[]> distributions = BasePlotHeuristics.GenerateAllDistributionsWithEvenDistributionsFirst(new int[2], axisHierarchyOrder, categoricalColumns.Count).Where(dist => dist[Row] > 0);
            
            int numberOfMeasuresPerAxis = SelectedColumns.NumericalColumns.Count;
            // The single measure axis takes every numerical column; with none, the measure
            // distribution is {0}.
            var measureDistributions = new[] { numberOfMeasuresPerAxis };

			List<ColumnDistribution> distributionsWithMeasureDistributions = ColumnDistribution.CrossProduct(distributions, measureDistributions);
            BasePlotHeuristics.CreateRecommendationsForEachDistribution(SelectedColumns.DataTable, categoricalColumns, SelectedColumns.NumericalColumns, drillDown, distributionsWithMeasureDistributions, AxisHierarchyOrder, PrimaryCategoricalAxes, PrimaryMeasureAxes, ref numberOfRecommendations, false, recommendations, input, this, CrossTableRecommendation.Create);
        }

        /// <summary>
        /// Gets rank of this heuristics.
        /// </summary>
        /// <returns>The rank</returns>
        protected override Rank ComputeRank()
        {
            // Let c be the number of categorical plus time columns and n the number of numerical
            // columns. The rank is None when c = 0 or c > 10, High when c >= 2 and n >= 2, Low
            // when n = 0, and Medium otherwise; for example, c = 1, n = 3 gives Medium and c = 3,
            // n = 0 gives Low.
            if (SelectedColumns.CategoricalColumns.Count + SelectedColumns.TimeColumns.Count == 0)
            {
                return Rank.None;
            }

            if (SelectedColumns.CategoricalColumns.Count + SelectedColumns.TimeColumns.Count > 10)
            {
                return Rank.None;
            }

            if (SelectedColumns.CategoricalColumns.Count + SelectedColumns.TimeColumns.Count >= 2 && SelectedColumns.NumericalColumns.Count >= 2)
            {
                return Rank.High;
            }

            if (SelectedColumns.NumericalColumns.Count == 0)
            {
                return Rank.Low;
            }

            return Rank.Medium;
        }

        /// <summary>
        /// Creates <see cref="CrossTableRecommendation" />s.
        /// </summary>
        internal class CrossTableRecommendation : Recommendation
        {
            public CrossTableRecommendation(DrillDownInfo drillDownInfo, DataTable dataTable, ColumnPermutation permutation, IRecommendationInput input, BasePlotHeuristics heuristics)
                : base(drillDownInfo, dataTable, permutation, input, heuristics)
            {
            }

			/// <summary>
			/// Gets the path of the skeleton resource.
			/// </summary>
            internal override string SkeletonPath
            {
                get { return "Images/Application/Visualizations/Skeleton_crosstable.svg"; }
            }

            /// <summary>
            /// Creates a cross table recommendation.
            /// </summary>
            /// <param name="drillDownInfo">Drill down object</param>
            /// <param name="dataTable">Data table reference</param>
            /// <param name="permutation">The recommendation permutation</param>
            /// <param name="input">Recommendation input</param>
            /// <param name="heuristics">Heuristics instance creating this recommendation</param>
            public static CrossTableRecommendation Create(DrillDownInfo drillDownInfo, DataTable dataTable, ColumnPermutation permutation, IRecommendationInput input, BasePlotHeuristics heuristics)
            {
                return new CrossTableRecommendation(drillDownInfo, dataTable, permutation, input, heuristics);
            }

            protected override IVisualizationAdapter<T> CreateVisualCore<T>(IVisualizationAdapterFactory<T> factory, out string title, out string description)
            {
                ICrossTablePlotAdapter<T> visualizationAdapter = factory.CreateCrossTablePlot(MainDataTable);

                // Columns
                PlotExpressionParsed columnExpression = GenerateCategoricalPlotExpression(Permutation.CategoricalPermutation[Column]);

                // Rows
                PlotExpressionParsed rowExpression = GenerateCategoricalPlotExpression(Permutation.CategoricalPermutation[Row]);

                // Measures
                var measures = new List<DataColumn>();
                measures.AddRange(Permutation.MeasurePermutation[Measure]);

                // With more than one measure, a column-names level is appended to the column axis
                // so the measures are split by column name there.
                if (measures.Count > 1)
                {
                    columnExpression = columnExpression.Add(PlotExpressionParsed.ColumnNamesCategorical);
                }

                visualizationAdapter.ColumnAxis.PlotExpression = columnExpression;
                visualizationAdapter.RowAxis.PlotExpression = rowExpression;
                visualizationAdapter.MeasureAxis.PlotExpression = GenerateMeasuresPlotExpression(measures, true);

                title = Resources.CrossTableRecommendation_CreateVisualCore_Title;

                // The counts are read after the assignments, so the column count includes the
                // column-names level added above when there are several measures.
                int numberOfRows = visualizationAdapter.RowAxis.PlotExpression.AxisExpressions.Count;
                int numberOfColumns = visualizationAdapter.ColumnAxis.PlotExpression.AxisExpressions.Count;
                // A single row-count measure leads to the distribution wording. Otherwise the
                // measure expression is named in the description.
                if (visualizationAdapter.MeasureAxis.PlotExpression.IsSingle && visualizationAdapter.MeasureAxis.PlotExpression.AxisExpressions[0].IsRowCount)
                {
                    // When both axes have levels, both are named. Otherwise only the populated
                    // axis is named, with the column axis preferred when it has levels.
                    if (numberOfRows > 0 && numberOfColumns > 0)
                    {
                        description = Localization.FormatInvariant(Resources.CrossTableRecommendation_CreateVisualCore_Description_Show_distribution_of__0__per__1__, GetExpressionDescription(visualizationAdapter.ColumnAxis.PlotExpression, HierarchyDelimiter), GetExpressionDescription(visualizationAdapter.RowAxis.PlotExpression,
                            HierarchyDelimiter));
                    }
                    else
                    {
                        description = Localization.FormatInvariant(Resources.CrossTableRecommendation_CreateVisualCore_Description_Show_distribution_of__0__, numberOfColumns > 0 ? GetExpressionDescription(visualizationAdapter.ColumnAxis.PlotExpression, HierarchyDelimiter) : GetExpressionDescription(visualizationAdapter.RowAxis.PlotExpression, ">"));
                    }
                }
                else if (numberOfRows > 0 && numberOfColumns > 0)
                {
                    description = Localization.FormatInvariant(Resources.CrossTableRecommendation_CreateVisualCore_Description_Show__0__per__1__and__2__, GetExpressionDescription(visualizationAdapter.MeasureAxis.PlotExpression), GetExpressionDescription(visualizationAdapter.ColumnAxis.PlotExpression, HierarchyDelimiter), GetExpressionDescription(visualizationAdapter.RowAxis.PlotExpression, HierarchyDelimiter));
                }
                else
                {
                    // The column axis is named only when it has levels and is not just the default
                    // column-names level. Otherwise the row axis is named, joined with ">".
                    description = Localization.FormatInvariant(Resources.CrossTableRecommendation_CreateVisualCore_Description_Show__0__per__1__, GetExpressionDescription(visualizationAdapter.MeasureAxis.PlotExpression), numberOfColumns > 0 && !visualizationAdapter.ColumnAxis.PlotExpression.IsSingleDefaultColumnNamesLevel ? GetExpressionDescription(visualizationAdapter.ColumnAxis.PlotExpression, HierarchyDelimiter) : GetExpressionDescription(visualizationAdapter.RowAxis.PlotExpression, ">"));
                }

                return visualizationAdapter;
            }
        }


    }
}
