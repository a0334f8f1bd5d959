/*
 * Recommends marker map charts that place markers by geocoding selected columns instead of by
 * coordinates. The heuristics class filters the geocoding columns out of the categorical columns
 * once, in its constructor, and uses that list both for ranking and for building column
 * distributions. Each permutation becomes a MarkerMapChartGeocodeRecommendation through the
 * factory lambda. That recommendation keeps the geocoding columns as document node handles and
 * prepares them for geocoding in PrepareCreateVisualCore. In CreateVisualCore it builds a single
 * marker layer colored by the geocoded columns, with the permutation's one categorical axis on the
 * trellis and the numerical columns on marker size.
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
    internal class MarkerMapChartGeocodeHeuristics : MapChartHeuristics
    {
        /// <summary>
        /// Both constants are 0 because they index different arrays of a permutation: Trellis
        /// indexes its categorical axes and Measure its measure axes, so each kind has exactly one
        /// axis here.
        /// </summary>
        private const int Measure = 0;
        private const int Trellis = 0;

        /// <summary>
        /// The trellis is the only categorical axis, which is why categorical expression 0 feeds
        /// SetTrellisAxis in CreateVisualCore.
        /// </summary>
        private static readonly int[] AxisHierarchyOrder = { Trellis };
        private static readonly int[] PrimaryCategoricalAxes = { };
        private static readonly int[] PrimaryMeasureAxes = { Measure };

        /// <summary>
        /// Computed once so that ComputeRank and CreateRecommendations work from the same set of
        /// non-geocoding categorical columns.
        /// </summary>
        private readonly List<DataColumn> categoricalColumnsExcludingGeoColumns;

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(MarkerMapChartGeocodeHeuristics));

        public MarkerMapChartGeocodeHeuristics(SelectedColumns selectedColumns) : base(selectedColumns)
        {
            // Matching is by column name, so any categorical column whose name equals a geocoding
            // column's name is dropped. Example: categoricals Country and Segment with geocoding
            // on Country leave only Segment.
            categoricalColumnsExcludingGeoColumns = SelectedColumns.CategoricalColumns.Where(col => SelectedColumns.GeocodingColumnRulePairs.All(crp => crp.Column.Name != col.Name)).ToList();
        }

        internal override void CreateRecommendations(DrillDown drillDown, List<Recommendation> recommendations, IRecommendationInput input)
        {
            // A direct call without geocoding columns fails here, while ComputeRank simply yields
            // Rank.None for the same input.
            if (SelectedColumns.GeocodingColumnRulePairs.Count == 0)
            {
                throw new InvalidOperationException("Map chart with no geocoding column configuration is not valid.");
            }

            // The single categorical axis, the trellis, receives only the non-geocoding
            // categorical columns; the geocoding columns are passed separately and never appear in
            // a permutation.
            var categoricalDistributions = BasePlotHeuristics.GenerateAllDistributionsWithEvenDistributionsFirst(new[] { 0 }, new[] { 0 }, categoricalColumnsExcludingGeoColumns.Count);
            // Every numerical column goes onto the single measure axis, e.g. one numerical column
            // gives {1} and none gives {0}.
            var measuresDistribution = new[] { SelectedColumns.NumericalColumns.Count };
            var columnDistributions = ColumnDistribution.CrossProduct(categoricalDistributions, measuresDistribution);
            // Captured by the factory lambda so every recommendation gets the same geocoding
            // column list, in the order of the rule pairs.
            var geocodingColumns = SelectedColumns.GeocodingColumnRulePairs.Select(crp => crp.Column).ToList();
            int recommendationCounter = 0;
            CreateRecommendationsForEachDistribution(
                SelectedColumns.DataTable,
                categoricalColumnsExcludingGeoColumns,
                SelectedColumns.NumericalColumns,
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
                (drillDownInfo, dataTable, permutation, input2, heuristics) => MarkerMapChartGeocodeRecommendation.Create(drillDownInfo, dataTable, permutation, geocodingColumns, input, heuristics));
        }

        protected override Rank ComputeRank()
        {
            // Any time column disqualifies the chart, as do more than three geocoding pairs or
            // more than three other categorical columns. Otherwise at least one geocoding pair
            // with at most one numerical column ranks highest. Example: two geocoding columns, one
            // other categorical and one numerical column give Rank.Highest; adding a second
            // numerical column gives Rank.None.
            if (SelectedColumns.TimeColumns.Count > 0)
            {
                return Rank.None;
            }

            if (SelectedColumns.GeocodingColumnRulePairs.Count > 3 || categoricalColumnsExcludingGeoColumns.Count > 3)
            {
                return Rank.None;
            }

            if (SelectedColumns.GeocodingColumnRulePairs.Count > 0 && SelectedColumns.NumericalColumns.Count <= 1)
            {
                return Rank.Highest;
            }

            return Rank.None;
        }

        internal class MarkerMapChartGeocodeRecommendation : Recommendation
        {
            private readonly List<DocumentNodeHandle<DataColumn>> geoColumns;

            public MarkerMapChartGeocodeRecommendation(DrillDownInfo drillDownInfo, DataTable dataTable, ColumnPermutation permutation, List<DataColumn> geoColumns, IRecommendationInput input, BasePlotHeuristics heuristics)
                : base(drillDownInfo, dataTable, permutation, input, heuristics)
            {
                // Handles are stored instead of the columns themselves; GeoColumns resolves them
                // through Node on each access, building a new list every time.
                this.geoColumns = geoColumns.ConvertAll(column => new DocumentNodeHandle<DataColumn>(column));
            }

            internal override string PreparationTitle => Resources.MapPlotDefaultTitle;

            private List<DataColumn> GeoColumns => geoColumns.ConvertAll(handle => handle.Node);

            internal override string SkeletonPath => "Images/Application/Visualizations/Skeleton_map_chart_marker.svg";

            public static new MarkerMapChartGeocodeRecommendation Create(DrillDownInfo drillDownInfo, DataTable dataTable, ColumnPermutation permutation, List<DataColumn> geoColumns, IRecommendationInput input, BasePlotHeuristics heuristics)
            {
                return new MarkerMapChartGeocodeRecommendation(drillDownInfo, dataTable, permutation, geoColumns, input, heuristics);
            }

            internal override bool NeedPrepareCore()
            {
                return true;
            }

            protected override IVisualizationAdapter<T> CreateVisualCore<T>(IVisualizationAdapterFactory<T> factory, out string title, out string description)
            {
                var adapter = factory.CreateMarkerMapChart(MainDataTable);

                // Takes the first layer of the new chart and casts it to a data layer holding a
                // marker visualization; if the first layer is of another kind,
                // InvalidCastException is thrown here.
                var mapLayer = adapter.Layers.First();
                var markerVisual = (IMarkerLayerVisualizationAdapter<T>)((IMapChartDataLayerAdapter<T>)mapLayer).Visualization;
                markerVisual.Data.DataTableReference = MainDataTable;
                // Identifier positioning works with the geocoding axis that TryGeocode configures
                // next, instead of with X and Y coordinates.
                markerVisual.PositioningMethod = PositioningMethod.Identifier;

                List<DataColumn> geocodedColumns;
                // A failed geocode is only logged at debug level and building continues; the color
                // axis below is still built from whatever list TryGeocode put in geocodedColumns.
                if (!TryGeocode(markerVisual, markerVisual.GeocodingAxis, GeoColumns, out geocodedColumns))
                {
                    Log.DebugFormat("Failed to geocode {0}.", string.Join(", ", GeoColumns.Select(col => col.Name)));
                }

                var categoricalPlotExpressions = GenerateCategoricalPlotExpressions(Permutation.CategoricalPermutation);
                // Color follows the geocoded columns as a categorical expression and shape is
                // cleared, so no permutation column reaches either axis.
                markerVisual.ColorAxis.PlotExpression = GenerateCategoricalPlotExpression(geocodedColumns, columnNames: false);
                markerVisual.ShapeAxis.PlotExpression = PlotExpressionParsed.EmptyCategorical;

                SetTrellisAxis(adapter.Trellis, null, categoricalPlotExpressions[0], allowIndividualScaling: true);

                var measures = Permutation.MeasurePermutation[0];
                // Marker maps require positive marker sizes, which are the row counts by default, so explicitly use the first measure as size.
                markerVisual.SizeAxis.PlotExpression = GenerateMeasuresPlotExpression(measures, useRowCountIfEmpty: true);
                adapter.LoadDefaultLayers();

                title = Resources.MarkerMapChartGeocodeRecommendation_CreateVisualCore_Title;
                // A null or empty size description falls back to the row-count text.
                var measureDescriptor = GetExpressionDescription(markerVisual.SizeAxis.PlotExpression);
                if (string.IsNullOrEmpty(measureDescriptor))
                {
                    measureDescriptor = Resources.BaseRecommendation_CreateVisualCore_row_count;
                }

                // The longer description, which also names the trellis expression, is used only
                // when the trellis panel axis actually holds an expression.
                if (adapter.Trellis.PanelAxis.PlotExpression.AxisExpressions.Count > 0)
                {
                    description = Localization.FormatInvariant(Resources.MarkerMapChartGeocodeRecommendation_CreateVisualCore_View__0__per__1__and__2__, measureDescriptor, GetExpressionDescription(markerVisual.GeocodingAxis.PlotExpression), GetExpressionDescription(adapter.Trellis.PanelAxis.PlotExpression));
                }
                else
                {
                    description = Localization.FormatInvariant(Resources.MarkerMapChartGeocodeRecommendation_CreateVisualCore_View__0__per__1__, measureDescriptor, GetExpressionDescription(markerVisual.GeocodingAxis.PlotExpression));
                }

                return adapter;
            }

            protected override void PrepareCreateVisualCore(Document document)
            {
                base.PrepareCreateVisualCore(document);
                // Base preparation runs first; then the geocoding columns are prepared against the
                // document.
                PrepareForGeocoding(GeoColumns, document);
            }
        }
    }
}
