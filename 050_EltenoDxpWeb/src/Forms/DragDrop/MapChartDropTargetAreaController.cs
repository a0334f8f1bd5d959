/*
 * Adds map-chart drop targets on top of the trellis-plot ones. In author mode, when a column is
 * dragged, it also enables the area and appends a column with targets that add a new feature layer
 * or marker layer. Those layers are built from the data table of the first dragged column. Axis
 * targets come only from the interactive layer: a marker layer offers color, plus size and shape
 * unless tiled markers are on, and a feature layer offers color alone.
 */
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Maps;
using MapChart = Elteno.Dxp.Application.Visuals.Maps.MapChart;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Web.Forms.DragDrop
{
	internal class MapChartDropTargetAreaController : TrellisPlotDropTargetAreaController<MapChart>
	{
		public MapChartDropTargetAreaController(MapChart visualization) : base(visualization)
		{
		}

		/// <summary>
		/// Runs the base population first. Everything after it applies only in author mode and
		/// needs at least one dragged column.
		/// </summary>
		public override void PopulateDropTargetArea(DocumentNode model, JsonBundle dragEventArgs, DropTargetArea area, IWebAnalysis webAnalysis)
		{
			MapChart plot = (MapChart)model;

			base.PopulateDropTargetArea(model, dragEventArgs, area, webAnalysis);

			if (!webAnalysis.IsInAuthorMode)
				return;

			IList<DataColumn> columns = DropTargetArea.GetDataColumns(plot, dragEventArgs);
			if (columns.Count == 0)
				return;

			// Sets the area enabled here, so the add-layer targets can be used whenever a column
			// is dragged in author mode.
			area.Enabled = true;

			area.AddColumnSeparator();

			DataColumn column = columns[0];
			// The new layer uses the data table that owns the first dragged column, not the map's
			// current table, and that table's name goes into both tooltips.
			DataTable dataTable = column.Context.GetAncestor<DataTable>();

			DropTargetRow newVisualizationRoot = area.AddColumn().AddRow();
			// Each drop ignores its argument and calls AddLayerWithHeuristics with the layer type,
			// the captured table and true.
			newVisualizationRoot.AddTarget("Images/DropTargets/MapChart-FeatureLayer-AddNew.svg", Localization.Format(WebControlResources.DropTargetDescription_MapChartFeatureLayerAddNew, column.Name, dataTable.Name), _ => plot.Layers.AddLayerWithHeuristics(MapChartLayerTypeIdentifiers.FeatureLayer, dataTable, true));
			newVisualizationRoot.AddTarget("Images/DropTargets/MapChart-Marker-LayerAddNew.svg", Localization.Format(WebControlResources.DropTargetDescription_MapChartMarkerLayerAddNew, column.Name, dataTable.Name), _ => plot.Layers.AddLayerWithHeuristics(MapChartLayerTypeIdentifiers.MarkerLayer, dataTable, true));
		}

		protected override void AddDropTargetsForPlotSpecificAxes(MapChart visualization, DropTargetArea area, string displayText, JsonBundle dragEventArgs)
		{
			base.AddDropTargetsForPlotSpecificAxes(visualization, area, displayText, dragEventArgs);

			// With no interactive layer, only the base axis targets remain.
			LayerVisualization interactiveLayer = visualization.InteractiveLayerVisualization;
			if (interactiveLayer == null)
				return;

			if (interactiveLayer is MarkerLayerVisualization markerLayer)
			{
				// Marker targets are bound to the marker layer's own data table.
				Action<IDataAxis, string, string> addAxisTargetMethod = area.CreateAddAxisTargetMethod(visualization, displayText, markerLayer.Data.DataTableReference, dragEventArgs);

				addAxisTargetMethod.Invoke(markerLayer.ColorAxis, "Images/DropTargets/ColorBy.svg", WebControlResources.DropTargetDescriptionColorAxis);

				MarkerLayerVisualization markerLayerVisualization = markerLayer;
				// The size and shape targets are left out while tiled markers are on.
				if (!markerLayerVisualization.ScatterLayer.IsTiledMarkersOn)
				{
					addAxisTargetMethod(markerLayerVisualization.SizeAxis, "Images/DropTargets/SizeBy.svg", WebControlResources.DropTargetDescriptionSizeAxis);
					addAxisTargetMethod(markerLayerVisualization.ShapeAxis, "Images/DropTargets/ShapeBy.svg", WebControlResources.DropTargetDescriptionShapeAxis);
				}
			}
			else if (interactiveLayer is FeatureLayerVisualization featureLayer)
			{
				DataTable dataTable = featureLayer.Data.DataTableReference;
				Action<IDataAxis, string, string> addAxisTargetMethod = area.CreateAddAxisTargetMethod(visualization, displayText, dataTable, dragEventArgs);

				addAxisTargetMethod.Invoke(featureLayer.ColorAxis, "Images/DropTargets/ColorBy.svg", WebControlResources.DropTargetDescriptionColorAxis);
			}
		}
	}
}
