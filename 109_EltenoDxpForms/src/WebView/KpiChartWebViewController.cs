/*
 * Connects a KPI chart web view to WinForms menus and property dialogs. A right-click from the
 * page records the KPI under the mouse and opens the context menu at that point. The menu items
 * built afterwards read that recorded KPI to decide where a new KPI goes and whether the
 * duplicate, remove and settings items appear. Per-KPI property dialogs are kept in a container so
 * each KPI reuses one dialog. That container is pruned whenever the collection's Items property
 * changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.WebView.Plots;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Forms.Visuals.Actions;
using Elteno.Dxp.Forms.Visuals.Plots;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.WebView
{
  using LicenseManager = global::Elteno.Dxp.Framework.License.LicenseManager;
  /// <summary>
  /// The KPI Chart controller for the webview plot
  /// </summary>
  [DoNotUseOutsideAssembly]
  internal class KpiChartWebViewController : VisualizationWebViewController<KpiChartWebView, KpiChart>
  {
    /// <summary>
    /// Same object as the base class's Model; the code uses plot and Model interchangeably.
    /// </summary>
    private readonly KpiChart plot;
    /// <summary>
    /// Holds at most one PropertyDialog per KPI, created on demand by GetPropertyDialog; disposing
    /// the container disposes every dialog in it.
    /// </summary>
    private readonly IContainer nestedPropertyDialogContainer = new Container();
    /// <summary>
    /// Overwritten on every right-click, including with null when the click was not on a KPI; the
    /// menu builder and the per-KPI menu actions read it.
    /// </summary>
    private KpiContent lastRightClickedKpi;

    /// <summary>
    /// Initializes a new instance of the <see cref="KpiChartWebViewController"/> class.
    /// </summary>
    /// <param name="webView">The web view.</param>
    public KpiChartWebViewController(KpiChartWebView webView) : base(webView)
    {
      this.plot = webView.Model;

      // Right-clicks arrive through this event rather than through the override
      // ShowContextMenu(JsonBundle), which does nothing.
      webView.RightClick += HandleRightClick;
      // Fires RemoveStalePropertyDialogs whenever the Items property of the KPI collection
      // changes, so dialogs for removed KPIs do not linger.
      EventManager.AddEventHandler(RemoveStalePropertyDialogs, Trigger.CreatePropertyTrigger(Model.KpiCollection, KpiCollection.PropertyNames.Items));
    }

    #region WebViewController Overrides
    /// <summary>
    /// Overridden from WebViewController.
    /// This function will be called when a context should be showned.
    /// </summary>
    /// <param name="message">The message from the webview</param>
    protected override void ShowContextMenu(global::Elteno.Dxp.Json.JsonBundle message)
    {
    }

    /// <summary>
    /// Disposes of the component.
    /// </summary>
    /// <param name="disposing">
    /// true to remove event handlers from this controller instance;
    /// false to dispose of the instance without removing event handlers.
    /// </param>
    protected override void Dispose(bool disposing)
    {
      // The dialogs are disposed only on explicit disposal, not from a finalizer path.
      if (disposing && this.nestedPropertyDialogContainer != null)
        this.nestedPropertyDialogContainer.Dispose();

      base.Dispose(disposing);
    }

    /// <summary>
    /// Returns the Help topic id.
    /// </summary>
    /// <returns>A help topic id.</returns>
    protected override string GetHelpTopicId()
    {
      return "122004";
    }

    /// <summary>
    /// Overridden from PlotViewController. This function builds a PropertyDialog and inject PlotPropertyPage's into it.
    /// </summary>
    /// <param name="propertyDialog"></param>
    protected override void InitPropertyDialog(PropertyDialog propertyDialog)
    {
      base.InitPropertyDialog(propertyDialog);
      this.PopulatePropertyDialog(propertyDialog);
    }
    #endregion

    /// <summary>
    /// Overridden from PlotViewController. If overridden, returns an array of context menu items which are 
    /// specific to the plot type which inherits PlotViewController. Since this is an array, there is theoretically 
    /// no limit to how many menu items and sub menu items that can be added, but due to UI limitations it is not 
    /// recommended to use too many items.
    /// </summary>
    /// <returns></returns>
    protected override ToolStripItem[] CreatePlotSpecificMenuItems()
    {
      List<ToolStripItem> items = new List<ToolStripItem>();

      // Without a clicked KPI, new KPIs go at the end. For example, with 3 KPIs and a right-click
      // on the one at index 1, the insertion index is 2, directly after it.
      int insertionIndex = this.Model.KpiCollection.Count;
      if (this.lastRightClickedKpi != null)
        insertionIndex = this.plot.KpiCollection.IndexOf(this.lastRightClickedKpi) + 1;

      // The sort submenu is added before the license check, so it is present even when the
      // remaining items are withheld.
      this.AddSortMenu(items);
      var licenseManager = plot.Context.GetService<LicenseManager>();
      // Without the advanced properties feature, the menu holds only the sort submenu.
      if (!licenseManager.IsEnabled(LicensedFeatures.AdvancedVisualizationProperties))
        return items.ToArray();

      // insertionIndex is captured when the menu is built, not when the item is clicked.
      ToolStripItem addKpiItem = new ToolStripMenuItem(Resources.KpiChartDropDownMenuItems_AddKPI, null, delegate(object sender, EventArgs arguments)
      {
        KpiContent newKpi = this.plot.KpiCollection.InsertNew(insertionIndex);
        this.ShowOnlySpecificKpiPropertyPage(newKpi);
      });
      items.Add(addKpiItem);

      // Duplicate, remove and settings all need a target KPI, so they are skipped for clicks on
      // empty space.
      if (this.lastRightClickedKpi == null)
        return items.ToArray();

      ToolStripItem duplicateMenuItem = new ToolStripMenuItem(Resources.KpiChartDropDownMenuItems_DuplicateKpi, null, delegate (object sender, EventArgs arguments)
      {
      // The delegate reads lastRightClickedKpi at click time, so it acts on whichever KPI was last
      // right-clicked.
      KpiContent duplicatedKpi = this.plot.KpiCollection.AddDuplicate(this.lastRightClickedKpi);
      this.ShowOnlySpecificKpiPropertyPage(duplicatedKpi);
      });
      items.Add(duplicateMenuItem);

      ToolStripItem removeMenuItem = new ToolStripMenuItem(Resources.KpiChartDropDownMenuItems_RemoveKpi, null, delegate (object sender, EventArgs arguments)
      {
        this.plot.KpiCollection.Remove(this.lastRightClickedKpi as KpiContent);
      });
      items.Add(removeMenuItem);

      ToolStripItem showSettingsMenuItem = new ToolStripMenuItem(Resources.KpiChartDropDownMenuItems_KpiSettings, null, delegate (object sender, EventArgs arguments)
      {
        this.ShowOnlySpecificKpiPropertyPage(this.lastRightClickedKpi);
      });
      items.Add(showSettingsMenuItem);

      return items.ToArray();
    }

    /// <summary>
    /// Overridden from PlotViewController. This will create the chart specific "Properties..." entries and add them
    /// to the menu strip. 
    /// </summary>
    protected override void InitPropertiesMenuCore(PopulateMenuEventArgs e)
    {
      // Adds one "settings" entry per KPI, labelled with the KPI's visualization title.
      foreach (KpiContent itemKpi in this.Model.KpiCollection)
      {
        // The per-iteration copy makes each delegate bind its own KPI.
        KpiContent kpi = itemKpi;
        EventHandler menuItemClickAction = delegate(object a, EventArgs b)
        {
          this.ShowOnlySpecificKpiPropertyPage(kpi);
        };
        ToolStripMenuItem kpiPropertyItem = new ToolStripMenuItem(Localization.FormatInvariant(Resources.KpiChartKpiPropertiesMenuItem, kpi.Visualization.Title), null, menuItemClickAction, "settings");
        e.AddMenuItem(kpiPropertyItem);
      }
    }

    #region Private methods
    private void HandleRightClick(object sender, global::Elteno.Dxp.Application.WebView.Plots.KpiChartWebView.KpiChartRightClickEventArgs args)
    {
      Guid kpiNodeId;
      KpiContent kpiUnderMouse = null;
      // The page sends the KPI's node id, which is matched against Visualization.DocumentNodeId.
      // If the id is missing or has no match, the value stays null.
      if (args.Bundle.TryGetGuid("kpiNodeId", out kpiNodeId))
        kpiUnderMouse = this.Model.KpiCollection.FirstOrDefault(mv => mv.Visualization.DocumentNodeId.Equals(kpiNodeId));

      // The KPI is stored before the pointOnPage check, so the selection updates even when no menu
      // is shown.
      this.lastRightClickedKpi = kpiUnderMouse;

      JsonBundle bundle = args.Bundle.GetBundle("pointOnPage");
      if (bundle == null)
        return;

      // Page coordinates are converted to screen coordinates through the host control before the
      // menu is opened.
      Point m = bundle.ToPoint();
      Point screenLocation = this.Host.PointToScreen(m);
      this.ShowContextMenu(screenLocation);
    }

    private void AddSortMenu(List<ToolStripItem> items)
    {
      bool hasAtLeastOneSortExpression = this.Model.KpiCollection.Any(e => !e.Visualization.SortColumn.PlotExpressionParsed.IsEmpty);
      var sortMenus = new ToolStripItem[]
                        {
                          new ToolStripMenuItem(Resources.KpiChartDropDownMenuItems_NoSorting, null, delegate(object sender, EventArgs argument) { this.Model.SortMode = KpiSortMode.None; }) { Checked = Model.SortMode == KpiSortMode.None },
                          new ToolStripMenuItem(Resources.KpiChartDropDownMenuItems_Alphabetical, null, delegate(object sender, EventArgs argument) { this.Model.SortMode = KpiSortMode.Alphabetical; }) { Checked = this.Model.SortMode == KpiSortMode.Alphabetical },
                          new ToolStripMenuItem(Resources.KpiChartDropDownMenuItems_ReversedAlphabetical, null, delegate(object sender, EventArgs argument) { this.Model.SortMode = KpiSortMode.ReverseAlphabetical; }) { Checked = this.Model.SortMode == KpiSortMode.ReverseAlphabetical },
                          new ToolStripMenuItem(Resources.KpiChartDropDownMenuItems_BestFirst, null, delegate(object sender, EventArgs argument) { this.Model.SortMode = KpiSortMode.HighestFirst; })
                            {Checked = this.Model.SortMode == KpiSortMode.HighestFirst,Enabled = hasAtLeastOneSortExpression, ToolTipText = hasAtLeastOneSortExpression ? String.Empty : Resources.KpiChartDropDownMenuItems_DisabledExplanation},
                          new ToolStripMenuItem(Resources.KpiChartDropDownMenuItems_WorstFirst, null, delegate(object sender, EventArgs argument) { this.Model.SortMode = KpiSortMode.LowestFirst; })
                            {Checked = this.Model.SortMode == KpiSortMode.LowestFirst, Enabled = hasAtLeastOneSortExpression, ToolTipText = hasAtLeastOneSortExpression ? String.Empty : Resources.KpiChartDropDownMenuItems_DisabledExplanation}
                        };
      items.Add(new ToolStripMenuItem(Resources.KpiChartDropDownMenuItems_SortOrder, null, sortMenus));
    }

    private void RemoveStalePropertyDialogs()
    {
      // Disposes each dialog whose KPI is no longer attached to the document; other components in
      // the container are skipped.
      foreach (object component in this.nestedPropertyDialogContainer.Components)
      {
        PropertyDialog dialog = component as PropertyDialog;
        if (dialog == null)
          continue;

        if (!dialog.Model.IsAttached)
          dialog.Dispose();
      }
    }

    private void ShowOnlySpecificKpiPropertyPage(KpiContent kpi)
    {
      // Reuses the KPI's existing dialog or creates one, then opens it on the values page with the
      // chart as the owner.
      PropertyDialog dialog = this.GetPropertyDialog(kpi);
      Form form = this.FindForm();
      PropertyContext context = new PropertyContext(kpi, null)
      {
        TargetOwner = this.plot
      };
      dialog.ShowPage(Resources.KpiVisualizationValuesPropertyDialogTitle, context, form);
    }

    private PropertyDialog GetPropertyDialog(KpiContent kpi)
    {
      PropertyDialog candidate = null;
      // The lookup compares dialog.Model with the KPI by reference.
      foreach (object component in this.nestedPropertyDialogContainer.Components)
      {
        PropertyDialog dialog = component as PropertyDialog;
        if (dialog != null && dialog.Model == kpi)
        {
          // Found match
          candidate = dialog;
          break;
        }
      }
      if (candidate == null)
      {
        // A new dialog is registered in the container first, so it is pruned and disposed with the
        // others. Its pages come from the view that the ViewRegistry resolves for this KPI.
        candidate = new PropertyDialog(kpi);
        this.nestedPropertyDialogContainer.Add(candidate);
        IPropertyDialogPopulator viewInstance = kpi.Context.GetService<ViewRegistry>().CreateView<IPropertyDialogPopulator>(kpi);
        viewInstance.AddPagesTo(candidate);
      }
      // The title is set on every call, so a reused dialog picks up renamed KPIs.
      candidate.Title = Localization.Format(Resources.NestedPropertyPageTitleFormat, kpi.Visualization.TypeId.DisplayName, kpi.Title);
      return candidate;
    }

    private void ShowContextMenu(Point screenLocation)
    {
      ContextMenuStrip menu = this.ContextMenuStrip;
      // The opening point is recorded before Show so that handlers running during the show can
      // read it.
      this.ContextMenuOpeningPoint = screenLocation;
      menu.Show(screenLocation);
    }

    private void PopulatePropertyDialog(PropertyDialog dialog)
    {
      // General settings
      dialog.AddPage(Resources.GeneralPropertyDialogTitle,
        delegate { return new GeneralPropertyPage(this.plot, "122000"); });

      // Appearance settings
      dialog.AddPage(Resources.AppearancePropertyDialogTitle,
        delegate { return new KpiChartAppearancePropertyPage(this.plot, "122002"); });

      // Font settings
      dialog.AddPage(Resources.FontsDialogTitle,
        delegate
        {
          return new FontPropertyPage(new[]
                                        {
                                          new FontSettings(Resources.KpiChartBaseFont, this.Model, KpiChart.PropertyNames.BaseFontMetadata),
                                          new FontSettings(Resources.DescriptionFontSettingsName, this.Model, Visualization.PropertyNames.DescriptionFont)
                                        }, "122001", this.Model);
        });

      // KPI settings
      dialog.AddPage(Resources.KpisPropertyDialogTitle,
        delegate { return new KpiChartContentPropertyPage(this.plot, "122003"); });

      // Actions settings
      dialog.AddPage(Resources.ActionsPropertyDialogTitle,
        delegate { return new ActionsPropertyPage(this.Model, "122035"); });
    }
    #endregion
  }
}
