/*
 * Connects a 3D scatter plot web view to desktop UI: it builds the zoom and plot-options context
 * menu items, fills the property dialog with its pages, and maps a double-clicked part of the plot
 * to the title of the page that edits it. Menu items take their Checked or Enabled state from the
 * Model when the menu is built, and their click handlers later read the Model again and write the
 * inverted value. Most changes to the Model run inside ExecuteTransaction. The page titles
 * returned by GetPropertyPage are the same resource strings used to add pages in
 * InitPropertyDialog, so the two methods must stay in step.
 */
using System;
using System.Linq;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Forms.Visuals.Actions;
using Elteno.Dxp.Forms.Visuals.Coloring;
using Elteno.Dxp.Forms.Visuals.Plots;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Forms.Visuals.Plots;
// ReSharper disable RedundantCast
// ReSharper disable UnusedMember.Local

namespace Elteno.Dxp.Forms.WebView
{
    /// <summary>
    /// Controller for the ScatterPlot3DWebView class
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class ScatterPlot3DWebViewController : CanvasVisualizationWebViewController<ScatterPlot3DWebView, ScatterPlot3D>
    {
        /// <summary>
        /// Create a new ScatterPlot3DWebViewController.
        /// </summary>
        public ScatterPlot3DWebViewController(ScatterPlot3DWebView webView)
            : base(webView)
        {
        }

        /// <summary>
        /// Creates the menu items for resetting the zooming.
        /// </summary>
        /// <returns>The zoom context menu items.</returns>
        protected override System.Windows.Forms.ToolStripItem[] CreateZoomContextMenuItems()
        {
            // A new item is created each time the zoom menu is built, so its Enabled state is a
            // snapshot taken when the menu opens and is not refreshed while the menu stays open.
            var resetNavigationMenuItem = new System.Windows.Forms.ToolStripMenuItem(Properties.Resources.PlotContextMenuResetNavigation);
            resetNavigationMenuItem.Click += OnResetNavigationMenuItemClick;
            // Enabled follows the same condition that OnResetNavigationMenuItemClick acts on. For
            // example, if no axis can zoom but the camera has been rotated away from its default,
            // the item is still enabled.
            resetNavigationMenuItem.Enabled = IsResetNavigationEnabled();

            return new System.Windows.Forms.ToolStripItem[] { resetNavigationMenuItem };
        }

        /// <summary>
        /// Get the help topic identifier.
        /// </summary>
        /// <returns>A help topic id, or <see langword="null"/> if no help topic is available.</returns>
        protected override string GetHelpTopicId()
        {
            // The help topic id is a fixed string, so this override never takes the null path that
            // the base contract allows.
            return "111000";
        }

        /// <summary>
        /// Get the name of the property page that should be opened when a specific object in the visualization is double-clicked.
        /// </summary>
        /// <param name="context">The current property context.</param>
        /// <returns>The property page name, or <see langword="null"/> if no page should be showed.</returns>
        protected override string GetPropertyPage(PropertyContext context)
        {
            // Targets are checked in order and the first match wins. Each scale axis matches
            // either itself or its Scale, so double-clicking the X axis title or its tick labels
            // opens the same X axis page.
            var target = context.Target;
            if (target == Model.XAxis || target == Model.XAxis.Scale)
            {
                return Forms.Properties.Resources.XAxisPropertyDialogTitle;
            }
            if (target == Model.YAxis || target == Model.YAxis.Scale)
            {
                return Forms.Properties.Resources.YAxisPropertyDialogTitle;
            }
            if (target == Model.ZAxis || target == Model.ZAxis.Scale)
            {
                return Forms.Properties.Resources.ZAxisPropertyDialogTitle;
            }
            // The marker-by, color, shape and size targets each map to one page, and the axis
            // itself must match, not a part of it.
            if (target == Model.MarkerByAxis)
            {
                return Forms.Properties.Resources.MarkerByPropertyPageTitle;
            }
            if (target == Model.ColorAxis)
            {
                return Forms.Properties.Resources.ColorsPropertyDialogTitle;
            }
            if (target == Model.ShapeAxis)
            {
                return Forms.Properties.Resources.ScatterPlotMarkerShapePropertyPageTitle;
            }
            if (target == Model.SizeAxis)
            {
                return Forms.Properties.Resources.ScatterPlotMarkerSizePropertyPageTitle;
            }
            // Any target not matched above falls back to the base class, which may return null so
            // that no page opens.
            return base.GetPropertyPage(context);
        }

        /// <summary>
        /// Override to insert logic for creating the Properties Dialog.
        /// </summary>
        /// <param name="propertyDialog">The PropertyDialog object passed from the caller.</param>
        protected override void InitPropertyDialog(PropertyDialog propertyDialog)
        {
            propertyDialog.AdditionalDialogHeight = 20;

            // Each page is supplied as a factory. The lambdas ignore their model argument and read
            // this controller's Model, so they see its state at the time each factory runs.
            propertyDialog.AddPage(Forms.Properties.Resources.GeneralPropertyDialogTitle, model => new GeneralPropertyPage(Model, "111002", Forms.Properties.Resources.ScatterPlot3DPropertyInformation));
            propertyDialog.AddPage(Forms.Properties.Resources.DataPropertyDialogTitle, model => new DataPropertyPage(Model, "111024"));
            propertyDialog.AddPage(Elteno.Dxp.Application.Properties.Resources.AppearancePropertyDialogTitle, model => new ScatterPlot3DAppearancePropertyPage(Model, "111003"));
            // The formatting page covers exactly the three scale axes X, Y and Z, passed as
            // IFormattingAxis through the axis formatting context.
            propertyDialog.AddPage(Forms.Properties.Resources.FormattingPropertyPageTitle, model => new FormattingPropertyPage(new AxisFormattingContext<ScatterPlot3D>(Model, new IFormattingAxis[] { Model.XAxis, Model.YAxis, Model.ZAxis }), "111027"));
            // The font page gets eleven entries. Each one pairs a label with the object that owns
            // the font and the name of the property holding it, such as a scale's Font or an
            // axis's TitleFont.
            propertyDialog.AddPage(Forms.Properties.Resources.FontsDialogTitle, model => new FontPropertyPage(new[]
                {
                    new FontSettings(Forms.Properties.Resources.XAxisLabelsFontSettingsName, Model.XAxis.Scale, ScaleBase.PropertyNames.Font),
                    new FontSettings(Forms.Properties.Resources.YAxisLabelsFontSettingsName, Model.YAxis.Scale, ScaleBase.PropertyNames.Font),
                    new FontSettings(Forms.Properties.Resources.ZAxisLabelsFontSettingsName, Model.ZAxis.Scale, ScaleBase.PropertyNames.Font),
                    new FontSettings(Forms.Properties.Resources.XAxisTitleFontSettingsName, Model.XAxis, ScaleAxisBase.PropertyNames.TitleFont),
                    new FontSettings(Forms.Properties.Resources.YAxisTitleFontSettingsName, Model.YAxis, ScaleAxisBase.PropertyNames.TitleFont),
                    new FontSettings(Forms.Properties.Resources.ZAxisTitleFontSettingsName, Model.ZAxis, ScaleAxisBase.PropertyNames.TitleFont),
                    new FontSettings(Forms.Properties.Resources.MarkerLabelsFontSettingsName, Model, ScatterPlot3D.PropertyNames.LabelFont),
                    new FontSettings(Forms.Properties.Resources.TrellisHeadersFontSettingsName, Model.Trellis, Trellis.PropertyNames.HeaderFont),
                    new FontSettings(Forms.Properties.Resources.LegendLabelsFontSettingsName, Model.Legend, Legend.PropertyNames.Font),
                    new FontSettings(Forms.Properties.Resources.DescriptionFontSettingsName, Model, Visualization.PropertyNames.DescriptionFont),
                    new FontSettings(Forms.Properties.Resources.LimitingMarkingsEmptyMessageFontSettingsName, Model.Data, VisualizationData.PropertyNames.LimitingMarkingsEmptyMessageFont)
                }, "111026", Model));
            // These three titles are the same strings GetPropertyPage returns for the axes, which
            // is how a double-clicked axis reaches its page.
            propertyDialog.AddPage(Forms.Properties.Resources.XAxisPropertyDialogTitle, model => new ScaleAxisPropertyPage(Model.XAxis, Forms.Properties.Resources.XAxisPropertyPageLabel, "111005"));
            propertyDialog.AddPage(Forms.Properties.Resources.YAxisPropertyDialogTitle, model => new ScaleAxisPropertyPage(Model.YAxis, Forms.Properties.Resources.YAxisPropertyPageLabel, "111006"));
            propertyDialog.AddPage(Forms.Properties.Resources.ZAxisPropertyDialogTitle, model => new ScaleAxisPropertyPage(Model.ZAxis, Forms.Properties.Resources.ZAxisPropertyPageLabel, "111008"));
            propertyDialog.AddPage(Forms.Properties.Resources.ColorsPropertyDialogTitle, model => new ColoringPropertyPage(Model.ColorAxis, "111012"));
            propertyDialog.AddPage(Forms.Properties.Resources.ActionsPropertyDialogTitle, model => new ActionsPropertyPage(Model, "111035"));
            propertyDialog.AddPage(Forms.Properties.Resources.ScatterPlotMarkerSizePropertyPageTitle, model => new ScatterPlotMarkerSizePropertyPage(Model, "111013"));
            propertyDialog.AddPage(Forms.Properties.Resources.ScatterPlotMarkerShapePropertyPageTitle, model => new ScatterPlot3DMarkerShapePropertyPage(Model, "111014"));
            propertyDialog.AddPage(Forms.Properties.Resources.LabelsPropertyDialogTitle, model => new ScatterPlotLabelsPropertyPage(Model, "111015"));
            // The tooltip page edits the result of Model.GetDetails(), which is fetched only when
            // this factory runs.
            propertyDialog.AddPage(Forms.Properties.Resources.ToolTipsPropertyDialogTitle, model => new DetailsPropertyPage(Model.GetDetails(), "111016"));
            propertyDialog.AddPage(Forms.Properties.Resources.LegendPropertyPageTitle, model => new LegendPropertyPage(Model.Legend, "111017"));
            propertyDialog.AddPage(Forms.Properties.Resources.TrellisPropertyDialogTitle, model => new TrellisPropertyPage(Model.Trellis, "111018"));
            // The marker-by page is an aggregation page bound to both the Model and its
            // MarkerByAxis. Its title matches the one GetPropertyPage returns for MarkerByAxis.
            propertyDialog.AddPage(Forms.Properties.Resources.MarkerByPropertyPageTitle, model => new AggregationPropertyPage(Model, Model.MarkerByAxis, "111009"));
            propertyDialog.AddPage(Forms.Properties.Resources.SelectionsPropertyDialogTitle, model => new SelectionsPropertyPage(Model, "111032"));
            // This factory needs a block body because the rule collection comes back through an
            // out parameter of TryGetFilterRules.
            propertyDialog.AddPage(Forms.Properties.Resources.RulesPropertyDialogTitle, model =>
            {
                FilterRuleCollection filterRuleCollection;
                Model.TryGetFilterRules(out filterRuleCollection);
                return new RulesPropertyPage(filterRuleCollection, "111031");
            });
        }

        /// <summary>
        /// Called when the context menu is created, after the context menu is populated with the default value and before it is shown to the user.
        /// Override to add additional custom menu items.
        /// </summary>
        /// <param name="e">The <see cref="PopulateMenuEventArgs"/> that contains the event data.</param>
        protected override void InitVisualizationFeaturesMenuCore(PopulateMenuEventArgs e)
        {
            // The base call runs first, so its items are added before the six plot-option items
            // below.
            base.InitVisualizationFeaturesMenuCore(e);

            var xaxisSelectorsItem = new System.Windows.Forms.ToolStripMenuItem(Properties.Resources.PlotOptionsMenuXaxisSelector);
            xaxisSelectorsItem.Click += XAxisSelectorsMenuItemClick;
            // Checked shows the X axis selector flag as it is when the menu is built. Clicking the
            // item inverts the flag read at click time, not this snapshot.
            xaxisSelectorsItem.Checked = IsXaxisSelectorsOn();
            e.AddMenuItem(xaxisSelectorsItem);

            var yaxisSelectorsMenuItem = new System.Windows.Forms.ToolStripMenuItem(Properties.Resources.PlotOptionsMenuYaxisSelector);
            yaxisSelectorsMenuItem.Click += YAxisSelectorsMenuItemClick;
            yaxisSelectorsMenuItem.Checked = IsYaxisSelectorsOn();
            e.AddMenuItem(yaxisSelectorsMenuItem);

            var zaxisSelectorsMenuItem = new System.Windows.Forms.ToolStripMenuItem(Properties.Resources.PlotOptionsMenuZaxisSelector);
            zaxisSelectorsMenuItem.Click += ZAxisSelectorsMenuItemClick;
            zaxisSelectorsMenuItem.Checked = IsZaxisSelectorsOn();
            e.AddMenuItem(zaxisSelectorsMenuItem);

            var scaleLabelsItem = new System.Windows.Forms.ToolStripMenuItem(Properties.Resources.PlotOptionsMenuScaleLabels);
            scaleLabelsItem.Click += ScaleLabelsMenuItemClick;
            // The item is checked when any of the three scales shows labels. For example, if only
            // the Z scale shows labels, the item is checked, and one click turns labels off on all
            // three.
            scaleLabelsItem.Checked = IsScaleLabelsOn();
            e.AddMenuItem(scaleLabelsItem);

            var zoomSlidersItem = new System.Windows.Forms.ToolStripMenuItem(Properties.Resources.PlotOptionsMenuZoomSliders);
            zoomSlidersItem.Click += ZoomSlidersMenuItemClick;
            // The item is checked when manual zoom is on for at least one axis, by the rule in
            // AreZoomSlidersOn.
            zoomSlidersItem.Checked = AreZoomSlidersOn();
            e.AddMenuItem(zoomSlidersItem);

            var navigationButtonsMenuItem = new System.Windows.Forms.ToolStripMenuItem(Properties.Resources.PlotOptionsMenuNavigationButtons);
            navigationButtonsMenuItem.Click += NavigationButtonsMenuItemClick;
            // Navigation buttons are a single Model flag, so no any-of rule is needed here.
            navigationButtonsMenuItem.Checked = Model.ShowNavigationControls;
            e.AddMenuItem(navigationButtonsMenuItem);

        }


        /// <summary>
        /// Returns true if at least one of the three axes has ManualZoom set.
        /// </summary>
        private bool AreZoomSlidersOn()
        {
            return Model.XAxis.ManualZoom || Model.YAxis.ManualZoom || Model.ZAxis.ManualZoom;
        }

        private bool IsResetNavigationEnabled()
        {
            IZoomable xaxis = Model.XAxis;
            IZoomable yaxis = Model.YAxis;
            IZoomable zaxis = Model.ZAxis;

            // CanZoom is read through IZoomable. The result is true if any axis can zoom or if the
            // camera is not in its default state.
            return xaxis.CanZoom || yaxis.CanZoom || zaxis.CanZoom || !Model.Camera.IsDefault;
        }

        private bool IsScaleLabelsOn()
        {
            // Returns true if at least one of the three scales shows labels, which is the rule the
            // menu item and its click handler both use.
            return Model.XAxis.Scale.ShowLabels || Model.YAxis.Scale.ShowLabels || Model.ZAxis.Scale.ShowLabels;
        }

        private bool IsXaxisSelectorsOn()
        {
            return Model.XAxis.ShowAxisSelector;
        }
        
        private bool IsYaxisSelectorsOn()
        {
            return Model.YAxis.ShowAxisSelector;
        }

        private bool IsZaxisSelectorsOn()
        {
            return Model.ZAxis.ShowAxisSelector;
        }

        private void NavigationButtonsMenuItemClick(object sender, EventArgs e)
        {
            // The flip runs inside a Model transaction, so the read and the write happen as one
            // change.
            Model.Transactions.ExecuteTransaction(() =>
            {
                Model.ShowNavigationControls = !Model.ShowNavigationControls;
            });
        }

        private void OnResetNavigationMenuItemClick(object sender, EventArgs e)
        {
            // All the resets run in one transaction, so the axes and the camera are reset
            // together.
            Model.Transactions.ExecuteTransaction(() =>
            {
                IZoomable xaxis = Model.XAxis;
                // Only axes that report CanZoom are reset.
                if (xaxis.CanZoom)
                {
                    xaxis.Reset();
                }
                IZoomable yaxis = Model.YAxis;
                if (yaxis.CanZoom)
                {
                    yaxis.Reset();
                }
                IZoomable zaxis = Model.ZAxis;
                if (zaxis.CanZoom)
                {
                    zaxis.Reset();
                }
                // The camera is reset every time, which is why a non-default camera alone is
                // enough to enable the menu item.
                Model.Camera.Reset();
            });
        }

        private void ScaleLabelsMenuItemClick(object sender, EventArgs e)
        {
            Model.Transactions.ExecuteTransaction(() =>
            {
                // Mixed states collapse to one value. For example, if X shows labels and Y and Z
                // do not, IsScaleLabelsOn is true, so newShowLabels is false and labels are turned
                // off on all three scales.
                bool newShowLabels = !IsScaleLabelsOn();
                Model.XAxis.Scale.ShowLabels = newShowLabels;
                Model.YAxis.Scale.ShowLabels = newShowLabels;
                Model.ZAxis.Scale.ShowLabels = newShowLabels;
            });
        }

        /// <summary>
        /// The current flag is read inside the transaction and the inverse is written back, so a
        /// stale Checked value on the menu item does not matter.
        /// </summary>
        private void ToggleXaxisSelectors()
        {
            Model.Transactions.ExecuteTransaction(() =>
            {
                Model.XAxis.ShowAxisSelector = !IsXaxisSelectorsOn();
            });
        }

        private void ToggleYaxisSelectors()
        {
            Model.Transactions.ExecuteTransaction(() =>
            {
                Model.YAxis.ShowAxisSelector = !IsYaxisSelectorsOn();
            });
        }

        private void ToggleZaxisSelectors()
        {
            Model.Transactions.ExecuteTransaction(() =>
            {
                Model.ZAxis.ShowAxisSelector = !IsZaxisSelectorsOn();
            });
        }

        /// <summary>
        /// The axis-selector click handlers ignore their arguments and pass straight to the
        /// matching toggle method.
        /// </summary>
        private void XAxisSelectorsMenuItemClick(object sender, EventArgs e)
        {
            ToggleXaxisSelectors();
        }

        private void YAxisSelectorsMenuItemClick(object sender, EventArgs e)
        {
            ToggleYaxisSelectors();
        }

        private void ZAxisSelectorsMenuItemClick(object sender, EventArgs e)
        {
            ToggleZaxisSelectors();
        }

        private void ZoomSlidersMenuItemClick(object sender, EventArgs e)
        {
            // isOn is read before the transaction starts and uses the any-of rule. For example, if
            // manual zoom is on only for Y, isOn is true and all three axes are set to false.
            var isOn = AreZoomSlidersOn();
            Model.XAxis.Transactions.ExecuteTransaction(() =>
            {
                // All three axes are given the same value, so after any click they agree on
                // ManualZoom.
                Model.XAxis.ManualZoom = !isOn;
                Model.YAxis.ManualZoom = !isOn;
                Model.ZAxis.ManualZoom = !isOn;
            });
        }
    }
}
