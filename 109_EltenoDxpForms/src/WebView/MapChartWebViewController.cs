/*
 * Connects a map chart web view to its map chart model, builds the chart's context menus and
 * property dialogs, and keeps one nested property dialog per map layer. A published context-menu
 * message can record a clicked layer id, and the next context-menu setup then shows that layer's
 * menu instead of the plot menu. Building the plot menu converts the click point to map
 * coordinates and stores them. Adding tool items later reads those stored coordinates to offer
 * coordinate-based tools. Property requests are mapped to a page title and an owning node, and a
 * per-layer dialog kept in a container then shows that page. Dialogs whose layer is no longer
 * attached are disposed when the layer collection changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Application.WebView.Plots;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Forms.Application;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Framework.Menu;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Forms.Visuals.Actions;
using Elteno.Dxp.Forms.Visuals.Plots;
using Elteno.Dxp.Forms.Visuals.Plots.MapChartPropertyPages;
using Elteno.Dxp.Forms.WebView;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.WebView
{
	using ImageLayer = global::Elteno.Dxp.Application.Visuals.Maps.ImageLayer;
	using MapChart = global::Elteno.Dxp.Application.Visuals.Maps.MapChart;
	using MapChartLayer = global::Elteno.Dxp.Application.Visuals.Maps.MapChartLayer;
	using MapChartLayerCollection = global::Elteno.Dxp.Application.Visuals.Maps.MapChartLayerCollection;
	[DoNotUseOutsideAssembly]
	internal sealed class MapChartWebViewController
		: TrellisVisualizationWebViewController<MapChartWebView, MapChart>
	{
		/// <summary>
		/// Holds the per-layer PropertyDialog instances. GetPropertyDialog looks them up here,
		/// LayersChanged prunes them and Dispose releases them with the controller.
		/// </summary>
		private readonly IContainer nestedPropertyDialogContainer;
		/// <summary>
		/// Set from a context-menu message in HandleTopicPublished, then read and reset to
		/// Guid.Empty in InitContextMenu, so a layer menu is shown for one opening only.
		/// </summary>
		private Guid clickedLayerId;
		/// <summary>
		/// Map position found when the plot menu was last built. PointF.Empty means no position,
		/// which makes AddToolContextMenuItems add only the base items.
		/// </summary>
		private PointF rightClickCoordinates = PointF.Empty;

		#region Constructor
		public MapChartWebViewController(MapChartWebView view) : base(view)
		{
			nestedPropertyDialogContainer = new Container();
			// Re-runs LayersChanged whenever the items of the layer collection change, so dialogs
			// for removed layers do not linger in the container.
			EventManager.AddEventHandler(LayersChanged, Trigger.CreatePropertyTrigger(Model.Layers, Elteno.Dxp.Application.Visuals.Maps.MapChartLayerCollection.PropertyNames.Items));
			LayersChanged();
		}

		#endregion

		#region Visualization features

		#region Plots-specific context Menu

		/// <summary>
		/// Label-editing, label-reset and auto-zoom items appear only when visualizations can be
		/// edited. A copy-location item is added when the click maps to a position, and the
		/// image-layer edit-mode item is always added. As a side effect, this sets
		/// rightClickCoordinates for the later tool items.
		/// </summary>
		protected override ToolStripItem[] CreatePlotSpecificMenuItems()
		{
			var items = new List<ToolStripItem>();
			
			ToolStripMenuItem coordinatesItem = null;

			if (CanEditVisualizations)
			{
				ToolStripMenuItem editLabelModeItem = new ToolStripMenuItem(Resources.MapChartContextMenuEditLabelPositions);
				editLabelModeItem.CheckOnClick = true;
				editLabelModeItem.Click += OnEditLabelModeMenuItemClicked;
				items.Add(editLabelModeItem);

				ToolStripMenuItem resetLabelsItem = new ToolStripMenuItem(Resources.PlotContextMenuResetLabels);
				resetLabelsItem.Click += OnResetLabelsMenuItemClicked;
				items.Add(resetLabelsItem);

				// Label items act only on an interactive layer that is a feature layer. The layer
				// is stored in each item's Tag, which is where the click handlers read it back.
				var layer = Model.InteractiveLayerVisualization as FeatureLayerVisualization;
				if (layer != null)
				{
					// Editing label positions needs a valid label column whose labels are not
					// hidden. Resetting also needs at least one moved label.
					bool isValidLabelColumn = layer.LabelColumn.IsValid && layer.LabelVisibility != LabelVisibility.None;
					bool hasMovedLabels = layer.MovedMapLabelsDictionary.Count > 0;
					editLabelModeItem.Checked = layer.EditLabelPositionsMode;
					editLabelModeItem.Enabled = isValidLabelColumn;
					editLabelModeItem.Tag = layer;

					resetLabelsItem.Enabled = isValidLabelColumn && hasMovedLabels;
					resetLabelsItem.Tag = layer;
				}
				else
				{
					editLabelModeItem.Checked = false;
					editLabelModeItem.Enabled = false;
					resetLabelsItem.Enabled = false;
				}

				ToolStripMenuItem quickAutoZoomItem = new ToolStripMenuItem(Resources.MapChartContextMenuQuickAutoZoom);
				quickAutoZoomItem.Checked = Model.AutoZoom;
				quickAutoZoomItem.Click += OnQuickAutoZoomMenuItemClicked;
				items.Add(quickAutoZoomItem);
			}

			bool coordinatesOutOfBounds = false;
			// Converts the menu's opening offset into map coordinates. The callback flags a point
			// that converts but falls outside the map extent. The code treats PointD.Empty as
			// meaning no coordinates were produced.
			var mapCoordinates = this.View.GetMapCoordinatesFromPoint(new Elteno.Dxp.Application.Visuals.Components.PointD(ContextMenuOpeningPointOffset.X, ContextMenuOpeningPointOffset.Y), () =>
			{
				// If we get here the coordinates were calculated but the location was outside the map's extent
				coordinatesOutOfBounds = true;
			});

			// Cleared first, so a location from an earlier menu is not reused when this click
			// yields no coordinates.
			rightClickCoordinates = PointF.Empty;
			if (mapCoordinates != PointD.Empty)
			{
				// The text shows Y before X with five decimals in the current culture. For
				// example, X 10.5 and Y 59.91 show as "…: 59.91000, 10.50000" in en-US. The Tag
				// keeps the unrounded values in the same order for the clipboard.
				coordinatesItem = new ToolStripMenuItem(string.Format(CultureInfo.CurrentCulture, "{0}: {1:F5}, {2:F5}",
					Resources.MapChartDropDownMenuItem_CopyLocationText, mapCoordinates.Y, mapCoordinates.X), Resources.MapChartCopyLocation);
				coordinatesItem.Tag = string.Format(CultureInfo.CurrentCulture, "{0}, {1}", mapCoordinates.Y, mapCoordinates.X);
				coordinatesItem.ToolTipText = Resources.MapChartDropDownMenuItem_CopyLocationExplanationTooltip;
				coordinatesItem.Click += OnCopyLocationClick;

				// Stored as floats for the tool context, so precision drops to single precision.
				rightClickCoordinates = new PointF((float)mapCoordinates.X, (float)mapCoordinates.Y);
			}

			if (coordinatesItem != null)
			{
				items.Add(coordinatesItem);
			}
			
			// Only image layers take part in edit mode. The whole list is passed to the view, so
			// switching one layer can affect the others.
			var imageLayers = this.Model.Layers.Where(l => l is ImageLayer).ToList();
			// FindLast picks the last image layer, in collection order, that contains the point in
			// WGS84 and is enabled and valid. It returns null when the point is zero, is out of
			// bounds or hits no layer.
			var currentImageLayer = imageLayers.FindLast(layer => !mapCoordinates.Equals(new PointD(0, 0)) && layer.Extent.Contains(mapCoordinates, Projection.Wgs84) &&
					!coordinatesOutOfBounds && layer.Enabled && layer.IsValid) as ImageLayer;
			// The item is added even with no layer under the cursor; in that case it is unchecked
			// and disabled.
			var editImageLayerToolStripItem = new ToolStripMenuItem()
			{
				Text = Resources.WebMapChartViewLayerContextMenuItemsLayerEditMode,
				Checked = currentImageLayer != null && currentImageLayer.EditMode,
				Enabled = currentImageLayer != null && currentImageLayer.IsValid && currentImageLayer.Enabled && currentImageLayer.Extent.IsExtentValid() && currentImageLayer.Projection != Projection.None && !currentImageLayer.HasReprojectImageIssue && currentImageLayer.IsProjectionSupportedForEditMode() && this.Model.Projection != Projection.None
			};
			
			// A layer under the cursor that cannot be edited has any active edit mode cancelled
			// now, so its state matches the disabled item. Of all the failing conditions, only the
			// projection case gets an explanatory tooltip.
			if (currentImageLayer != null && !editImageLayerToolStripItem.Enabled)
			{
				currentImageLayer.CancelEditMode();
				editImageLayerToolStripItem.Checked = false;

				if (!currentImageLayer.IsProjectionSupportedForEditMode())
				{
					editImageLayerToolStripItem.ToolTipText = Resources.WebMapChartViewLayerContextMenuItemsLayerEditModeTooltip;
				}
			}
			if(currentImageLayer != null)
			{
				editImageLayerToolStripItem.Click += (sender, args) =>
				{
					// The check mark is set to the opposite of the layer's current EditMode before
					// the view switches the state.
					editImageLayerToolStripItem.Checked = !currentImageLayer.EditMode;
					this.View.ChangeEditModeState(imageLayers, currentImageLayer);
				};
			}
			
			items.Add(editImageLayerToolStripItem);

			return items.ToArray();
		}

		/// <summary>
		/// Without stored coordinates, only the base tool items are added. Otherwise, coordinate
		/// tools come first: unlicensed ones go straight into the menu, and licensed ones go under
		/// a submenu titled with the constant below. The base items then follow both groups.
		/// </summary>
		protected override void AddToolContextMenuItems(ContextMenuStrip contextMenu)
		{
			if (this.rightClickCoordinates == PointF.Empty)
			{
				base.AddToolContextMenuItems(contextMenu);
				return;
			}

			// Handle map chart coordinates context menu items
			var items = new ToolStripItemCollection(contextMenu, new ToolStripItem[0]);
			var context = new MapChartCoordinatesContext(this.rightClickCoordinates);
			ToolsMenuHelper.PopulateToolsMenu(Model.Context.GetService<IServiceProvider>(), Elteno.Dxp.Application.MenuCategory.Default, context, items, addLicensedExtensions: false);
			if (items.Count > 0)
			{
				contextMenu.Items.AddRange(items);
			}

			// Handle map chart coordinates context menu items that have been assigned a license
			var itemsEngineering = new ToolStripItemCollection(contextMenu, new ToolStripItem[0]);
			ToolsMenuHelper.PopulateToolsMenu(Model.Context.GetService<IServiceProvider>(), Elteno.Dxp.Application.MenuCategory.Default, context, itemsEngineering, addLicensedExtensions: true);
			if (itemsEngineering.Count > 0)
			{
				const string engineeringInternal = "ENGINEERING INTERNAL (Coordinate)";
				var menu = new ToolStripMenuItem(engineeringInternal);
				menu.DropDownItems.AddRange(itemsEngineering);
				contextMenu.Items.Add(menu);
			}
			base.AddToolContextMenuItems(contextMenu);
		}

		/// <summary>
		/// The zoom section holds a single item, which resets the model's view extent.
		/// </summary>
		protected override ToolStripItem[] CreateZoomContextMenuItems()
		{
			ToolStripMenuItem resetNavigationItem = new ToolStripMenuItem(Resources.PlotContextMenuResetNavigation);
			resetNavigationItem.Click += OnResetNavigationMenuItemClick;
			resetNavigationItem.Enabled = true;
			return new ToolStripItem[] { resetNavigationItem };
		}

		#endregion

		#region Override Methods

		/// <summary>
		/// Disposing the container also disposes every nested property dialog it still holds.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (nestedPropertyDialogContainer != null)
				{
					nestedPropertyDialogContainer.Dispose();
				}
			}

			base.Dispose(disposing);
		}

		protected override string GetHelpTopicId()
		{
			return "120000";
		}

		/// <summary>
		/// Maps a target node to a property page title and sets context.TargetOwner to the node
		/// that owns that page. Named property links are checked first, then layer types, then axes
		/// inside a data layer's visualization. Anything unmatched goes to the base controller.
		/// </summary>
		protected override string GetPropertyPage(PropertyContext context)
		{
			DocumentNode targetNode = context.Target;
			if (targetNode == null)
			{
				return base.GetPropertyPage(context);
			}
			LayerVisualization layerVisualization = targetNode as LayerVisualization;
			MapChartDataLayer mapChartDataLayer = targetNode as MapChartDataLayer;
			StandardTileLayer standardTileLayer = targetNode as StandardTileLayer;
			ImageLayer imageLayer = targetNode as ImageLayer;
			WmsLayer wmsLayer = targetNode as WmsLayer;
			TmsLayer tmsLayer = targetNode as TmsLayer;
			// The ancestor data layer lets axes and data nodes nested inside a layer's
			// visualization reach that layer's pages.
			MapChartDataLayer dataLayer = targetNode.Context.GetAncestor<MapChartDataLayer>();
			FeatureLayerVisualization featureLayerVisualization = dataLayer != null ? dataLayer.Visualization as FeatureLayerVisualization : null;
			MarkerLayerVisualization markerLayerVisualization = dataLayer != null ? dataLayer.Visualization as MarkerLayerVisualization : null;
			// Each name test returns only when its nested condition also holds. For example, the
			// change-CRS link with no layer visualization falls through to the type checks below.
			if ((object)context.PropertyName != null)
			{
				var propertyName = context.PropertyName;
				if (propertyName.Internals.Name.EqualsOrdinal(Elteno.Dxp.Application.Properties.Resources.WebMapChartPlotIssuesLinkTextChangeCrs))
					if (layerVisualization != null)
					{
						context.TargetOwner = layerVisualization;
						return Resources.DataPropertyDialogTitle;
					}
				if (propertyName.Internals.Name.EqualsOrdinal(Elteno.Dxp.Application.Properties.Resources.WebMapChartPlotIssuesLinkTextChangeProjectionReferenceSystem))
					if (targetNode is MapChart)
					{
						return Resources.AppearancePropertyDialogTitle;
					}
				if (propertyName.Internals.Name.EqualsOrdinal(Elteno.Dxp.Application.Properties.Resources.WebMarkerLayerConfigureMarkerPosition))
					if (layerVisualization != null)
					{
						context.TargetOwner = layerVisualization;
						return Resources.PositionPropertyPageTitle;
					}
				if (propertyName.Internals.Name.EqualsOrdinal(Elteno.Dxp.Application.Properties.Resources.WebFeatureLayerConfigureGeocoding))
					if (layerVisualization != null)
					{
						context.TargetOwner = layerVisualization;
						return Resources.GeocodingPropertyPageTitle;
					}
			}
			// The layer types are tested in this order, and the first match wins.
			if (mapChartDataLayer != null)
			{
				context.TargetOwner = mapChartDataLayer;
				return Resources.DataPropertyDialogTitle;
			}
			else if (standardTileLayer != null)
			{
				context.TargetOwner = standardTileLayer;
				return Resources.MapServicePropertyPageTitle;
			}
			else if (imageLayer != null)
			{
				context.TargetOwner = imageLayer;
				return Resources.DataPropertyDialogTitle;
			}
			else if (wmsLayer != null)
			{
				context.TargetOwner = wmsLayer;
				return Resources.MapServicePropertyPageTitle;
			}
			else if (tmsLayer != null)
			{
				context.TargetOwner = tmsLayer;
				return Resources.MapServicePropertyPageTitle;
			}
			else if (dataLayer == null)
			{
				return base.GetPropertyPage(context);
			}
			else if (targetNode == dataLayer.Visualization.Data)
			{
				context.TargetOwner = dataLayer;
				return Resources.DataPropertyDialogTitle;
			}
			else if (featureLayerVisualization != null)
			{
				// The owner is set before the inner checks, so even the base fallback receives the
				// feature layer as owner.
				context.TargetOwner = featureLayerVisualization;
				if (targetNode == featureLayerVisualization.ColorAxis)
				{
					return Resources.ColorsPropertyDialogTitle;
				}
				else if (targetNode == featureLayerVisualization.GeocodingAxis)
				{
					return Resources.GeocodingPropertyPageTitle;
				}
				else if (targetNode == featureLayerVisualization.Data.Relations)
				{
					return Resources.DataPropertyDialogTitle;
				}
				else if (targetNode == featureLayerVisualization.Data.Subsets)
				{
					return Resources.SelectionsPropertyDialogTitle;
				}
				else
				{
					return base.GetPropertyPage(context);
				}
			}
			else if (markerLayerVisualization != null)
			{
				context.TargetOwner = markerLayerVisualization;
				if (targetNode == markerLayerVisualization.XAxis)
				{
					return Resources.XAxisPropertyDialogTitle;
				}
				else if (targetNode == markerLayerVisualization.YAxis)
				{
					return Resources.YAxisPropertyDialogTitle;
				}
				else if (targetNode == markerLayerVisualization.GeocodingAxis)
				{
					return Resources.PositionPropertyPageTitle;
				}
				else if (targetNode == markerLayerVisualization.MarkerByAxis)
				{
					return Resources.MarkerByPropertyPageTitle;
				}
				else if (targetNode == markerLayerVisualization.ColorAxis)
				{
					return Resources.ColorsPropertyDialogTitle;
				}
				else if (targetNode == markerLayerVisualization.ShapeAxis || targetNode == markerLayerVisualization.PieMarker.SectorSizeAxis)
				{
					return Resources.ScatterPlotMarkerShapePropertyPageTitle;
				}
				else if (targetNode == markerLayerVisualization.SizeAxis)
				{
					return Resources.ScatterPlotMarkerSizePropertyPageTitle;
				}
				else if (targetNode == markerLayerVisualization.RotationAxis)
				{
					return Resources.MarkerRotationPropertyPageTitle;
				}
				else if (targetNode == markerLayerVisualization.LineConnection.ConnectionAxis || targetNode == markerLayerVisualization.LineConnection.OrderAxis)
				{
					return Resources.ScatterPlotLineConnectionPropertyPageTitle;
				}
				else if (targetNode == markerLayerVisualization.Data.Relations)
				{
					return Resources.DataPropertyDialogTitle;
				}
				else if (targetNode == markerLayerVisualization.Data.Subsets)
				{
					return Resources.SelectionsPropertyDialogTitle;
				}
				else
				{
					return base.GetPropertyPage(context);
				}
			}
			return base.GetPropertyPage(context);
		}

		/// <summary>
		/// A show-context-menu message is always treated as handled. Its layer id is optional, and
		/// without one the ordinary plot menu appears.
		/// </summary>
		protected override bool HandleTopicPublished(PageBusTopic topic, Elteno.Dxp.Json.JsonBundle message)
		{
			if (topic.Subject == "elteno.visuals.showcontextmenu")
			{
				Guid layerGuid;
				if (message.TryGetGuid("layerId", out layerGuid))
				{
					clickedLayerId = layerGuid;
				}
				ShowContextMenu(message);
				return true;
			}

			return base.HandleTopicPublished(topic, message);
		}

		/// <summary>
		/// When a clicked layer still exists, its menu replaces all existing items. The id is reset
		/// either way. If the id names no current layer, the menu is neither replaced nor set up by
		/// the base controller.
		/// </summary>
		protected override void InitContextMenu(ContextMenuStrip contextMenu)
		{
			if (clickedLayerId != Guid.Empty)
			{
				var layer = Model.Layers.FirstOrDefault(l => l.DocumentNodeId == clickedLayerId);
				if (layer != null)
				{
					var layerContextMenu = CreateLayerContextMenuItems(layer);
					contextMenu.Items.Clear();
					contextMenu.Items.AddRange(layerContextMenu);
				}
				clickedLayerId = Guid.Empty;
			}
			else
			{
				base.InitContextMenu(contextMenu);
			}
		}

		protected override void InitPropertiesMenuCore(PopulateMenuEventArgs e)
		{
			// Layers are listed in reverse collection order, and each item opens that layer's own
			// property dialog.
			foreach (MapChartLayer item in Model.Layers.Reverse())
			{
				MapChartLayer itemLayer = item;
				ToolStripMenuItem layerItem = GraphicalTableContextMenuUtilities.CreateMiniatureVisualizationSettingsItem(
					delegate  { this.ShowPropertyPage(new PropertyContext(itemLayer)); }, item.Title, item.GetLayerType().GetImageFromLayer(), item.GetLayerType().GetTooltipFromLayer());
				e.AddMenuItem(layerItem);
			}
		}

		/// <summary>
		/// Pages are registered as factory delegates, each with its own help-topic string. The font
		/// page's settings list is rebuilt by a delegate and paired with a trigger on the layer
		/// collection items.
		/// </summary>
		protected override void InitPropertyDialog(PropertyDialog propertyDialog)
		{
			propertyDialog.AdditionalDialogHeight = 70;

			propertyDialog.AddPage(Resources.GeneralPropertyDialogTitle, delegate { return new GeneralPropertyPage(this.Model, "120002"); });
			propertyDialog.AddPage(Elteno.Dxp.Application.Properties.Resources.AppearancePropertyDialogTitle, delegate { return new MapChartAppearancePropertyPage(this.Model, "120003"); });
			propertyDialog.AddPage(Resources.FontsDialogTitle, delegate
			{
				return new FontPropertyPage(delegate
				{
					List<FontSettings> settings = new List<FontSettings>();
					settings.Add(new FontSettings(Resources.LegendLabelsFontSettingsName, Model.Legend, Legend.PropertyNames.Font));
					settings.Add(new FontSettings(Resources.DescriptionFontSettingsName, Model, Visualization.PropertyNames.DescriptionFont));
					settings.Add(new FontSettings(Resources.MapScaleFontSettingsName, Model, MapChart.PropertyNames.ScaleFont));
					// The list has three fixed entries, one trellis header font per data layer,
					// and one label font per feature or marker layer. For example, two data
					// layers, one feature and one marker, give 3 + 2 + 2 = 7 entries.
					settings.AddRange(Model.DataLayers.Select(dataLayer => new FontSettings(Localization.Format(Resources.MapTrellisHeaderFontSettingsName, dataLayer.Title), dataLayer.Visualization.Trellis, Trellis.PropertyNames.HeaderFont)));
					foreach (var dataLayer in Model.DataLayers)
					{
						FeatureLayerVisualization featureLayerVisualization = dataLayer.Visualization as FeatureLayerVisualization;
						if (featureLayerVisualization != null)
						{
							settings.Add(new FontSettings(Localization.Format(Resources.WebFeatureLabelsFontSettingsName, dataLayer.Title), featureLayerVisualization, FeatureLayerVisualization.PropertyNames.LabelFont));
						}
						MarkerLayerVisualization markerLayerVisualization = dataLayer.Visualization as MarkerLayerVisualization;
						if (markerLayerVisualization != null)
						{
							settings.Add(new FontSettings(Localization.Format(Resources.WebMarkerLabelsFontSettingsName, dataLayer.Title), markerLayerVisualization.ScatterLayer, ScatterLayer.PropertyNames.LabelFont));
						}
					}
					return settings;

				}, Trigger.CreatePropertyTrigger(Model.Layers, MapChartLayerCollection.PropertyNames.Items), "120026", Model);
			});
			propertyDialog.AddPage(Resources.LayersPropertyPageTitle, delegate { return new MapChartLayersPropertyPage(this.Model, "120043", this.ShowProperties); });
			propertyDialog.AddPage(Resources.ZoomLevelsPropertyPageTitle, delegate { return new MapChartZoomLevelsPropertyPage(this.Model, "120044"); });
			propertyDialog.AddPage(Resources.ActionsPropertyDialogTitle, delegate(object _) { return new ActionsPropertyPage(this.Model, "120035"); });
			propertyDialog.AddPage(Resources.LegendPropertyPageTitle, delegate { return new MapChartLegendPropertyPage(this.Model, "120017"); });
			propertyDialog.AddPage(Resources.TrellisPropertyDialogTitle, delegate { return new MapChartTrellisPropertyPage(this.Model, this.ShowProperties, "120018"); });
			// The styling page is registered only when its feature toggle is on.
			if (FeatureToggles.ShowStylingPropertyPages)
			{
				propertyDialog.AddPage(Resources.StylingPropertyDialogTitle, _ => new StylingPropertyPage(Model.Visual, "9999999"));
			}
		}

		/// <summary>
		/// Each added item flips one Boolean on Model. Its check mark shows the value read when the
		/// menu was built.
		/// </summary>
		protected override void InitVisualizationFeaturesMenuCore(PopulateMenuEventArgs e)
		{
			base.InitVisualizationFeaturesMenuCore(e);

			ToolStripMenuItem searchHandler = new ToolStripMenuItem(Resources.PlotOptionsMenuSearchHandler);
			searchHandler.Click += delegate { Model.ShowSearchField = !Model.ShowSearchField; };
			searchHandler.Checked = Model.ShowSearchField;
			e.AddMenuItem(searchHandler);

			ToolStripMenuItem layerHandler = new ToolStripMenuItem(Resources.PlotOptionsMenuLayerHandler);
			layerHandler.Click += delegate { Model.ShowLayerHandler = !Model.ShowLayerHandler; };
			layerHandler.Checked = Model.ShowLayerHandler;
			e.AddMenuItem(layerHandler);

			ToolStripMenuItem navigationControl = new ToolStripMenuItem(Resources.PlotOptionsMenuNavigationControl);
			navigationControl.Click += delegate { Model.ShowNavigationControls = !Model.ShowNavigationControls; };
			navigationControl.Checked = Model.ShowNavigationControls;
			e.AddMenuItem(navigationControl);

			ToolStripMenuItem interactionMode = new ToolStripMenuItem(Resources.PlotOptionsMenuInteractionMode);
			interactionMode.Click += delegate { Model.ShowInteractionMode = !Model.ShowInteractionMode; };
			interactionMode.Checked = Model.ShowInteractionMode;
			e.AddMenuItem(interactionMode);

			ToolStripMenuItem scale = new ToolStripMenuItem(Resources.PlotOptionsMenuScale);
			scale.Click += delegate { Model.ShowScale = !Model.ShowScale; };
			scale.Checked = Model.ShowScale;
			e.AddMenuItem(scale);
		}

		/// <summary>
		/// After the base handling, the layer-specific dialog is opened through ShowPropertyPage.
		/// </summary>
		protected override void ShowNestedPropertyPage(PropertyContext context)
		{
			base.ShowNestedPropertyPage(context);

			ShowPropertyPage(context);
		}
		#endregion Override Methods
		#endregion

		#region Private methods

		private static void SetTitle(PropertyDialog propertyDialog, MapChartLayer layer)
		{
			// The title combines the layer type's display name and the layer title through the
			// format resource. It is refreshed every time a dialog is fetched, so a renamed layer
			// is shown correctly.
			propertyDialog.Title = Localization.Format(Resources.NestedPropertyPageTitleFormat, layer.GetLayerType().DisplayName, layer.Title);
		}

		private static void SetIcon(PropertyDialog propertyDialog, MapChartLayer layer)
		{
			// The dialog icon is taken from the layer type's image, and no icon is set when there
			// is none.
			Image image = layer.GetLayerType().GetImageFromLayer();
			if (image != null)
			{
				using (Bitmap bitmap = new Bitmap(image))
				{
					propertyDialog.Icon = Icon.FromHandle(bitmap.GetHicon());
				}
			}
		}

		/// <summary>
		/// Every layer gets a properties item. Image layers also get an edit-mode item, enabled
		/// under the same rules as in the plot menu plus a check that the layer's own projection is
		/// not None.
		/// </summary>
		private ToolStripItem[] CreateLayerContextMenuItems(MapChartLayer layer)
		{
			var items = new List<ToolStripItem>();

			ToolStripMenuItem layerProperties = new ToolStripMenuItem(Resources.WebMapChartViewLayerContextMenuItemsLayerProperties);
			layerProperties.Click += (sender, args) => ShowPropertyPage(new PropertyContext(layer));
			items.Add(layerProperties);

			var imageLayer = layer as ImageLayer;
			if (imageLayer != null)
			{
				var editImageLayerToolStripItem = new ToolStripMenuItem()
				{
					Text = Resources.WebMapChartViewLayerContextMenuItemsLayerEditMode,
					Checked = imageLayer.EditMode && imageLayer.IsValid && imageLayer.Enabled,
					Enabled = imageLayer.Enabled && imageLayer.IsValid && imageLayer.Extent.IsExtentValid() && !imageLayer.HasReprojectImageIssue && imageLayer.IsProjectionSupportedForEditMode() && layer.Projection != Projection.None && this.Model.Projection != Projection.None,
				};
				// A layer that cannot be edited has its edit mode cancelled, so the menu and the
				// layer state agree.
				if (!editImageLayerToolStripItem.Enabled)
				{
					imageLayer.CancelEditMode();
					editImageLayerToolStripItem.Checked = false;

					if (!imageLayer.IsProjectionSupportedForEditMode())
					{
						editImageLayerToolStripItem.ToolTipText = Resources.WebMapChartViewLayerContextMenuItemsLayerEditModeTooltip;
					}
				}
				// The image-layer list is captured when the menu is built and handed to the view
				// on click.
				var imageLayers = this.Model.Layers.Where(l => l is ImageLayer).ToList();
				editImageLayerToolStripItem.Click += (sender, args) =>
				{
					editImageLayerToolStripItem.Checked = !imageLayer.EditMode;
					this.View.ChangeEditModeState(imageLayers, imageLayer);
				};
				items.Add(editImageLayerToolStripItem);
			}

			return items.ToArray();
		}

		/// <summary>
		/// An existing dialog is reused when its Model is this same layer. Otherwise a new dialog
		/// is created, added to the container and filled with pages by a populator from the
		/// ViewRegistry, if one exists for the layer.
		/// </summary>
		private PropertyDialog GetPropertyDialog(MapChartLayer layer)
		{
			PropertyDialog dialog = null;
			foreach (var component in nestedPropertyDialogContainer.Components)
			{
				var propDialog = component as PropertyDialog;
				if (propDialog != null)
				{
					if (propDialog.Model == layer)
					{
						dialog = propDialog;
						break;
					}
				}
			}

			if (dialog == null)
			{
				dialog = new PropertyDialog(layer);
				nestedPropertyDialogContainer.Add(dialog);
				IPropertyDialogPopulator viewPopulator = layer.Context.GetService<ViewRegistry>().CreateView<IPropertyDialogPopulator>(layer);
				if (viewPopulator != null)
				{
					viewPopulator.AddPagesTo(dialog);
				}
			}

			SetTitle(dialog, layer);
			SetIcon(dialog, layer);

			return dialog;
		}


		/// <summary>
		/// Disposes every container dialog whose layer is no longer attached to the document.
		/// </summary>
		private void LayersChanged()
		{
			foreach (var component in nestedPropertyDialogContainer.Components)
			{
				var propDialog = component as PropertyDialog;
				if (propDialog != null)
				{
					if (!propDialog.Model.IsAttached)
					{
						propDialog.Dispose();
					}
				}
			}
		}

		private void OnQuickAutoZoomMenuItemClicked(object sender, EventArgs e)
		{
			Model.AutoZoom = !Model.AutoZoom;
		}

		/// <summary>
		/// Turning label editing on cancels edit mode on every image layer, so label editing and
		/// image editing are not active together.
		/// </summary>
		private void OnEditLabelModeMenuItemClicked(object sender, EventArgs e)
		{
			var layer = ((ToolStripMenuItem)sender).Tag as FeatureLayerVisualization;
			if (layer != null)
			{
				layer.EditLabelPositionsMode = !layer.EditLabelPositionsMode;

				if (layer.EditLabelPositionsMode)
				{
					// cancel edit mode for all image layers
					var editModeLayers = Model.Layers.Where(item => item is ImageLayer && ((ImageLayer)item).EditMode);
					foreach (ImageLayer layerToEdit in editModeLayers)
					{
						layerToEdit.CancelEditMode();
					}
				}
			}
		}

		private void OnResetLabelsMenuItemClicked(object sender, EventArgs e)
		{
			var layer = ((ToolStripMenuItem)sender).Tag as FeatureLayerVisualization;
			if (layer != null)
			{
				layer.MovedMapLabelsDictionary.Reset();
			}
		}

		private void OnResetNavigationMenuItemClick(object sender, EventArgs e)
		{
			Model.ResetViewExtent();
		}
		private void OnCopyLocationClick(object sender, EventArgs e)
		{
			// The Tag text was set when the menu was built; an empty or missing Tag copies
			// nothing.
			var textToCopy = ((ToolStripMenuItem)sender).Tag as string;
			if (!string.IsNullOrEmpty(textToCopy))
			{
				ClipboardHelper.TrySetText(textToCopy, true);
			}
		}

		/// <summary>
		/// Resolves the layer from TargetOwner if it is set, otherwise from Target. A layer
		/// visualization is mapped to its data layer. The layer's dialog is then fetched or created
		/// and shown on the requested page.
		/// </summary>
		private void ShowPropertyPage(PropertyContext context)
		{
			MapChartLayer layer;
			LayerVisualization layerVisualization;
			if (context.TargetOwner != null)
			{
				layer = context.TargetOwner as MapChartLayer;
				layerVisualization = context.TargetOwner as LayerVisualization;
			}
			else
			{
				layer = context.Target as MapChartLayer;
				layerVisualization = context.Target as LayerVisualization;
			}

			if (layer == null && layerVisualization != null)
			{
				layer = layerVisualization.DataLayer;
			}

			// Make sure that we get the correct dialog
			var dialog = GetPropertyDialog(layer);

			// With no path given, the page comes from the layer itself. For example, a
			// StandardTileLayer opens the map service page.
			if (string.IsNullOrWhiteSpace(context.Path))
			{
				context.Path = GetPropertyPage(new PropertyContext(layer));
			}

			// Relations targets keep their own node; every other target is replaced by the layer
			// the dialog is built for.
			if (!(context.Target is VisualizationRelations))
			{
				context.Target = layer;
			}

			// The dialog opens with the form that hosts this view as its parent.
			var parentForm = FindForm();
			dialog.ShowPage(context.Path, context, parentForm);
		}


		#endregion
	}
}
