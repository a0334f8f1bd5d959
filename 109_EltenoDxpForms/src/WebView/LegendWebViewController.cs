/*
 * Drives the context menu of a web legend: toggling item and map-layer visibility, marking and
 * data-table tray menus, and the Properties entry. One ContextMenuStrip serves both right-click
 * context menus and tray drop-down requests. The show methods store the clicked legend item id and
 * the menu mode, then show the strip. Its Opening handler rebuilds all contents from that state.
 * Marking and data-table items hand the menu to tray controllers; any other click lists the
 * legend's items, map layers where relevant, and Properties when licensed.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Visuals.LegendView;

namespace Elteno.Dxp.Forms.WebView
{
  using LicenseManager = global::Elteno.Dxp.Framework.License.LicenseManager;
  using MapChart = global::Elteno.Dxp.Application.Visuals.Maps.MapChart;
  using MapChartLayer = global::Elteno.Dxp.Application.Visuals.Maps.MapChartLayer;
  /// <summary>
  /// Provides a connection between a web <see cref="Legend"/> and the hosting controls.
  /// </summary>
  [DoNotUseOutsideAssembly]
  internal sealed class LegendWebViewController : WebViewController
  {
    private readonly Legend legend;
    private ContextMenuStrip contextMenu;
    /// <summary>
    /// Node id of the legend item the menu was opened for; Guid.Empty means no specific item.
    /// </summary>
    Guid legendItemIdForContextmenu;
    private MarkingTrayController markingTrayController;
    private DataTableTrayController dataTableTrayController;
    /// <summary>
    /// Chooses between the tray controllers' drop-down and context-menu contents; set by whichever
    /// show method ran last.
    /// </summary>
    private bool populateWithDropDownItems = false;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="view">The web view.</param>
    public LegendWebViewController(LegendWebView view) : base(view)
    {
      this.legend = view.Model;
      this.contextMenu = new ContextMenuStrip();
      this.contextMenu.Opening += this.ContextMenuStripOpening;

      var visualization = legend.Context.GetAncestor<Visualization>();
      // Default tray controllers bound to the owning visualization; the Opening handler replaces
      // them when the clicked item belongs to a LayerVisualization.
      markingTrayController = new MarkingTrayController(visualization, ShowProperties);
      dataTableTrayController = new DataTableTrayController(visualization, ShowProperties);
    }

    #region WebViewController Overrides

    /// <summary>
    /// Disposes of the component.
    /// </summary>
    /// <param name="disposing">
    /// true to remove event handlers from this controller instance;
    /// false to dispose of the instance without removing event handlers.
    /// </param>
    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
      // The strip is nulled after disposal so a repeated Dispose call does not touch it again.
      if (this.contextMenu != null)
      {
        this.contextMenu.Dispose();
        this.contextMenu = null;
      }
    }

    /// <summary>
    /// Overridden from PageController.
    /// Handles topics published.
    /// </summary>
    /// <param name="topic">The published topic.</param>
    /// <param name="message">The message sent with the topic.</param>
    protected override bool HandleTopicPublished(PageBusTopic topic, JsonBundle message)
    {
      // Tray drop-down requests are consumed here and reported as handled even when the id does
      // not parse, so the base never sees this topic.
      if (topic.Subject == "elteno.visuals.tray.showdropdownmenu")
      {
        Guid legendItemId;
        if (Guid.TryParse(message.GetString("LegendItemId", null), out legendItemId))
        {
          this.ShowDropDownMenu(legendItemId);
        }
        return true;
      }
      else
      {
        return base.HandleTopicPublished(topic, message);
      }
    }

    /// <summary>
    /// Overridden from WebViewController.
    /// This function will be called when a context should be showned.
    /// </summary>
    /// <param name="message">The message from the webview</param>
    protected override void ShowContextMenu(JsonBundle message)
    {
      JsonBundle settingsBundle = message.GetBundle("settings");
      Guid legendItemId = Guid.Empty;
      // A missing settings bundle or id leaves Guid.Empty, which makes the Opening handler build
      // the plain legend menu.
      if (settingsBundle != null) settingsBundle.TryGetGuid("LegendItemId", out legendItemId);

      this.ShowContextMenu(legendItemId);
    }

    #endregion

    private static void AddMenuItem(ContextMenuStrip menu, LegendItem legendItem)
    {
      ToolStripMenuItem menuItem = (ToolStripMenuItem)menu.Items.Add(legendItem.Title);
      // CheckOnClick toggles Checked before Click is raised, so the click handlers read the new
      // state.
      menuItem.CheckOnClick = true;
      menuItem.Checked = legendItem.Visible;
      menuItem.Tag = legendItem;
      menuItem.Click += OnMenuItemClick;
    }

    private static void AddMenuItem(ContextMenuStrip menu, MapChartLayer layer)
    {
      ToolStripMenuItem menuItem = (ToolStripMenuItem)menu.Items.Add(layer.Title);
      menuItem.CheckOnClick = true;
      // Only data layers and WMS layers get a checked state from their legend; other layer types
      // start unchecked.
      MapChartDataLayer dataLayer = layer as MapChartDataLayer;
      if (dataLayer != null)
        menuItem.Checked = dataLayer.Visualization.Legend.Visible;

      var wmsLayer = layer as WmsLayer;
      if (wmsLayer != null)
        menuItem.Checked = wmsLayer.Legend.Visible;

      menuItem.Tag = layer;
      menuItem.Click += OnLayerMenuItemClick;
    }

    private static void OnLayerMenuItemClick(object sender, EventArgs e)
    {
      ToolStripMenuItem menuItem = sender as ToolStripMenuItem;
      if (menuItem == null)
        return;

      // The Tag decides which legend's visibility is toggled; a Tag of any other type leaves both
      // branches idle.
      MapChartDataLayer dataLayer = menuItem.Tag as MapChartDataLayer;
      if (dataLayer != null)
        dataLayer.Visualization.Legend.Visible = menuItem.Checked;

      WmsLayer wmsLayer = menuItem.Tag as WmsLayer;
      if (wmsLayer != null)
        wmsLayer.Legend.Visible = menuItem.Checked;
    }

    private static void OnMenuItemClick(object sender, EventArgs e)
    {
      ToolStripMenuItem menuItem = (ToolStripMenuItem)sender;
      ((LegendItem)menuItem.Tag).Visible = menuItem.Checked;
    }

    private void AddLayerMenuItems(LegendItem clickedLegendItem, ContextMenuStrip menu)
    {
      if (clickedLegendItem == null)
        return;
      WmsLayer wmsLayer = clickedLegendItem.Context.GetAncestor<WmsLayer>();
      // The item's legend is the WMS layer's legend if there is one, otherwise the owning
      // visualization's legend. If that is this legend, its items are already listed, so nothing
      // is added.
      Legend itemLegend = wmsLayer != null ? wmsLayer.Legend : clickedLegendItem.Context.GetAncestor<Visualization>().Legend;
      if (itemLegend == legend)
        return;
      MenuHelper.AddSeparator(menu.Items);
      foreach (LegendItem item in itemLegend.Items)
      {
        AddMenuItem(menu, item);
      }
    }

    private void ContextMenuStripOpening(object sender, CancelEventArgs e)
    {
      e.Cancel = false;
      // The previous contents are disposed first because the strip is reused for every opening.
      ContextMenuUtilities.DisposeMenuContents(this.contextMenu);
      Visualization clickedVisualization = legend.Context.GetAncestor<Visualization>();
      LegendItem clickedLegendItem = GetClickedLegendItem(clickedVisualization);

      if (clickedLegendItem is LegendMarkingItem)
      {
        LayerVisualization clickedLayerVisualization = clickedLegendItem.Context.GetAncestor<LayerVisualization>();
        // The replacement controller stays in the field and is reused by later openings.
        if (clickedLayerVisualization != null)
          markingTrayController = new MarkingTrayController(clickedLayerVisualization, ShowProperties);
        if( populateWithDropDownItems ) 
          markingTrayController.PopulateDropDownMenu(this.contextMenu);
        else
          markingTrayController.PopulateContextMenu(this.contextMenu);
        // Marking and data-table items get only the tray controller's menu, with no legend toggles
        // or Properties entry.
        return;
      }
      if (clickedLegendItem is LegendDataTableItem)
      {
        LayerVisualization clickedLayerVisualization = clickedLegendItem.Context.GetAncestor<LayerVisualization>();
        if (clickedLayerVisualization != null)
          dataTableTrayController = new DataTableTrayController(clickedLayerVisualization, ShowProperties);
        if (populateWithDropDownItems)
          dataTableTrayController.PopulateDropDownMenu(this.contextMenu);
        else
          dataTableTrayController.PopulateContextMenu(this.contextMenu);
        return;
      }
      foreach (LegendItem item in legend.Items)
      {
        AddMenuItem(this.contextMenu, item);
      }

      // Layer items only for maps
      MapChart mapChartVisualization = clickedVisualization as MapChart;
      if (mapChartVisualization != null)
      {
        // Lists enabled WMS and data layers in reverse of their stored order.
        foreach (MapChartLayer layer in mapChartVisualization.Layers
          .Where(l => (l.Enabled && (l is WmsLayer || l is MapChartDataLayer))).Reverse())
        {
          AddMenuItem(this.contextMenu, layer);
        }

        AddLayerMenuItems(clickedLegendItem, this.contextMenu);
      }
      // The Properties entry depends on the advanced properties license.
      if (!IsPropertiesAvailable())
        return;

      contextMenu.Items.Add("-");
      ToolStripMenuItem propertyMenuItem = new ToolStripMenuItem(Properties.Resources.PlotContextMenuProperties);
      propertyMenuItem.Click += this.PropertiesMenuItemClick;
      contextMenu.Items.Add(propertyMenuItem);
    }

    private LegendItem GetClickedLegendItem(Visualization visualization)
    {
      // Scans the whole visualization subtree. If several nodes share the id, the last one visited
      // wins.
      if (this.legendItemIdForContextmenu == Guid.Empty)
        return null;
      LegendItem clickedLegendItem = null;
      visualization.ForEachNodeInSubTree<LegendItem>(node =>
      {
        if (node.DocumentNodeId == this.legendItemIdForContextmenu)
          clickedLegendItem = node;
      });
      return clickedLegendItem;
    }

    private bool IsPropertiesAvailable()
    {
      LicenseManager licenseManager = this.legend.Context.GetService<LicenseManager>();
      return licenseManager.IsEnabled(LicensedFeatures.AdvancedVisualizationProperties);
    }

    private void PropertiesMenuItemClick(object sender, EventArgs e)
    {
      this.ShowProperties(new PropertyContext(this.legend, null));
    }

    private void ShowContextMenu(Guid itemNodeId)
    {
      this.legendItemIdForContextmenu = itemNodeId;
      populateWithDropDownItems = false;
      // The menu opens at the current mouse position, not at any position carried in the message.
      contextMenu.Show(Control.MousePosition);
    }

    private void ShowDropDownMenu(Guid itemNodeId)
    {
      this.legendItemIdForContextmenu = itemNodeId;
      populateWithDropDownItems = true;
      contextMenu.Show(Control.MousePosition);
    }

    private void ShowProperties(PropertyContext context)
    {
      context.ShowProperties(legend);
    }
  }
}
