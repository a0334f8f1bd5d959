/*
 * Recommends a plain table of the selected columns. Each selected column that belongs to the data
 * table is placed, in table order, into one measure list of a ColumnPermutation. Ranking depends
 * on the column count and on whether any categorical column is a hierarchy. The nested
 * recommendation later builds the table visual from that list and writes a title and a
 * description.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.PlotHeuristics
{
    [DoNotUseOutsideAssembly]
    internal class TablePlotHeuristics : BasePlotHeuristics
    {
        public TablePlotHeuristics(SelectedColumns columns)
            : base(columns)
        { }

        internal override void CreateRecommendations(DrillDown drillDown, List<Recommendation> recommendations, IRecommendationInput input)
        {
            DataTable dataTable = SelectedColumns.DataTable;

            //Add all columns in the table that exists in the recommended set. (The order of the recommended set is not relevant for this visual)
            List<DataColumn> columns = new List<DataColumn>();
            // Iterates the table's own columns, not the selection, so the result follows the
            // table's column order and skips selected columns from other tables.
            foreach (var column in dataTable.Columns)
            {
                if (SelectedColumns.CategoricalColumns.Contains(column) ||
                    SelectedColumns.NumericalColumns.Contains(column) ||
                    SelectedColumns.TimeColumns.Contains(column) ||
                    SelectedColumns.TextColumns.Contains(column))
                {
                    columns.Add(column);
                }
            }

            // No category lists and exactly one measure list. CreateVisualCore reads that list as
            // MeasurePermutation[0].
            ColumnPermutation permutation = new ColumnPermutation(new List<DataColumn>[]{ }, new List<DataColumn>[]{ columns });
            // Drill-to-best and index 0 both produce the same single recommendation, because a
            // table offers only one level.
            if (drillDown.IsDrillToBest)
            {
                DrillDownInfo drillDownInfo = drillDown.DrillToBest(false).CreateDrillDownInfo();
                recommendations.Add(new TablePlotRecommendation(drillDownInfo, dataTable, permutation, input, this));
            }
            else if (drillDown.IsDrillingFurther)
            {
                // A table has just one recommendation level, so drilling past it is an error.
                throw new System.InvalidOperationException("attempt to drill beyond the last Recommendation level.");
            }
            else if (drillDown.IsInRange(0))
            {
                // When index 0 is out of range for this drill-down, no recommendation is added.
                DrillDownInfo drillDownInfo = drillDown.Recommend(0).CreateDrillDownInfo();
                recommendations.Add(new TablePlotRecommendation(drillDownInfo, dataTable, permutation, input, this));
            }
        }

        /// <summary>
        /// Sums all four column kinds. For example, 2 categorical plus 2 numerical columns gives 4,
        /// which is above 3, so the rank is Medium. One to three columns give Low, and zero gives
        /// None.
        /// </summary>
        protected override Rank ComputeRank()
        {
            int attributeCount = SelectedColumns.CategoricalColumns.Count + SelectedColumns.NumericalColumns.Count + SelectedColumns.TimeColumns.Count + SelectedColumns.TextColumns.Count;

            if (attributeCount < 1)
            {
                return Rank.None;
            }
            // A hierarchy column among the categorical columns rules out a table recommendation,
            // whatever the column count.
            if (SelectedColumns.CategoricalColumns.Any(column => column.IsHierarchyColumn))
            {
                return Rank.None;
            }
            if (attributeCount > 3)
            {
                return Rank.Medium;
            }
            return Rank.Low;
        }

        /// <summary>
        /// These overrides accept every kind of input, so filtering is left to ComputeRank.
        /// </summary>
        protected override bool CanHandleLargeGroupingCore()
        {
            return true;
        }

        protected override bool CanHandleTextColumnsCore()
        {
            return true;
        }

        protected override bool CanHandleColumnSelectionCore(SelectedColumns selectedColumns)
        {
            return true;
        }

        protected override bool CanHandleGeometryBlobsCore()
        {
            return true;
        }

        protected override bool CanHandleImagesCore()
        {
            return true;
        }

        protected override bool CanHandleLongLatCore()
        {
            return true;
        }

        /// <summary>
        /// Builds the table visual from the permutation's single measure list and describes it.
        /// </summary>
        internal class TablePlotRecommendation : Recommendation
        {
            #region Constructors

            public TablePlotRecommendation(DrillDownInfo drillDownInfo, DataTable dataTable, ColumnPermutation permutation, IRecommendationInput input, BasePlotHeuristics heuristics)
                : base(drillDownInfo, dataTable, permutation, input, heuristics)
            {
            }

            public static TablePlotRecommendation Create(DrillDownInfo drillDownInfo, DataTable dataTable, ColumnPermutation permutation, IRecommendationInput input, BasePlotHeuristics heuristics)
            {
                return new TablePlotRecommendation(drillDownInfo, dataTable, permutation, input, heuristics);
            }
            #endregion

            #region Properties
            internal override string SkeletonPath
            {
                get { return "Images/Application/Visualizations/Skeleton_table.svg"; }
            }

            #endregion
            #region Methods

            /// <summary>
            /// The columns go through the factory's table adapter, which adds them through the
            /// table plot when one owns the collection.
            /// </summary>
            protected override IVisualizationAdapter<TVisualization> CreateVisualCore<TVisualization>(IVisualizationAdapterFactory<TVisualization> factory, out string title, out string description)
            {
                ITablePlotAdapter<TVisualization> tableAdapter = factory.CreateTablePlot(this.MainDataTable);
                tableAdapter.TableColumns.AddRange(Permutation.MeasurePermutation[0]);
              
                title = Resources.TablePlotRecommendation_CreateVisualCore_Title;

                int numOfColumns = Permutation.MeasurePermutation[0].Count;
                // One column gets a description that names it. Any other count gets a description
                // with the number of columns.
                if (numOfColumns == 1)
                {
                    description = Localization.FormatInvariant(Resources.TablePlotRecommendation_CreateVisualCore_Description_View_column__0__in_a_table_, Permutation.MeasurePermutation[0][0].Name);
                }
                else
                {
                    description = Localization.FormatInvariant(Resources.TablePlotRecommendation_CreateVisualCore_Description_View_the__0__selected_columns_in_a_table_, numOfColumns);
                }

                return tableAdapter;
            }
            #endregion
        }
    }
}
