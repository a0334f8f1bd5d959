/*
 * Provides shared map-chart helpers for the recommendation heuristics. TryGeocode tries to geocode
 * a layer from a list of columns and drops leading columns until geocoding succeeds or one column
 * is left. PrepareForGeocoding warms caches before recommendations are built. It preloads the
 * library tables of the geocoding hierarchy that best matches the columns, then asks the map tile
 * layer for tile metadata from the default map service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.MapComponents;
using Elteno.Dxp.Application.Visuals.MapComponents.Geocoding;
using Elteno.Dxp.Application.Visuals.MapComponents.Rendering;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.PlotHeuristics
{
	[DoNotUseOutsideAssembly]
	internal abstract class MapChartHeuristics : BasePlotHeuristics
	{
		protected MapChartHeuristics(SelectedColumns selectedColumns)
			: base(selectedColumns)
		{ }

		/// <summary>
		/// Each pass puts all remaining columns on the geocoding axis and attempts
		/// auto-configuration. For example, [A, B, C] fails and becomes [B, C]. If that fails it
		/// becomes [C], and the result for [C] is returned whether or not it succeeds. The axis
		/// keeps the expression from the last attempt.
		/// </summary>
		protected static bool TryGeocode<T>(ILayerVisualizationAdapter<T> layerVisualization, IAxisAdapter geoCodingAxis, IEnumerable<DataColumn> geoCodingColumns, out List<DataColumn> excludedColumns)
		{
			var geoColumns = new List<DataColumn>(geoCodingColumns);
			excludedColumns = new List<DataColumn>();
			while (true)
			{
				geoCodingAxis.PlotExpression = Recommendation.GenerateCategoricalPlotExpression(geoColumns);
				var success = layerVisualization.AutoConfigureGeocoding(false, false, true);
				if (success || geoColumns.Count < 2)
				{
					return success;
				}
				else
				{
					// Inserting at the front makes the exclusions end in reverse drop order: after
					// dropping A and then B, the list is [B, A].
					excludedColumns.Insert(0, geoColumns.First());
					geoColumns.RemoveAt(0);
				}
			}
		}
		
		/// <summary>
		/// An empty column list skips all of the work.
		/// </summary>
		protected static void PrepareForGeocoding(List<DataColumn> geoColumns, Document document)
		{
			using (Timing.BeginBlock("Recommendations.MapChart.PrepareForGeocoding"))
			{
				if (geoColumns.Count == 0)
				{
					return;
				}
				using (Timing.BeginBlock("Recommendations.MapChart.PrepareForGeocoding.LoadingGeocodingTables"))
				{
					var dataTable = document.Data.Tables.DefaultTableReference;
					var plotExpression = Recommendation.GenerateCategoricalPlotExpression(geoColumns);
					var dataSourceColumns = new[] { MapDataSourceColumn.XCenter, MapDataSourceColumn.YCenter };
					// The context ranks hierarchies against the default table using the center X
					// and Y source columns and the combined categorical expression for the
					// columns.
					var geocodingTablesContext = new GeocodingHierarchyRankingContext(dataTable, dataSourceColumns, plotExpression);
					var availableHierarchies = GeocodingHierarchiesCollection.FromHierarchies(Visuals.MapComponents.Geocoder.GetLibraryGeocodingHierarchies(document.Context.GetService<Visuals.MapComponents.Geocoding.GeocodingLibraryEntryCacheService>()).Select(tuple => tuple.Item1), false);//using only GeocodingHierarchy object, discarding LibraryEntry to match method's parameter type.

					const bool defaultBootstrapping = true;
					var bestHierarchy = Visuals.MapComponents.Geocoder.GetBestMatchingHierarchy(geocodingTablesContext, availableHierarchies, defaultBootstrapping);
					// When no library hierarchy matches, nothing is preloaded and the tile-cache
					// step is skipped as well.
					if (bestHierarchy == null)
					{
						return;
					}
					foreach (var geocodingTable in bestHierarchy.Tables)
					{
						var tableId = geocodingTable.Id;
						Data.Import.SbdfLibraryCacheService.Preload(document, tableId);
					}
				}
				using (Timing.BeginBlock("Recommendations.MapChart.PrepareForGeocoding.InitializeTileCache"))
				{
					var issues = new VisualizationIssueCollection();
					var provider = string.Empty;

					Uri.TryCreate(document.Context.GetService<DefaultMapServiceUriService>().DefaultMapServiceListUri, UriKind.RelativeOrAbsolute, out Uri serviceUri);

					var service = string.Empty;
					var mapExtent = GeographicExtent.WorldMercator;

					// This runs in the block named for tile-cache initialization; the returned
					// metadata is not kept here.
					StandardTileLayer.GetMapTileMetaData(issues, provider, serviceUri, service, mapExtent);
				}
			}
		}
	}
}
