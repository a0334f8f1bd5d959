/*
 * Hosts a map chart in the web UI. It wraps a MapChartWebViewControl and listens to four events
 * from its view: right-click, layer-widget right-click, pick-and-mark readiness and marker-size
 * changes. Right clicks become drop-down menus that are sent to the browser as script.
 * GenerateContextMenuItems supplies location, licensed-tool, image-editing and auto-zoom items
 * ahead of the base items. The edit-image item built last is kept so that a later
 * "DropDownMenuItemClicked" callback, passed through ApplyActionCore and DropDownMenuItemSelected,
 * can be matched to it by identifier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Application.WebView.Json;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Forms.Framework;
using Elteno.Dxp.Web.Forms.Framework.DropDownMenu;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
	[DoNotUseOutsideAssembly]
	internal class MapChartWebControl : VisualizationWebControl<MapChart>
	{
		private TrellisPageSelectorWebControl pageSelector;
		private readonly MapChartWebViewControl plotControl;
		/// <summary>
		/// Set by GenerateContextMenuItems in author mode and by LayerHandlerWidgetRightClick, and
		/// replaced each time, so only the most recently built edit-image item can be matched when
		/// a menu item is clicked.
		/// </summary>
		private MapChartEditImageDropDownMenuItem currentEditImageItem;

		public MapChartWebControl(MapChart mapChart) : base(mapChart)
		{
			plotControl = new MapChartWebViewControl(mapChart);
			plotControl.View.RightClick += MapChartControlRightClick;
			plotControl.View.LayerHandlerRightClick += LayerHandlerWidgetRightClick;
			plotControl.View.OnReadyForPickAndMark += ViewOnOnReadyForPickAndMark;
			plotControl.View.MarkerSizeUpdated += ViewOnMarkerSizeUpdated;
		}

		internal override void AttachChildren()
		{
			base.AttachChildren();
			AddPlotControl(plotControl, DockStyle.Fill);

			// The null check stops a repeated AttachChildren from adding a second page selector.
			// On other devices none is created, which is why Dispose uses a null-conditional call
			// on it.
			if (IsMobileTouch && pageSelector == null)
			{
				pageSelector = new TrellisPageSelectorWebControl(VisualContent.Trellis);
				AddPlotControl(pageSelector, DockStyle.Right);
			}
		}

		protected override bool OverrideContextMenu => true;

		protected override void DropDownMenuItemSelected(object sender, DropDownMenuEventArgs e)
		{
			// An edit-image item is found by comparing its identifier with the clicked argument
			// and is run directly. Every other identifier goes to the base handler.
			if ((currentEditImageItem != null) && (currentEditImageItem.Identifier.EqualsOrdinal(e.Arguments)))
			{
				currentEditImageItem.OnClicked();
			}
			else
			{
				base.DropDownMenuItemSelected(sender, e);
			}
		}

		/// <summary>
		/// This is an iterator, so nothing below runs, and currentEditImageItem is not replaced,
		/// until the caller enumerates the result.
		/// </summary>
		protected override IEnumerable<DropDownMenuItem> GenerateContextMenuItems(System.Drawing.Point point)
		{
			bool coordinatesOutOfBounds = false;
			// Converts the clicked pixel to map coordinates. The callback flags points that fall
			// outside the map, and PointD.Empty is treated as having no usable location.
			var mapCoordinates = plotControl.View.GetMapCoordinatesFromPoint(
				new Dxp.Application.Visuals.Components.PointD(point.X, point.Y),
				() => coordinatesOutOfBounds = true
			);
			if (mapCoordinates != Dxp.Application.Visuals.Components.PointD.Empty)
			{
				yield return new MapChartCopyLocationDropDownMenuItem(mapCoordinates);
				
				var toolRegistry = this.GetService<ToolRegistry>();
				var licenseManager = this.GetService<Elteno.Dxp.Framework.License.LicenseManager>();
				var toolHandler = this.GetService<IToolHandler>();

				// the tools can access the plot to get the current mouse coordinates in the map
				object GetToolContext() => new MapChartCoordinatesContext(new System.Drawing.PointF((float)mapCoordinates.X, (float)mapCoordinates.Y));

				// GetToolContext builds a fresh context from the same coordinates on every call,
				// so each visibility check and each menu item gets its own instance.
				var tools = toolRegistry.GetLicensedTools(licenseManager, typeof(MapChartCoordinatesContext), MenuCategory.Default, MenuCategory.EngineeringInternal)
										.Where(t => t.SupportsPrompting) // sort out tools with missing prompt UI
										.Where(t => t.InternalIsVisible(GetToolContext()));

				foreach (var tool in tools)
				{
					yield return new ToolDropDownMenuItem(tool, toolHandler, GetToolContext);
				}
			}
			if (plotControl.IsInAuthorMode)
			{
				var imageLayers = VisualContent.Layers.Where(l => l is ImageLayer).ToList();
				// FindLast picks the last image layer, in layer order, that contains the point in
				// WGS84 and is enabled and valid. If none qualifies, imageLayer is null and the
				// edit item is still built with it.
				var imageLayer = imageLayers.FindLast(layer => mapCoordinates != Dxp.Application.Visuals.Components.PointD.Empty &&
															   layer.Extent.Contains(mapCoordinates, Dxp.Application.Visuals.Maps.Projection.Wgs84) &&
															   !coordinatesOutOfBounds &&
															   layer.Enabled &&
															   layer.IsValid) as ImageLayer;
				currentEditImageItem = new MapChartEditImageDropDownMenuItem(imageLayer, VisualContent.Projection, (sender, args) =>
				{
					plotControl.View.ChangeEditModeState(imageLayers, imageLayer);
				});
				yield return currentEditImageItem;
				yield return new MapChartQuickAutoZoomDropDownMenuItem(plotControl.View.Model);
			}
			// Base menu items always come after the map-specific ones.
			foreach (var item in base.GenerateContextMenuItems(point))
			{
				yield return item;
			}
		}

		protected override bool ApplyActionCore(string callbackIdentifier, string arguments)
		{
			// The browser reports a menu click with the item identifier as the arguments.
			// Returning true marks the callback as handled.
			if ("DropDownMenuItemClicked".Equals(callbackIdentifier, StringComparison.Ordinal))
			{
				DropDownMenuItemSelected(this, new DropDownMenuEventArgs(arguments, null));
				return true;
			}

			return base.ApplyActionCore(callbackIdentifier, arguments);
		}

		protected override VisualPropertiesWebControl<MapChart> CreatePropertiesControl()
		{
			// Professional users get the generic simple properties button, and all others get the
			// map-specific one.
			return IsProfessional ? new VisualContentSimplePropertiesButton<MapChart>(VisualContent, GetPlotWebViewId())
				: new MapChartPropertiesButton(VisualContent, GetPlotWebViewId());
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				plotControl.View.RightClick -= MapChartControlRightClick;
				plotControl.View.LayerHandlerRightClick -= LayerHandlerWidgetRightClick;
				plotControl.View.OnReadyForPickAndMark -= ViewOnOnReadyForPickAndMark;
				plotControl.View.MarkerSizeUpdated -= ViewOnMarkerSizeUpdated;
				plotControl.Dispose();
				pageSelector?.Dispose();
			}
			base.Dispose(disposing);
		}

		protected override Guid GetPlotWebViewId()
		{
			return plotControl.View.Id;
		}

		private void MapChartControlRightClick(object sender, JsonPoint point)
		{
			// The menu JSON and the click point are written into a script call that opens the
			// client drop-down for this control's Id.
			var dropDownMenuItems = OverrideInitContextMenu(new JsonPoint(point.x, point.y));
			string contextMenuItemsJson = DropDownMenuItem.ToJson(dropDownMenuItems);
			EnqueueScript(Id, sb => sb.AppendFormat("Elteno.Controls.DropDownMenu.initialize('{0}', {1}, {2});", Id, contextMenuItemsJson, point));
		}

		private void LayerHandlerWidgetRightClick(JsonPoint point, string layerId)
		{
			var dropDownMenuItems = new List<DropDownMenuItem>();
			// Layers are matched by comparing the string form of their DocumentNodeId with the id
			// sent from the widget.
			var mapLayer = plotControl.View.Model.Layers.FirstOrDefault(layer => layer.DocumentNodeId.ToString() == layerId);
			if (mapLayer is ImageLayer imageLayer)
			{
				var menuItem = new MapChartEditImageDropDownMenuItem(imageLayer, plotControl.View.Model.Projection, (sender, args) =>
				{
					var imageLayers = plotControl.View.Model.Layers.Where(l => l is ImageLayer).ToList();
					plotControl.View.ChangeEditModeState(imageLayers, imageLayer);
				});
				currentEditImageItem = menuItem;

				// Outside author mode the edit item still appears in the menu, but disabled.
				if (!plotControl.IsInAuthorMode)
				{
					menuItem.Enabled = false;
				}
				dropDownMenuItems.Add(menuItem);
			}
			// When the layer is not an image layer, the empty list is still sent, so the client
			// gets an empty menu.
			string contextMenuItemsJson = DropDownMenuItem.ToJson(dropDownMenuItems);
			EnqueueScript(Id, sb => sb.AppendFormat("Elteno.Controls.DropDownMenu.initialize('{0}', {1}, {2});", Id, contextMenuItemsJson, point));
		}

		private void ViewOnOnReadyForPickAndMark(object sender, Elteno.Dxp.Internal.Utilities.EventArgs<Dxp.Application.Visuals.Components.VisualizationIssueCollection> eventArgs)
		{
			UpdateIssues(eventArgs.Value);
		}

		private void ViewOnMarkerSizeUpdated(object sender, Dxp.Application.Visuals.MarkerSizeState state)
		{
			// Keeps the legend's marker size in step with the size reported by the map view.
			LegendControl.View.MarkerSizeState = state;
		}
	}
}
