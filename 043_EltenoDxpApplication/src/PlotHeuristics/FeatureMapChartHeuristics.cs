/*
 * Ranks and builds feature map chart recommendations for selections that contain geocoding
 * columns. The constructor separates the other categorical columns from the geocoding ones;
 * ComputeRank uses both groups to give Highest or None, and CreateRecommendations spreads the
 * other categoricals over the trellis axis and all numerical columns over the one color measure.
 * Each FeatureMapChartRecommendation keeps handles to the geocoding columns:
 * PrepareCreateVisualCore readies them in the document, and CreateVisualCore geocodes the first
 * layer with them and puts them in the trellis panel expression. A failed geocode is logged and
 * the visual is still built.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.MapComponents;
using Elteno.Dxp.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.PlotHeuristics
{
    internal class FeatureMapChartHeuristics : MapChartHeuristics
    {
        /// <summary>
        /// Trellis and Measure share index 0 but index different permutations, categorical and
        /// measure.
        /// </summary>
        private static readonly int[] AxisHierarchyOrder = new[] { Trellis };
        private static readonly int[] PrimaryCategoricalAxes = new int[] { };
        private static readonly int[] PrimaryMeasureAxes = new[] { Measure };
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(FeatureMapChartHeuristics));
        private const int Measure = 0;
        private const int Trellis = 0;

        /// <summary>
        /// Computed once in the constructor; ComputeRank and CreateRecommendations both rely on it.
        /// </summary>
        private readonly List<DataColumn> categoricalColumnsExcludingGeoColumns;

        /// <summary>
        /// All or nothing: Highest needs no time columns, one to three suitable geocoding columns,
        /// at most three other categoricals and at most one numerical column; two numerical columns
        /// give None.
        /// </summary>
        protected override Rank ComputeRank()
        {
            if (SelectedColumns.TimeColumns.Count > 0)
            {
                return Rank.None;
            }
            // All is true for an empty list, so this passes with no geocoding columns; the count
            // check below still returns None then.
            if (!SelectedColumns.GeocodingColumnRulePairs.All(GeocodingTypeIsSuitableForFeatureMapChartRecommendation))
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

        /// <summary>
        /// The column's own GeocodingType property wins over the rule's; with neither the pair is
        /// unsuitable. City and Zipcode are excluded, any other type string passes.
        /// </summary>
        private static bool GeocodingTypeIsSuitableForFeatureMapChartRecommendation(GeocodingColumnRulePair geocodingColumnRulePair)
        {
            string geocodingType;
            if (geocodingColumnRulePair.Column.Properties.HasPropertyValue("GeocodingType"))
            {
                geocodingType = (string)geocodingColumnRulePair.Column.Properties.GetProperty("GeocodingType");
            }
            else if (geocodingColumnRulePair.Rule != null)
            {
                geocodingType = geocodingColumnRulePair.Rule.GeocodingType;
            }
            else
            {
                Log.Debug("Geocoding columns had no geocoding type.");
                return false;
            }

            return geocodingType != "City" && geocodingType != "Zipcode";
        }

        public FeatureMapChartHeuristics(SelectedColumns selectedColumns)
            : base(selectedColumns)
        {
            // Matching is by name: a categorical column is dropped if any geocoding pair's column
            // has the same name.
            categoricalColumnsExcludingGeoColumns = SelectedColumns.CategoricalColumns
                .Where(col => SelectedColumns.GeocodingColumnRulePairs.All(gcrp => gcrp.Column.Name != col.Name)).ToList();
        }


        internal override void CreateRecommendations(DrillDown drillDown, List<Recommendation> recommendations, IRecommendationInput input)
        {
            // ComputeRank already gives None for this case; nothing could be placed on the map.
            if (SelectedColumns.GeocodingColumnRulePairs.Count == 0)
            {
                throw new InvalidOperationException("Map chart without geocoding columns is not valid.");
            }

            var categoricalDistributions =
                GenerateAllDistributionsWithEvenDistributionsFirst(new int[] { 0 }, new int[] { 0 }, categoricalColumnsExcludingGeoColumns.Count);

            // All numerical columns go to the single color measure axis, which ComputeRank limits
            // to zero or one column.
            int[] measuresDistribution = { SelectedColumns.NumericalColumns.Count };
            List<ColumnDistribution> expectedDistributions =
                    ColumnDistribution.CrossProduct(categoricalDistributions, measuresDistribution);
            var currentRecommendationIndex = 0;
            CreateRecommendationsForEachDistribution(
               this.SelectedColumns.DataTable,
               categoricalColumnsExcludingGeoColumns,
               this.SelectedColumns.NumericalColumns,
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
               (drillDownInfo, dataTable, permutation, input2, heuristics) => FeatureMapChartRecommendation.Create(drillDownInfo, dataTable, permutation,
                 SelectedColumns.GeocodingColumnRulePairs.Select(c => c.Column).ToList(), input, heuristics)
               );
        }

        internal class FeatureMapChartRecommendation : Recommendation
        {
            /// <summary>
            /// Kept as document node handles; GeoColumns resolves them to their nodes on each read.
            /// </summary>
            private readonly List<DocumentNodeHandle<DataColumn>> geoColumns;

            public FeatureMapChartRecommendation(DrillDownInfo drillDownInfo, DataTable dataTable, ColumnPermutation permutation, List<DataColumn> geoColumns, IRecommendationInput input, BasePlotHeuristics heuristics)
                : base(drillDownInfo, dataTable, permutation, input, heuristics)
            {
                this.geoColumns = geoColumns.ConvertAll(column => new DocumentNodeHandle<DataColumn>(column));
            }

            public static FeatureMapChartRecommendation Create(DrillDownInfo drillDownInfo, DataTable dataTable, ColumnPermutation permutation, List<DataColumn> geoColumns, IRecommendationInput input, BasePlotHeuristics heuristics)
            {
                return new FeatureMapChartRecommendation(drillDownInfo, dataTable, permutation, geoColumns, input, heuristics);
            }

            internal override string PreparationTitle
            {
                get { return Resources.MapPlotDefaultTitle; }
            }

            private List<DataColumn> GeoColumns
            {
                get
                {
                    return geoColumns.ConvertAll(
                        delegate(DocumentNodeHandle<DataColumn> handle)
                        {
                            return handle.Node;
                        });
                }
            }

            internal override string SkeletonPath
            {
                get { return "Images/Application/Visualizations/Skeleton_mapchart.svg"; }
            }

            /// <summary>
            /// Every feature map recommendation asks for preparation; its PrepareCreateVisualCore
            /// adds geocoding preparation to the base steps.
            /// </summary>
            internal override bool NeedPrepareCore()
            {
                return true;
            }

            protected override IVisualizationAdapter<T> CreateVisualCore<T>(IVisualizationAdapterFactory<T> factory, out string title, out string description)
            {
                var mapChartAdapter = factory.CreateFeatureMapChart(MainDataTable);

                // The first layer must be a data layer whose visualization is a feature layer, or
                // the casts throw InvalidCastException.
                var featureLayerVisualizationAdapter = (IFeatureLayerVisualizationAdapter<T>)((IMapChartDataLayerAdapter<T>)mapChartAdapter.Layers.First()).Visualization;

                featureLayerVisualizationAdapter.Data.DataTableReference = MainDataTable;

                List<DataColumn> usedGeoColumns;
                // On failure only a debug message is logged, and the build goes on with whatever
                // usedGeoColumns TryGeocode returned.
                if (!TryGeocode(featureLayerVisualizationAdapter, featureLayerVisualizationAdapter.GeocodingAxis, GeoColumns, out usedGeoColumns))
                {
                    Log.DebugFormat("Failed to geocode {0}.", string.Join(", ", GeoColumns.Select(col => col.Name)));
                }

                var measures = Permutation.MeasurePermutation[Measure];
                featureLayerVisualizationAdapter.ColorAxis.PlotExpression = GenerateMeasuresPlotExpression(measures, true);

                var categoricalPlotExpressions = GenerateCategoricalPlotExpressions(Permutation.CategoricalPermutation);
                // The geocoding columns actually used lead the panel expression, followed by the
                // trellis categoricals.
                var trellisPlotExpression = GenerateCategoricalPlotExpression(usedGeoColumns).Add(categoricalPlotExpressions[Trellis]);
                SetTrellisAxis(mapChartAdapter.Trellis, null, trellisPlotExpression, true);
                mapChartAdapter.LoadDefaultLayers();

                title = Resources.FeatureMapChartRecommendation_CreateVisualCore_Title;
                // With panel expressions the description names color, geocoding and panel
                // expressions; otherwise only color and geocoding.
                if (mapChartAdapter.Trellis.PanelAxis.PlotExpression.AxisExpressions.Count > 0)
                {
                    description = Localization.FormatInvariant(Resources.FeatureMapChartRecommendation_CreateVisualCore_Description_Show__0__per__1__and__2__, GetExpressionDescription(featureLayerVisualizationAdapter.ColorAxis.PlotExpression), GetExpressionDescription(featureLayerVisualizationAdapter.GeocodingAxis.PlotExpression), GetExpressionDescription(mapChartAdapter.Trellis.PanelAxis.PlotExpression));
                }
                else
                {
                    description = Localization.FormatInvariant(Resources.FeatureMapChartRecommendation_CreateVisualCore_Description_View__0__per__1__, GetExpressionDescription(featureLayerVisualizationAdapter.ColorAxis.PlotExpression), GetExpressionDescription(featureLayerVisualizationAdapter.GeocodingAxis.PlotExpression));
                }
                return mapChartAdapter;
            }

            /// <summary>
            /// Base preparation runs first, then the geocoding columns are prepared in the given
            /// document.
            /// </summary>
            protected override void PrepareCreateVisualCore(Document document)
            {
                base.PrepareCreateVisualCore(document);
                PrepareForGeocoding(GeoColumns, document);
            }
        }

    }
}
