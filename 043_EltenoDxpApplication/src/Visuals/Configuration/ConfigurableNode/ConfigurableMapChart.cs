/*
 * Builds the configuration-tree node for a map chart, mainly the "add layer" menu and the code
 * that runs when one of its items is picked. GetAddMenuItems offers six layer types. Marker and
 * feature layers get a submenu listing data tables and library geocoding hierarchies. Every menu
 * action goes through AddMapChartLayer, which creates the layer on the chart's layer collection.
 * When a table must come from the geocoding library, LoadLibraryGeocodingFile loads it inside an
 * aggregated document transaction. The active node then moves to the new layer, under the chart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.MapComponents;
using Elteno.Dxp.Application.Visuals.MapComponents.Geocoding;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.Configuration.ConfigurableNode
{
	using MapChart = Elteno.Dxp.Application.Visuals.Maps.MapChart;
	using MapChartLayer = Elteno.Dxp.Application.Visuals.Maps.MapChartLayer;
    /// <summary>
    /// Configuration node for a map chart, whose child nodes are its layers.
    /// </summary>
    internal class ConfigurableMapChart : ConfigurableParentVisualization<MapChart>
	{
		public ConfigurableMapChart(MapChart visualization)
            :base(visualization){ }

        /// <summary>
        /// Fires when tables are added to or removed from the data manager, or when any table's
        /// Name or IncludeInAxisControls changes. Those are the inputs GenerateDataTablesList
        /// reads, so the submenus are rebuilt when they change.
        /// </summary>
        private Trigger GetUpdateTriggerForMenuItems() 
        {
            var dataManager = Visualization.RequireService<DataManager>();

            return Trigger.CreateCompositeTrigger(
                Trigger.CreatePropertyTrigger(
                    dataManager.Tables,
                    DataTableCollection.PropertyNames.Items),
                Trigger.CreateSubTreeTrigger(
                    dataManager.Tables,
                    typeof(DataTable),
                    DataTable.PropertyNames.Name,
                    DataTable.PropertyNames.IncludeInAxisControls));
        }

        /// <summary>
        /// Combines the base metadata trigger with the menu-item trigger, so that a change to the
        /// table list also refreshes this node's metadata and menus.
        /// </summary>
        public override Trigger GetMetadataTrigger() =>
            Trigger.CreateCompositeTrigger(base.GetMetadataTrigger(), GetUpdateTriggerForMenuItems());

		/// <summary>
		/// Yields one add action per layer type, in the order of the list below, which is the order
		/// shown in the menu. The Select is lazy, so these actions are built each time the result
		/// is enumerated.
		/// </summary>
		public override IEnumerable<ConfigurableNodeAddAction> GetAddMenuItems()
		{
            var layerTypeIds = new List<MapChartLayerTypeIdentifier> 
			{
				MapChartLayerTypeIdentifiers.StandardTileLayer,
				MapChartLayerTypeIdentifiers.TmsLayer,
				MapChartLayerTypeIdentifiers.ImageLayer,
				MapChartLayerTypeIdentifiers.MarkerLayer,
                MapChartLayerTypeIdentifiers.FeatureLayer,
                MapChartLayerTypeIdentifiers.WebMapServiceLayer
			};

            var dataManager = Visualization.RequireService<DataManager>();

			return layerTypeIds.Select(identifier =>
			{
				var mapChart = Visualization;

				// Only marker and feature layers need a data source, so only they get a submenu.
				// The other layer types get null and act directly when clicked.
				var dataTablesList = identifier == MapChartLayerTypeIdentifiers.MarkerLayer
                    || identifier == MapChartLayerTypeIdentifiers.FeatureLayer 
					? GenerateDataTablesList(mapChart, identifier, dataManager) 
					: null;

				return new ConfigurableNodeAddAction(identifier.Name,
				                                     identifier.GetTooltipFromLayer(),
				                                     identifier.GetIconIdentifier(),
				                                     context =>
				                                     {
				                                         // Called with no table or geocoding id, so for
				                                         // marker and feature layers this returns null.
				                                         var layer = AddMapChartLayer(mapChart, identifier.Name);
				                                         // A null layer means nothing was added, so the
				                                         // active node is left unchanged.
				                                         if (layer != null)
				                                             context.SetActiveConfigurableNode(layer.DocumentNodeId, mapChart.DocumentNodeId);
				                                     },
				                                     dataTablesList);
			});
		}

        /// <summary>
        /// Maps a layer type name to AddLayerWithHeuristics and returns the created layer, or null.
        /// It returns null when layerType matches none of the six identifier names, or when a
        /// non-null layer is passed, because every branch requires layer == null. It also returns
        /// null for marker and feature layers when no data table can be resolved.
        /// </summary>
        internal static MapChartLayer AddMapChartLayer(MapChart mapChart, string layerType, string dataTableName = null, string geocodingTableId = null, MapChartLayer layer = null)
        {
            MapChartLayer newLayer = null;
            // The branches are independent ifs rather than else-ifs. Only one can match, because
            // each compares layerType against a different identifier name.
            if (layerType == MapChartLayerTypeIdentifiers.TmsLayer.Name && layer == null)
            {
                newLayer = mapChart.Layers.AddLayerWithHeuristics(MapChartLayerTypeIdentifiers.TmsLayer, null, false);
            }
            if (layerType == MapChartLayerTypeIdentifiers.StandardTileLayer.Name && layer == null)
            {
                newLayer = mapChart.Layers.AddLayerWithHeuristics(MapChartLayerTypeIdentifiers.StandardTileLayer, null, false);
            }
            if (layerType == MapChartLayerTypeIdentifiers.WebMapServiceLayer.Name && layer == null)
            {
                newLayer = mapChart.Layers.AddLayerWithHeuristics(MapChartLayerTypeIdentifiers.WebMapServiceLayer, null, false);
            }
            if (layerType == MapChartLayerTypeIdentifiers.MarkerLayer.Name && layer == null)
            {
                // A data layer needs a table name or a library id. With neither, there is nothing
                // to bind, so the method returns null instead of adding an empty layer.
                if (dataTableName == null && geocodingTableId == null)
                    return null;

                // A table already in the document with an ordinally equal name is used first. The
                // library is consulted only when no such table exists.
                var dataTable = mapChart.GetService<DataManager>().Tables.FirstOrDefault(t => t.Name.EqualsOrdinal(dataTableName));
                if (geocodingTableId != null && dataTable == null)
                {
                    var document = mapChart.Context.GetService<Document>();
                    // Guid.Parse throws FormatException if geocodingTableId is not a GUID string.
                    // The menu passes libraryEntry.Id.ToString(), which parses back to the same
                    // id.
                    dataTable = LoadLibraryGeocodingFile(Guid.Parse(geocodingTableId), document);
                }
                // The table stays null if the library load was cancelled or found nothing. In that
                // case no layer is added and null is returned.
                if (dataTable != null)
                {
                    newLayer = mapChart.Layers.AddLayerWithHeuristics(MapChartLayerTypeIdentifiers.MarkerLayer, dataTable, true);
                }
            }
            if (layerType == MapChartLayerTypeIdentifiers.FeatureLayer.Name && layer == null)
            {
                if (dataTableName == null && geocodingTableId == null)
                    return null;

                // Same lookup as the marker branch: an existing document table first, then the
                // geocoding library.
                var dataTable = mapChart.GetService<DataManager>().Tables.FirstOrDefault(t => t.Name.EqualsOrdinal(dataTableName));
                if (geocodingTableId != null && dataTable == null)
                {
                    var document = mapChart.Context.GetService<Document>();
                    dataTable = LoadLibraryGeocodingFile(Guid.Parse(geocodingTableId), document);
                }
                if (dataTable != null)
                {
                    newLayer = mapChart.Layers.AddLayerWithHeuristics(MapChartLayerTypeIdentifiers.FeatureLayer, dataTable, true);
                }
            }
            if (layerType == MapChartLayerTypeIdentifiers.ImageLayer.Name && layer == null)
            {
                newLayer = mapChart.Layers.AddLayerWithHeuristics(MapChartLayerTypeIdentifiers.ImageLayer, null, false);
            }
            
            return newLayer;
        }

        /// <summary>
        /// Builds the data-source submenu for a marker or feature layer. It contains document
        /// tables whose IncludeInAxisControls is true, followed by one item per library geocoding
        /// hierarchy. Action ids combine the layer type name with "table", "hierarchy" or
        /// "hierarchy-table" plus an id or name. This keeps them distinct between the marker and
        /// feature submenus, for example "Marker Layer" + "table" + the table's Id.
        /// </summary>
        private static ConfigurableNodeAddAction[] GenerateDataTablesList(MapChart mapChart, MapChartLayerTypeIdentifier layerTypeId, DataManager dataManager)
        {
            return dataManager.Tables.Where(t => t.IncludeInAxisControls)
                                       .Select(table => new ConfigurableNodeAddAction(layerTypeId.Name + "table" + table.Id,
                                                                                       table.Name,
                                                                                       null,
                                                                                       context =>
                                                                                       {
                                                                                           // Passes the table name, so AddMapChartLayer finds
                                                                                           // this table in the data manager by ordinal name
                                                                                           // match.
                                                                                           var layer = AddMapChartLayer(mapChart, layerTypeId.Name, table.Name);
                                                                                           context.SetActiveConfigurableNode(layer.DocumentNodeId, mapChart.DocumentNodeId);
                                                                                       },
                                                                                       null))
                                       .Concat(GetGeocodingMenuItems())
                                       .ToArray();


            // Local function that reads the geocoding library cache each time it is called. It
            // pairs each hierarchy with its library entry.
            IEnumerable<ConfigurableNodeAddAction> GetGeocodingMenuItems()
            {
                var hierarchies = Geocoder
                    .GetLibraryGeocodingHierarchies(dataManager.Context.GetService<GeocodingLibraryEntryCacheService>())
                    .ToList();
                // Indexes library entries by id so that hierarchy tables can be matched back to
                // entries. ToDictionary throws if two tuples share an entry id.
                var libraryEntries = hierarchies.ToDictionary(t => t.Item2.Id, t => t.Item2);
                var geocodingHierarchiesCollection = GeocodingHierarchiesCollection
                    .FromHierarchies(hierarchies.Select(tuple => tuple.Item1), false);

                // One action per hierarchy, with a child action per library table in that
                // hierarchy. Children are ordered by TypeCount, and tables that have no library
                // entry are dropped.
                return from hierarchy in geocodingHierarchiesCollection
                       let items = from h in hierarchy.Tables.OrderBy(h => h.TypeCount)
                                   where libraryEntries.ContainsKey(h.Id)
                                   select libraryEntries[h.Id]
                       select new ConfigurableNodeAddAction(layerTypeId.Name + "hierarchy" + hierarchy.Name,
                                                             hierarchy.Name,
                                                             null,
                                                             context =>
                                                                {
                                                                    // Passes the hierarchy name as a data table name. A
                                                                    // layer is added only if the document already has a
                                                                    // table of that name, hence the null check.
                                                                    var layer = AddMapChartLayer(mapChart, layerTypeId.Name, hierarchy.Name);
                                                                    if (layer != null)
                                                                        context.SetActiveConfigurableNode(layer.DocumentNodeId, mapChart.DocumentNodeId);
                                                                },
                                                             items.Select(libraryEntry => new ConfigurableNodeAddAction(
                                                                                            layerTypeId.Name + "hierarchy-table" + libraryEntry.Id,
                                                                                            libraryEntry.Title,
                                                                                            null,
                                                                                            context =>
                                                                                                 {
                                                                                                     // Passes only the library id, so AddMapChartLayer
                                                                                                     // falls through to LoadLibraryGeocodingFile unless a
                                                                                                     // table named null is found.
                                                                                                     var layer = AddMapChartLayer(mapChart, layerTypeId.Name, geocodingTableId: libraryEntry.Id.ToString());
                                                                                                     context.SetActiveConfigurableNode(layer.DocumentNodeId, mapChart.DocumentNodeId);
                                                                                                 },
                                                                                             null))
                                                                                   .ToArray());
            }
        }

	    /// <summary>
	    /// Loads a geocoding table from the internal library under a progress display. The
	    /// aggregated transaction is committed only if the lookup completes, and rolled back
	    /// otherwise. Returns null if the lookup returns null or is cancelled.
	    /// </summary>
	    private static DataTable LoadLibraryGeocodingFile(Guid id, Document document)
	    {
	        DataTable table = null;
	        using (var transaction = document.Transactions.BeginAggregatedTransaction())
	        {
	            document.Context.GetService<ProgressService>().ExecuteWithProgress(Resources.WebMapChart_LoadLibraryGeocodingFile_ProgressTitle, Resources.WebMapChart_LoadLibraryGeocodingFile_ProgressDescription,
	                () =>
	                {
	                    // Stays false on cancellation or on a failed import or library lookup, so
	                    // the finally block rolls back any partial document changes.
	                    var succeeded = false;
	                    try
	                    {
	                        // The lookup result is a tuple whose first item is the data table. A
	                        // null result leaves table null but still counts as success.
	                        var lookupTable = Geocoder.GetGeocodingTableById(document.Data, document.Context.GetService<InternalLibraryManager>(), id, true);
	                        if (lookupTable != null)
	                        {
	                            table = lookupTable.Item1;
	                        }
	                        succeeded = true;
	                    }
	                    catch (ImportException)
	                    {
	                        // Import and library failures are both rethrown as an argument error
	                        // carrying the same user message. The finally block rolls back first.
	                        throw ExceptionHelper.Argument(Resources.AddGeocodingHierarchy_Message);
	                    }
	                    catch (LibraryException)
	                    {
	                        throw ExceptionHelper.Argument(Resources.AddGeocodingHierarchy_Message);
	                    }
	                    catch (CanceledException)
	                    {
	                    }
	                    finally
	                    {
	                        if (succeeded)
	                        {
	                            transaction.Commit();
	                        }
	                        else
	                        {
	                            transaction.Rollback();
	                        }
	                    }
	                });
	        }

	        return table;
	    }
    }
}
