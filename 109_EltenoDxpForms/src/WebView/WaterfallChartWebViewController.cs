/*
 * Builds the waterfall chart's context menu items, its visualization-features menu entries and its
 * property dialog pages for a web view, and turns user clicks into changes on the chart model.
 * Each menu item's check mark is set once from the model when the item is built, and its click
 * handler writes back to Model. GetPropertyPage maps a clicked document node to one of the page
 * titles that InitPropertyDialog registers pages under. The remaining private handlers are small
 * toggles wired to the menu items built here.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Forms.Visuals.Actions;
using Elteno.Dxp.Forms.Visuals.Coloring;
using Elteno.Dxp.Forms.Visuals.Plots;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Forms.Visuals.Plots;

namespace Elteno.Dxp.Forms.WebView
{
#pragma warning disable 1591
    // ReSharper disable once UnusedMember.Global
    [DoNotUseOutsideAssembly]
    // ReSharper disable once UnusedMember.Global
    internal sealed class WaterfallChartWebViewController : CanvasVisualizationWebViewController<WaterfallChartWebView, WaterfallChart>
    {
        public WaterfallChartWebViewController(WaterfallChartWebView webView)
            : base(webView)
        {
            // no op
        }

        /// <summary>
        /// The editing entries (orientation pair, total bars submenu, reverse block order) are
        /// added only when CanEditVisualizations is true. The curves menu is added in every case.
        /// </summary>
        protected override ToolStripItem[] CreatePlotSpecificMenuItems()
        {
            var menuItems = new List<ToolStripItem>();

            if ( CanEditVisualizations )
            {
                // Vertical and horizontal behave as a radio pair. Both check states come from
                // IsTransposed, so exactly one is checked: false means vertical. Each Tag holds
                // the orientation that BarsOrientationMenuItem_Click reads back.
                var verticalMenu = new ToolStripMenuItem(Properties.Resources.VerticalContextMenuItem, Properties.Resources.WaterfallVertical);
                verticalMenu.Checked = !Model.IsTransposed;
                verticalMenu.Click += BarsOrientationMenuItem_Click;
                verticalMenu.Tag = WaterfallChartOrientation.Vertical;
                menuItems.Add(verticalMenu);

                var horizontalMenu = new ToolStripMenuItem(Properties.Resources.HorizontalContextMenuItem, Properties.Resources.WaterfallHorizontal);
                horizontalMenu.Checked = Model.IsTransposed;
                horizontalMenu.Click += BarsOrientationMenuItem_Click;
                horizontalMenu.Tag = WaterfallChartOrientation.Horizontal;
                menuItems.Add(horizontalMenu);

                // The submenu is laid out as None, a separator, Total (level 0), then a separator
                // followed by one item per level name, numbered from 1.
                var totalBarsMenu = new ToolStripMenuItem(Properties.Resources.WaterfallTotalBarsContextMenuItem);
                var noneMenuItem = new ToolStripMenuItem(Properties.Resources.WaterfallTotalBarsContextMenuItem_None);
                noneMenuItem.Checked = !Model.TotalBarVisibility;
                // Choosing None only hides the total bars and leaves TotalBarLevel as it was.
                noneMenuItem.Click += (_, __) => Model.TotalBarVisibility = false;
                totalBarsMenu.DropDownItems.Add(noneMenuItem);
                MenuHelper.AddSeparator(totalBarsMenu.DropDownItems);
                var totalMenuItem = new ToolStripMenuItem(Properties.Resources.WaterfallTotalBarsContextMenuItem_Total);
                int levels;
                // Only the returned list of names is used to build the level items below.
                IList<KeyValuePair<string, int>> levelNames = Model.GetLevelNames(out levels);
                // Total also shows as checked when the stored level is past the named levels. For
                // example, TotalBarLevel 4 with three level names matches no level item, so Total
                // is checked instead and one entry still appears selected.
                bool isTotalLevelsHigherThanCount = Model.TotalBarLevel > levelNames.Count;
                totalMenuItem.Checked = Model.TotalBarVisibility && (Model.TotalBarLevel == 0 || isTotalLevelsHigherThanCount);
                totalMenuItem.Click += (_, __) =>
                {
                    // Total means level 0, and picking it always turns total bars on.
                    Model.TotalBarLevel = 0;
                    Model.TotalBarVisibility = true;
                };
                totalBarsMenu.DropDownItems.Add(totalMenuItem);
                // The second separator is added just before the first level item. With an empty
                // level list, no trailing separator follows Total.
                var separatorAdded = false;
                int btMenuLevel = 1;
                foreach (KeyValuePair<string, int> levelName in levelNames)
                {
                    if ( !separatorAdded )
                    {
                        MenuHelper.AddSeparator(totalBarsMenu.DropDownItems);
                        separatorAdded = true;
                    }
                    var levelMenu = new ToolStripMenuItem(levelName.Key);
                    // An item is checked only when total bars are visible and the stored level
                    // equals this item's 1-based position.
                    levelMenu.Checked = Model.TotalBarLevel == btMenuLevel && Model.TotalBarVisibility;
                    levelMenu.Click += (sender, args) =>
                    {
                        // The handler reads the level from the clicked item's Tag rather than from
                        // btMenuLevel. The lambda captures that one shared counter, which holds
                        // its final value by the time a click happens.
                        var menuItem = (ToolStripMenuItem) sender;
                        Model.TotalBarLevel = (int) menuItem.Tag;
                        Model.TotalBarVisibility = true;
                    };
                    // The Tag gets the current level before the counter advances. With three names
                    // the tags are 1, 2 and 3, and btMenuLevel ends at 4.
                    levelMenu.Tag = btMenuLevel++;
                    totalBarsMenu.DropDownItems.Add(levelMenu);
                }
                menuItems.Add(totalBarsMenu);

                var reverseBarOrder = new ToolStripMenuItem(Properties.Resources.WaterfallSortReverseBlockOrderContextMenuItem);
                reverseBarOrder.Checked = Model.ReverseBlockOrder;
                reverseBarOrder.Enabled = true;
                // The toggle reads ReverseBlockOrder at click time, not the check state set when
                // the menu was built.
                reverseBarOrder.Click += (_, __) => Model.ReverseBlockOrder = !Model.ReverseBlockOrder;
                menuItems.Add(reverseBarOrder);
            }

            menuItems.Add(CreateCurvesMenu(Model.FittingModels));
            return menuItems.ToArray();
        }

        protected override string GetHelpTopicId()
        {
            return "121016";
        }

        /// <summary>
        /// Both an axis node and its scale open the same page. Any node not matched here is
        /// resolved by the base class.
        /// </summary>
        protected override string GetPropertyPage(PropertyContext context)
        {
            global::Elteno.Dxp.Framework.DocumentModel.DocumentNode target = context.Target;
            if ( target == Model.XAxis || target == Model.XAxis.Scale )
            {
                // The returned strings are the same resource titles InitPropertyDialog uses for
                // the X axis, Y axis, colors and curves pages.
                return Properties.Resources.BarChartXAxisPropertyDialogTitle;

            }
            else if ( target == Model.YAxis || target == Model.YAxis.Scale )
            {
                return Properties.Resources.BarChartYAxisPropertyDialogTitle;
            }
            else if( target == Model.ColorAxis )
            {
                return Properties.Resources.ColorsPropertyDialogTitle;
            }
            else if ( target == Model.FittingModels )
            {
                return Properties.Resources.CurvesPropertyDialogTitle;
            }
            else
            {
                string pageGuid = base.GetPropertyPage(context);
                return pageGuid;
            }
        }

        protected override void InitPropertyDialog(PropertyDialog propertyDialog)
        {
            // Pages are registered in this order, each as a factory delegate that reads Model when
            // invoked.
            propertyDialog.AddPage(Properties.Resources.GeneralPropertyDialogTitle, ctx => new GeneralPropertyPage(Model, "121000"));
            propertyDialog.AddPage(Properties.Resources.DataPropertyDialogTitle, ctx => new DataPropertyPage(Model, "121015"));
            propertyDialog.AddPage(Elteno.Dxp.Application.Properties.Resources.AppearancePropertyDialogTitle, _ => new WaterfallChartAppearancePropertyPage(Model, "121001"));
            propertyDialog.AddPage(Properties.Resources.WaterfallChartTotalBarDialogTitle, _ => new WaterfallTotalBarPropertyPage(Model, "121002"));
            propertyDialog.AddPage(Properties.Resources.FormattingPropertyPageTitle, ctx =>
            {
                // A single formatting context covers both the X and Y axes of this chart.
                FormattingContext context = new AxisFormattingContext<WaterfallChart>(Model, Model.XAxis, Model.YAxis);
                return new FormattingPropertyPage(context, "121003");
            });
            propertyDialog.AddPage(Properties.Resources.FontsDialogTitle, ctx =>
            {
                // Each entry pairs a display label with a document node and the font property to
                // edit on that node. Axis labels live on the scales, while axis titles live on the
                // axes themselves.
                var fontSettings = new[]
                {
                    new FontSettings(Properties.Resources.XAxisLabelsFontSettingsNameBarChart, Model.XAxis.Scale, ScaleBase.PropertyNames.Font),
                    new FontSettings(Properties.Resources.YAxisLabelsFontSettingsNameBarChart, Model.YAxis.Scale, ScaleBase.PropertyNames.Font),
                    new FontSettings(Properties.Resources.XAxisTitlePrintFontSettingsNameBarChart, Model.XAxis, ScaleAxisBase.PropertyNames.TitleFont),
                    new FontSettings(Properties.Resources.YAxisTitlePrintFontSettingsNameBarChart, Model.YAxis, ScaleAxisBase.PropertyNames.TitleFont),
                    new FontSettings(Properties.Resources.WaterfallLabelsFontSettingsName, Model, WaterfallChart.PropertyNames.LabelFont),
                    new FontSettings(Properties.Resources.TrellisHeadersFontSettingsName, Model.Trellis, Trellis.PropertyNames.HeaderFont),
                    new FontSettings(Properties.Resources.LegendLabelsFontSettingsName, Model.Legend, Legend.PropertyNames.Font),
                    new FontSettings(Properties.Resources.CurvesLabelsFontSettingsName, Model.FittingModels, Elteno.Dxp.Application.Visuals.FittingModels.FittingModelCollection.PropertyNames.LabelFont),
                    new FontSettings(Properties.Resources.DescriptionFontSettingsName, Model, Visualization.PropertyNames.DescriptionFont),
                    new FontSettings(Properties.Resources.LimitingMarkingsEmptyMessageFontSettingsName, Model.Data, VisualizationData.PropertyNames.LimitingMarkingsEmptyMessageFont)
                };
                return new FontPropertyPage(fontSettings, "121004", Model);
            });
            propertyDialog.AddPage(Properties.Resources.BarChartXAxisPropertyDialogTitle,
                                   ctx => new ScaleAxisPropertyPage(Model.XAxis, Properties.Resources.XAxisPropertyPageLabel, "121005"));
            propertyDialog.AddPage(Properties.Resources.BarChartYAxisPropertyDialogTitle, ctx =>
            {
                // The Y axis page receives a trigger on the chart's Orientation property and a
                // delegate that reads IsTransposed when called, so it can follow later orientation
                // changes.
                global::Elteno.Dxp.Framework.DocumentModel.Trigger orientationTrigger = global::Elteno.Dxp.Framework.DocumentModel.Trigger.CreatePropertyTrigger(Model, WaterfallChart.PropertyNames.Orientation);
                return new YAxisPropertyPage(Model.YAxis, Model.ColorAxis, orientationTrigger, "121006", () => Model.IsTransposed, true);
            });
            propertyDialog.AddPage(Properties.Resources.ColorsPropertyDialogTitle, ctx => new ColoringPropertyPage(Model.ColorAxis, "121007"));
            propertyDialog.AddPage(Properties.Resources.ActionsPropertyDialogTitle, _ => new ActionsPropertyPage(Model, "121035"));
            propertyDialog.AddPage(Properties.Resources.LabelsPropertyDialogTitle, ctx => new WaterfallChartLabelsPropertyPage(Model, "121008"));
            propertyDialog.AddPage(Properties.Resources.ToolTipsPropertyDialogTitle, ctx => new DetailsPropertyPage(Model.GetDetails(), "121009"));
            propertyDialog.AddPage(Properties.Resources.LegendPropertyPageTitle, ctx => new LegendPropertyPage(Model.Legend, "121010"));
            propertyDialog.AddPage(Properties.Resources.TrellisPropertyDialogTitle, ctx => new TrellisPropertyPage(Model.Trellis, "121012"));
            propertyDialog.AddPage(Properties.Resources.CurvesPropertyDialogTitle, ctx =>
            {
                // A separate Orientation trigger is created each time this factory runs,
                // independent of the one built for the Y axis page.
                global::Elteno.Dxp.Framework.DocumentModel.Trigger orientationTrigger = global::Elteno.Dxp.Framework.DocumentModel.Trigger.CreatePropertyTrigger(Model, WaterfallChart.PropertyNames.Orientation);
                return new CurvesPropertyPage(Model.FittingModels, orientationTrigger, "121011");
            });
            propertyDialog.AddPage(Properties.Resources.SelectionsPropertyDialogTitle, ctx => new SelectionsPropertyPage(Model, "121013"));

            propertyDialog.AddPage(Properties.Resources.RulesPropertyDialogTitle, ctx =>
            {
                FilterRuleCollection ruleCollection;
                Model.TryGetFilterRules(out ruleCollection);
                return new RulesPropertyPage(ruleCollection, "121014");
            });
            // The styling page is added only when this feature toggle is on.
            if (FeatureToggles.ShowStylingPropertyPages)
                propertyDialog.AddPage(Properties.Resources.StylingPropertyDialogTitle, ctx => new StylingPropertyPage(Model.Visual, "9999999"));
        }

        protected override void InitVisualizationFeaturesMenuCore(PopulateMenuEventArgs e)
        {
            // The base entries come first, then five toggles, each checked from the model's
            // current value.
            base.InitVisualizationFeaturesMenuCore(e);

            var xAxisSelectors = new ToolStripMenuItem(Properties.Resources.PlotOptionsMenuCategoryAxisSelector);
            xAxisSelectors.Click += XAxisSelectorsMenuItemClick;
            xAxisSelectors.Checked = Model.XAxis.ShowAxisSelector;
            e.AddMenuItem(xAxisSelectors);
            var yAxisSelectors = new ToolStripMenuItem(Properties.Resources.PlotOptionsMenuValueAxisSelector);
            yAxisSelectors.Click += YAxisSelectorsMenuItemClick;
            yAxisSelectors.Checked = Model.YAxis.ShowAxisSelector;
            e.AddMenuItem(yAxisSelectors);
            var scaleLabelsMenuItem = new ToolStripMenuItem(Properties.Resources.PlotOptionsMenuScaleLabels);
            scaleLabelsMenuItem.Click += ScaleLabelsMenuItem_Click;
            // The scale labels entry is checked when either axis shows labels.
            scaleLabelsMenuItem.Checked = IsScaleLabelsOn();
            e.AddMenuItem(scaleLabelsMenuItem);
            var xZoomSliderMenuItem = new ToolStripMenuItem(Properties.Resources.PlotOptionsBarCategoryZoomSlider);
            xZoomSliderMenuItem.Click += XZoomSliderMenuItem_Click;
            xZoomSliderMenuItem.Checked = Model.XAxis.ManualZoom;
            e.AddMenuItem(xZoomSliderMenuItem);
            var yZoomSliderMenuItem = new ToolStripMenuItem(Properties.Resources.PlotOptionsBarValuesZoomSlider);
            yZoomSliderMenuItem.Click += YZoomSliderMenuItem_Click;
            yZoomSliderMenuItem.Checked = Model.YAxis.ManualZoom;
            e.AddMenuItem(yZoomSliderMenuItem);
        }

        private void BarsOrientationMenuItem_Click(object sender, EventArgs e)
        {
            var menuItem = (ToolStripMenuItem)sender;
            // The Tag is the orientation of the clicked item, stored when the orientation items
            // were built. The model method receives it instead of a direct property write.
            var lastOrientation = (WaterfallChartOrientation)menuItem.Tag;
            Model.ChangeOrientationAndPerformHeuristics(lastOrientation);
        }

        private bool IsScaleLabelsOn()
        {
            // Returns true if either scale shows labels. It is false only when both are off.
            return Model.XAxis.Scale.ShowLabels || Model.YAxis.Scale.ShowLabels;
        }

        private void ScaleLabelsMenuItem_Click(object sender, EventArgs e)
        {
            // Both assignments run inside one transaction so the two axes change together.
            Model.Transactions.ExecuteTransaction
            (() =>
             {
                 // The new value is computed once and applied to both axes, so a mixed state is
                 // collapsed. For example, X on and Y off gives IsScaleLabelsOn true, so both are
                 // set to false.
                 bool showLabels = !IsScaleLabelsOn();
                 Model.XAxis.Scale.ShowLabels = showLabels;
                 Model.YAxis.Scale.ShowLabels = showLabels;
             });
        }

        private void ToggleXaxisSelectors()
        {
            // Flips the flag from its current model value. The menu item's check state is not
            // consulted.
            Model.XAxis.ShowAxisSelector = !Model.XAxis.ShowAxisSelector;
        }

        private void ToggleYaxisSelectors()
        {
            Model.YAxis.ShowAxisSelector = !Model.YAxis.ShowAxisSelector;
        }

        private void XAxisSelectorsMenuItemClick(object sender, EventArgs e)
        {
            ToggleXaxisSelectors();
        }

        private void XZoomSliderMenuItem_Click(object sender, EventArgs e)
        {
            // Toggles the X axis manual zoom flag from its current value. The check mark set at
            // build time is not read.
            Model.XAxis.ManualZoom = !Model.XAxis.ManualZoom;
        }

        private void YAxisSelectorsMenuItemClick(object sender, EventArgs e)
        {
            ToggleYaxisSelectors();
        }

        private void YZoomSliderMenuItem_Click(object sender, EventArgs e)
        {
            // Toggles the Y axis manual zoom flag in the same way as the X axis handler.
            Model.YAxis.ManualZoom = !Model.YAxis.ManualZoom;
        }
    }
#pragma warning restore 1591
}
