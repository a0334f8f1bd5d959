/*
 * Recommends marker map charts whose markers are placed by a latitude column and a longitude
 * column. The heuristics class removes those two columns from the numerical columns once, in its
 * constructor, and ranks by row count. It splits the remaining measures and the categorical
 * columns into distributions over three categorical axes (color, trellis, shape) and two measure
 * axes (size, continuous color). Each permutation becomes a MarkerMapChartLongLatRecommendation,
 * which keeps the coordinate columns as document node handles. In CreateVisualCore it builds a
 * single marker layer, filling color from a measure when one was assigned to it and from a
 * categorical column otherwise.
 */
namespace Elteno.Dxp.Application.PlotHeuristics
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Elteno.Dxp.Application.Properties;
    using Elteno.Dxp.Application.Visuals;
    using Elteno.Dxp.Data;
    using Elteno.Dxp.Framework.DocumentModel;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Internal.Utilities;

    [DoNotUseOutsideAssembly]
    internal class MarkerMapChartLongLatHeuristics : MapChartHeuristics
    {
        /// <summary>
        /// Categorical axis indices run from 0 to 2 and measure axis indices from 0 to 1;
        /// CategoricalColor and Size share 0 because they index different arrays of a permutation.
        /// </summary>
        private const int CategoricalColor = 0;
        private const int Trellis = 1;
        private const int Shape = 2;
        private const int Size = 0;
        private const int ContinuousColor = 1;

        /// <summary>
        /// The trellis comes first in the hierarchy, then categorical color, then shape.
        /// </summary>
        private static readonly int[] AxisHierarchyOrder = { Trellis, CategoricalColor, Shape };
        private static readonly int[] PrimaryCategoricalAxes = { };
        private static readonly int[] PrimaryMeasureAxes = { Size, ContinuousColor };
        /// <summary>
        /// Numerical columns other than the latitude and longitude columns; these are the only
        /// measures that are ever placed on size or continuous color.
        /// </summary>
        private readonly List<DataColumn> measuresExcludingLatAndLong;

        public MarkerMapChartLongLatHeuristics(SelectedColumns selectedColumns) : base(selectedColumns)
        {
            if (selectedColumns.HasValidLongLatColumns)
            {
                // Exclusion is by name, so a measure that shares a name with either coordinate
                // column is also removed. Example: numerical Lat, Lon, Sales and Profit leave
                // Sales and Profit.
                this.measuresExcludingLatAndLong = this.SelectedColumns.NumericalColumns.Where(col => col.Name != this.SelectedColumns.LatitudeColumn.Name && col.Name != this.SelectedColumns.LongitudeColumn.Name).ToList();
            }
            else
            {
                // Without valid coordinates the list stays empty; ComputeRank then returns
                // Rank.None and CreateRecommendations throws before using it.
                this.measuresExcludingLatAndLong = new List<DataColumn>();
            }
        }
        
        protected override Rank ComputeRank()
        {
            if (this.SelectedColumns.TimeColumns.Count > 0)
            {
                return Rank.None;
            }

            // More than five categorical columns disqualify the chart outright.
            if (this.SelectedColumns.CategoricalColumns.Count > 5)
            {
                return Rank.None;
            }

            // Up to two extra measures are allowed, and the rank then falls as the row count
            // grows. Example: 120,000 rows is not below 50,000 but is below 200,000, so the result
            // is Rank.High; exactly 1,000,000 rows gives Rank.Low.
            if (this.SelectedColumns.HasValidLongLatColumns && this.measuresExcludingLatAndLong.Count <= 2)
            {
                var rowCount = this.SelectedColumns.DataTable.RowCount;
                if (rowCount < 50000)
                {
                    return Rank.Highest;
                }
                else if (rowCount < 200000)
                {
                    return Rank.High;
                }
                else if (rowCount < 1000000)
                {
                    return Rank.Medium;
                }
                else
                {
                    return Rank.Low;
                }
            }

            return Rank.None;
        }

        internal override void CreateRecommendations(DrillDown drillDown, List<Recommendation> recommendations, IRecommendationInput input)
        {
            if (!this.SelectedColumns.HasValidLongLatColumns)
            {
                throw new InvalidOperationException("Map chart with no latitude/longitude configuration is not valid.");
            }

            // With two or more measures, one of them can go to continuous color, which changes
            // both the categorical and the measure distributions below.
            bool hasAtLeastTwoMeasures = this.measuresExcludingLatAndLong.Count > 1;
            var categoricalDistributions = GenerateAllDistributionsWithEvenDistributionsFirst(new[] { 0, 0, 0 }, hasAtLeastTwoMeasures ? new[] { 1, 2 } : new[] { 0, 1, 2 }, this.SelectedColumns.CategoricalColumns.Count)
                .Where(dist => !(dist[0] > 1 || dist[2] > 1));
            // With at least two measures, all but one go to size and one goes to continuous color,
            // e.g. three measures give {2, 1}. Otherwise all go to size, e.g. one measure gives
            // {1, 0} and none gives {0, 0}.
            var measuresDistribution = hasAtLeastTwoMeasures ? new[] { measuresExcludingLatAndLong.Count - 1, 1 } : new[] { measuresExcludingLatAndLong.Count, 0 };
            var columnDistributions = ColumnDistribution.CrossProduct(categoricalDistributions, measuresDistribution);
            int recommendationCounter = 0;
            CreateRecommendationsForEachDistribution(
                this.SelectedColumns.DataTable,
                this.SelectedColumns.CategoricalColumns,
                this.measuresExcludingLatAndLong,
                drillDown,
                columnDistributions,
                AxisHierarchyOrder,
                PrimaryCategoricalAxes,
                PrimaryMeasureAxes,
                ref recommendationCounter,
                false,
                recommendations,
                input,
                this,
                (permutation, dataTable, drillDownInfo, input2, heuristics) => MarkerMapChartLongLatRecommendation.Create(permutation, dataTable, drillDownInfo, this.SelectedColumns.LatitudeColumn, this.SelectedColumns.LongitudeColumn, input2, heuristics));
        }

        /// <summary>
        /// Caps previews of this chart at 10,000 rows; returning true signals that a limit applies.
        /// </summary>
        protected override bool TryGetPreviewRowCountLimitCore(out int rowCount)
        {
            rowCount = 10000;
            return true;
        }

        protected override bool CanHandleLongLatCore()
        {
            return true;
        }

        internal class MarkerMapChartLongLatRecommendation : Recommendation
        {
            /// <summary>
            /// Both handles are resolved through Node only when the visual is built in
            /// CreateVisualCore.
            /// </summary>
            private readonly DocumentNodeHandle<DataColumn> latitudeColumn;
            private readonly DocumentNodeHandle<DataColumn> longitudeColumn;

            public MarkerMapChartLongLatRecommendation(DrillDownInfo drillDownInfo, DataTable dataTable, ColumnPermutation permutation, DataColumn latitudeColumn, DataColumn longitudeColumn, IRecommendationInput input, BasePlotHeuristics heuristics)
                : base(drillDownInfo, dataTable, permutation, input, heuristics)
            {
                this.latitudeColumn = new DocumentNodeHandle<DataColumn>(latitudeColumn);
                this.longitudeColumn = new DocumentNodeHandle<DataColumn>(longitudeColumn);
            }

            public static new MarkerMapChartLongLatRecommendation Create(DrillDownInfo drillDownInfo, DataTable dataTable, ColumnPermutation permutation, DataColumn latitudeColumn, DataColumn longitudeColumn, IRecommendationInput input, BasePlotHeuristics heuristics)
            {
                return new MarkerMapChartLongLatRecommendation(drillDownInfo, dataTable, permutation, latitudeColumn, longitudeColumn, input, heuristics);
            }

            internal override string SkeletonPath => "Images/Application/Visualizations/Skeleton_map_chart_marker.svg";

            protected override IVisualizationAdapter<T> CreateVisualCore<T>(IVisualizationAdapterFactory<T> factory, out string title, out string description)
            {
                var adapter = factory.CreateMarkerMapChart(MainDataTable);

                var mapLayer = adapter.Layers.First();
                // The first layer is cast to a data layer holding a marker visualization; any
                // other kind of first layer throws InvalidCastException.
                var markerVisual = (IMarkerLayerVisualizationAdapter<T>)((IMapChartDataLayerAdapter<T>)mapLayer).Visualization;
                markerVisual.Data.DataTableReference = MainDataTable;
                markerVisual.PositioningMethod = PositioningMethod.LongitudeLatitude;

                // The longitude column goes on the X axis and the latitude column on the Y axis.
                markerVisual.XAxis.PlotExpression = ContinuousPlotExpression(this.longitudeColumn.Node);
                markerVisual.YAxis.PlotExpression = ContinuousPlotExpression(this.latitudeColumn.Node);

                var categoricalPlotExpressions = GenerateCategoricalPlotExpressions(Permutation.CategoricalPermutation);
                // Categorical expression 2 is the Shape axis and 1 is the Trellis axis, matching
                // the axis constants of the enclosing class.
                markerVisual.ShapeAxis.PlotExpression = categoricalPlotExpressions[2];
                SetTrellisAxis(adapter.Trellis, null, categoricalPlotExpressions[1], allowIndividualScaling: true);

                var measurePlotExpressions = GenerateMeasuresPlotExpressions(Permutation.MeasurePermutation, useRowCountIfEmpty: true);
                // Size takes measure axis 0, which falls back to row count when no measure was
                // assigned, e.g. when the only numerical columns are the coordinates.
                markerVisual.SizeAxis.PlotExpression = measurePlotExpressions[0];

                // Continuous color wins when measure axis 1 received a column; otherwise color
                // uses categorical axis 0, which may itself be empty.
                var hasMeasuresForColor = Permutation.MeasurePermutation[1].Any();
                markerVisual.ColorAxis.PlotExpression = hasMeasuresForColor ? measurePlotExpressions[1] : categoricalPlotExpressions[0];
                adapter.LoadDefaultLayers();

                adapter.ResetViewExtent();

                title = Resources.MarkerMapChartLongLatRecommendation_CreateVisualCore_Title;
                // Here only a null size description falls back to the row-count text.
                var measureDescriptor = GetExpressionDescription(markerVisual.SizeAxis.PlotExpression) ?? Resources.BaseRecommendation_CreateVisualCore_row_count;
                var colorDescriptor = GetExpressionDescription(markerVisual.ColorAxis.PlotExpression);
                var shapeDescriptor = GetExpressionDescription(markerVisual.ShapeAxis.PlotExpression);
                // There are three description forms: both color and shape are described, neither
                // is, or exactly one is, in which case the non-null one fills the second slot.
                if (colorDescriptor != null && shapeDescriptor != null)
                {
                    description = Localization.FormatInvariant(Resources.MarkerMapChartLongLatRecommendation_CreateVisualCore_View__0__over__1__and__2__, measureDescriptor, colorDescriptor, shapeDescriptor);
                }
                else if (colorDescriptor == null && shapeDescriptor == null)
                {
                    description = Localization.FormatInvariant(Resources.MarkerMapChartLongLatRecommendation_CreateVisualCore_View__0__, measureDescriptor);
                }
                else
                {
                    description = Localization.FormatInvariant(Resources.MarkerMapChartLongLatRecommendation_CreateVisualCore_View__0__over__1__, measureDescriptor, colorDescriptor ?? shapeDescriptor);
                }

                return adapter;
            }
        }
    }
}
