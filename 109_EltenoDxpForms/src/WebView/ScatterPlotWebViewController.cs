/*
 * Connects a ScatterPlot model to its web view. It supplies the plot-specific context menu items,
 * maps a clicked document node to a property page title, and fills the property dialog with the
 * scatter plot's pages. Each page is added as a lambda that ignores its parameter and reads the
 * controller's Model when it is invoked, not when AddPage is called. The five feature-menu toggles
 * share one pattern: a private Is…On method reads the model, and that same method sets the item's
 * check mark. The click handler writes the inverse of that reading inside a transaction.
 */
using System;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.FittingModels;
using Elteno.Dxp.Application.Visuals.Labels;
using Elteno.Dxp.Web.Forms.Visuals.Plots;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Forms.Visuals.Actions;
using Elteno.Dxp.Forms.Visuals.Coloring;
using Elteno.Dxp.Forms.Visuals.Plots;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.WebView
{
    /// <summary>
    /// <b>WARNING!</b> This class is intended for internal use by the Elteno platform
    /// only and will change or be removed. You should <em>never</em> use it in your
    /// code!
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class ScatterPlotWebViewController : CanvasVisualizationWebViewController<ScatterPlotWebView, ScatterPlot>
    {
        /// <summary>
        /// Adds no state of its own; everything the controller reads comes through the base class's
        /// Model.
        /// </summary>
        public ScatterPlotWebViewController(ScatterPlotWebView webView)
            : base(webView)
        {
        }


        /// <summary>
        /// Returns two items: a curves submenu built from the model's fitting models, and an item
        /// that clears labels the user has moved.
        /// </summary>
        protected override ToolStripItem[] CreatePlotSpecificMenuItems()
        {
            ToolStripMenuItem fittingCurveMenu = CreateCurvesMenu(Model.FittingModels);

            ToolStripMenuItem resetLabelsMenuItem =
                new ToolStripMenuItem(global::Elteno.Dxp.Forms.Properties.Resources.PlotContextMenuResetLabels);
            resetLabelsMenuItem.Click += OnResetLabelsToolStripMenuItemClick;
            // Enabled is evaluated once, when the menu is built, so the item reflects the
            // moved-label count at that moment; with zero moved labels the item is disabled and
            // its handler cannot run from this menu.
            resetLabelsMenuItem.Enabled = Model.ScatterLayer.MovedLabels.Count > 0;

            return new ToolStripItem[] { fittingCurveMenu, resetLabelsMenuItem };
        }


        /// <summary>
        /// Returns a fixed string identifier with no dependence on model state.
        /// </summary>
        protected override string GetHelpTopicId()
        {
            return "107000";
        }


        /// <summary>
        /// Compares the target by reference against each model node in turn and returns the first
        /// match, so the order of the branches decides the result if a node were reachable through
        /// more than one branch; any unmatched target falls through to the base implementation.
        /// </summary>
        protected override string GetPropertyPage(PropertyContext context)
        {
            DocumentNode target = context.Target;

            // Clicking either the axis itself or its scale leads to the same axis page title.
            if (target == Model.XAxis || target == Model.XAxis.Scale)
            {
                return Resources.XAxisPropertyDialogTitle;
            }
            else if (target == Model.YAxis || target == Model.YAxis.Scale)
            {
                return Resources.YAxisPropertyDialogTitle;
            }
            else if (target == Model.MarkerByAxis)
            {
                return Resources.MarkerByPropertyPageTitle;
            }
            else if (target == Model.ColorAxis)
            {
                return Resources.ColorsPropertyDialogTitle;
            }
            else if (target == Model.ShapeAxis || target == Model.ScatterLayer.PieMarker.SectorSizeAxis)
            {
                return Resources.ScatterPlotMarkerShapePropertyPageTitle;
            }
            else if (target == Model.SizeAxis)
            {
                return Resources.ScatterPlotMarkerSizePropertyPageTitle;
            }
            else if (target == Model.RotationAxis)
            {
                return Resources.MarkerRotationPropertyPageTitle;
            }
            else if (target == Model.LineConnection.ConnectionAxis || target == Model.LineConnection.OrderAxis)
            {
                return Resources.ScatterPlotLineConnectionPropertyPageTitle;
            }
            else if (target == Model.FittingModels)
            {
                return Resources.CurvesPropertyDialogTitle;
            }
            else
            {
                return base.GetPropertyPage(context);
            }
        }


        /// <summary>
        /// Registers pages in the order they appear below; the dialog height addition is set before
        /// any page is added.
        /// </summary>
        protected override void InitPropertyDialog(PropertyDialog propertyDialog)
        {
            propertyDialog.AdditionalDialogHeight = 90;

            // General
            propertyDialog.AddPage(
                global::Elteno.Dxp.Forms.Properties.Resources.GeneralPropertyDialogTitle,
                model => new GeneralPropertyPage(Model, "107002"));

            // Data
            propertyDialog.AddPage(
                global::Elteno.Dxp.Forms.Properties.Resources.DataPropertyDialogTitle,
                model => new DataPropertyPage(Model, "107024"));

            // Appearance
            propertyDialog.AddPage(
                global::Elteno.Dxp.Application.Properties.Resources.AppearancePropertyDialogTitle,
                model => new ScatterPlotAppearancePropertyPage(Model, "107003"));

            // Formatting
            propertyDialog.AddPage(
                global::Elteno.Dxp.Forms.Properties.Resources.FormattingPropertyPageTitle,
                model => new FormattingPropertyPage(new AxisFormattingContext<ScatterPlot>(Model, new IFormattingAxis[] { Model.XAxis, Model.YAxis }), "107027"));

            // Fonts
            propertyDialog.AddPage(
                global::Elteno.Dxp.Forms.Properties.Resources.FontsDialogTitle,
                model => new FontPropertyPage(
                    new FontSettings[]
                    {
                        new FontSettings(
                            Resources.XAxisLabelsFontSettingsName,
                            Model.XAxis.Scale,
                            ScaleBase.PropertyNames.Font),
                        new FontSettings(
                            Resources.YAxisLabelsFontSettingsName,
                            Model.YAxis.Scale,
                            ScaleBase.PropertyNames.Font),
                        new FontSettings(
                            Resources.XAxisTitlePrintFontSettingsName,
                            Model.XAxis,
                            Axis.PropertyNames.TitleFont),
                        new FontSettings(
                            Resources.YAxisTitlePrintFontSettingsName,
                            Model.YAxis,
                            Axis.PropertyNames.TitleFont),
                        new FontSettings(
                            Resources.MarkerLabelsFontSettingsName,
                            Model.ScatterLayer,
                            ScatterLayer.PropertyNames.LabelFont),
                        new FontSettings(
                            Resources.TrellisHeadersFontSettingsName,
                            Model.Trellis,
                            Trellis.PropertyNames.HeaderFont),
                        new FontSettings(
                            Resources.LegendLabelsFontSettingsName,
                            Model.Legend,
                            Legend.PropertyNames.Font),
                        new FontSettings(
                            Resources.CurvesLabelsFontSettingsName,
                            Model.FittingModels,
                            FittingModelCollection.PropertyNames.LabelFont),
                        new FontSettings(
                            Resources.DescriptionFontSettingsName,
                            Model,
                            Visualization.PropertyNames.DescriptionFont),
                        new FontSettings(
                            Resources.LimitingMarkingsEmptyMessageFontSettingsName,
                            Model.Data,
                            VisualizationData.PropertyNames.LimitingMarkingsEmptyMessageFont),
                    },
                    "107026", Model));

            // X-Axis
            propertyDialog.AddPage(
                global::Elteno.Dxp.Forms.Properties.Resources.XAxisPropertyDialogTitle,
                model => new ScaleAxisPropertyPage(Model.XAxis, Resources.XAxisPropertyPageLabel, "107005"));

            // Y-Axis
            propertyDialog.AddPage(
                global::Elteno.Dxp.Forms.Properties.Resources.YAxisPropertyDialogTitle,
                model => new YAxisPropertyPage(Model.YAxis, Model.ColorAxis, "107006"));

            // Colors
            propertyDialog.AddPage(
                global::Elteno.Dxp.Forms.Properties.Resources.ColorsPropertyDialogTitle,
                model => new ColoringPropertyPage(Model.ColorAxis, "107012"));

            // Actions
            propertyDialog.AddPage(
                global::Elteno.Dxp.Forms.Properties.Resources.ActionsPropertyDialogTitle,
                _ => new ActionsPropertyPage(Model, "107035"));

            // Marker Size
            propertyDialog.AddPage(
                global::Elteno.Dxp.Forms.Properties.Resources.ScatterPlotMarkerSizePropertyPageTitle,
                model => new ScatterPlotMarkerSizePropertyPage(Model.ScatterLayer, "107013", Model.ScatterLayer.GetIsTiledMarkersOnTrigger(),
                    () => !Model.ScatterLayer.IsTiledMarkersOn));

            // Marker Shape
            propertyDialog.AddPage(
                global::Elteno.Dxp.Forms.Properties.Resources.ScatterPlotMarkerShapePropertyPageTitle,
                model => new ScatterPlotMarkerShapePropertyPage(Model.ScatterLayer, "107014"));

            // Marker Rotation
            propertyDialog.AddPage(
                global::Elteno.Dxp.Forms.Properties.Resources.MarkerRotationPropertyPageTitle,
                model => new MarkerRotationPropertyPage(Model.ScatterLayer, "107034"));

            // Drawing Order
            propertyDialog.AddPage(
                global::Elteno.Dxp.Forms.Properties.Resources.DrawingOrderPropertyDialogTitle,
                model => new OrderByAxisPropertyPage(Model.ScatterLayer.DrawingOrderAxis, "107033"));

            // Labels
            propertyDialog.AddPage(
                global::Elteno.Dxp.Forms.Properties.Resources.LabelsPropertyDialogTitle,
                model => new ScatterPlotLabelsPropertyPage(Model.ScatterLayer, "107015"));

            // Tooltips
            propertyDialog.AddPage(
                global::Elteno.Dxp.Forms.Properties.Resources.ToolTipsPropertyDialogTitle,
                model => new DetailsPropertyPage(Model.GetDetails(), "107016"));

            // Legend
            propertyDialog.AddPage(
                global::Elteno.Dxp.Forms.Properties.Resources.LegendPropertyPageTitle,
                model => new LegendPropertyPage(Model.Legend, "107017"));

            // Trellis
            propertyDialog.AddPage(
                global::Elteno.Dxp.Forms.Properties.Resources.TrellisPropertyDialogTitle,
                model => new TrellisPropertyPage(Model.Trellis, "107018"));

            // Line Connections
            propertyDialog.AddPage(
                global::Elteno.Dxp.Forms.Properties.Resources.ScatterPlotLineConnectionPropertyPageTitle,
                model => new ScatterPlotLineConnectionPropertyPage(Model.ScatterLayer, "107019"));

            // Marker By
            propertyDialog.AddPage(
                global::Elteno.Dxp.Forms.Properties.Resources.MarkerByPropertyPageTitle,
                model => new AggregationPropertyPage(Model, Model.MarkerByAxis, "107020"));

            // Fitting Curves
            propertyDialog.AddPage(
                global::Elteno.Dxp.Forms.Properties.Resources.CurvesPropertyDialogTitle,
                model => new CurvesPropertyPage(Model.FittingModels, "107025"));

            // Errorbars
            if (Model.Context.GetService<Elteno.Dxp.Framework.License.LicenseManager>().IsEnabled(LicensedFeatures.ErrorBars))
            {
                // The error bars page is offered only when the license manager reports the error
                // bars feature as enabled; the check runs each time the dialog is initialized, not
                // when the page is shown.
                propertyDialog.AddPage(
                    global::Elteno.Dxp.Forms.Properties.Resources.ErrorBarsPropertyDialogTitle,
                    model => new ErrorBarsPropertyPage(Model.XAxis, Model.YAxis, "107028"));
            }

            // Selections
            propertyDialog.AddPage(
                global::Elteno.Dxp.Forms.Properties.Resources.SelectionsPropertyDialogTitle,
                model => new SelectionsPropertyPage(Model, "107032"));

            // Rules
            propertyDialog.AddPage(
                global::Elteno.Dxp.Forms.Properties.Resources.RulesPropertyDialogTitle,
                model =>
                {
                    // The rules collection comes back through the out parameter and is handed to
                    // the page as is.
                    FilterRuleCollection rules;
                    Model.TryGetFilterRules(out rules);
                    return new RulesPropertyPage(rules, "107031");
                });

            // The styling page depends on a static feature toggle that is read once, at dialog
            // initialization.
            if (Elteno.Dxp.Internal.FeatureToggles.ShowStylingPropertyPages)
            {
                propertyDialog.AddPage(global::Elteno.Dxp.Forms.Properties.Resources.StylingPropertyDialogTitle,
                                       model => new StylingPropertyPage(Model.Visual, "9999999"));
            }
        }

        /// <summary>
        /// Base features are added first, so these five items follow them in the menu.
        /// </summary>
        protected override void InitVisualizationFeaturesMenuCore(PopulateMenuEventArgs e)
        {
            base.InitVisualizationFeaturesMenuCore(e);

            ToolStripMenuItem xAxisSelectorsMenuItem = new ToolStripMenuItem(global::Elteno.Dxp.Forms.Properties.Resources.PlotOptionsMenuXaxisSelector);
            xAxisSelectorsMenuItem.Click += XAxisSelectorsMenuItemClick;
            // Check states are read from the model at build time; each click handler recomputes
            // the state itself instead of trusting the item's Checked value.
            xAxisSelectorsMenuItem.Checked = IsXaxisSelectorsOn();
            e.AddMenuItem(xAxisSelectorsMenuItem);

            ToolStripMenuItem yAxixSelectorsMenuItem = new ToolStripMenuItem(global::Elteno.Dxp.Forms.Properties.Resources.PlotOptionsMenuYaxisSelector);
            yAxixSelectorsMenuItem.Click += YAxisSelectorsMenuItemClick;
            yAxixSelectorsMenuItem.Checked = IsYaxisSelectorsOn();
            e.AddMenuItem(yAxixSelectorsMenuItem);

            // This one item controls labels on both scales; its check mark follows
            // IsScaleLabelsOn.
            ToolStripMenuItem scaleLabelsMenuItem = new ToolStripMenuItem(global::Elteno.Dxp.Forms.Properties.Resources.PlotOptionsMenuScaleLabels);
            scaleLabelsMenuItem.Click += ScaleLabelsMenuItemClick;
            scaleLabelsMenuItem.Checked = IsScaleLabelsOn();
            e.AddMenuItem(scaleLabelsMenuItem);

            ToolStripMenuItem xZoomSliderMenuItem = new ToolStripMenuItem(global::Elteno.Dxp.Forms.Properties.Resources.PlotOptionsMenuXZoomSlider);
            xZoomSliderMenuItem.Click += XZoomSliderMenuItemClick;
            xZoomSliderMenuItem.Checked = IsXZoomSliderOn();
            e.AddMenuItem(xZoomSliderMenuItem);

            ToolStripMenuItem yZoomSliderMenuItem = new ToolStripMenuItem(global::Elteno.Dxp.Forms.Properties.Resources.PlotOptionsMenuYZoomSlider);
            yZoomSliderMenuItem.Click += YZoomSliderMenuItemClick;
            yZoomSliderMenuItem.Checked = IsYZoomSliderOn();
            e.AddMenuItem(yZoomSliderMenuItem);
        }


        /// <summary>
        /// Counts as on when either scale shows labels, so a mixed state reads as on. Example: X
        /// shows labels and Y does not, so this returns true; a click then sets show to false and
        /// hides labels on both axes.
        /// </summary>
        private bool IsScaleLabelsOn()
        {
            return Model.XAxis.Scale.ShowLabels || Model.YAxis.Scale.ShowLabels;
        }


        private bool IsXaxisSelectorsOn()
        {
            return Model.XAxis.ShowAxisSelector;
        }


        private bool IsXZoomSliderOn()
        {
            return Model.XAxis.ManualZoom;
        }


        private bool IsYaxisSelectorsOn()
        {
            return Model.YAxis.ShowAxisSelector;
        }


        private bool IsYZoomSliderOn()
        {
            return Model.YAxis.ManualZoom;
        }


        private void OnResetLabelsToolStripMenuItemClick(object sender, EventArgs e)
        {
            // Empties the moved-labels collection, which is what enables the reset item the next
            // time the menu is built.
            Model.ScatterLayer.MovedLabels.Clear();
        }


        private void ScaleLabelsMenuItemClick(object sender, EventArgs e)
        {
            // Both axes are written inside one transaction so the pair changes together rather
            // than as two separate model edits.
            this.Model.Transactions.ExecuteTransaction(() =>
            {
                // The current state is read inside the transaction, just before both scales are
                // set to its inverse.
                bool show = !this.IsScaleLabelsOn();
                this.Model.XAxis.Scale.ShowLabels = show;
                this.Model.YAxis.Scale.ShowLabels = show;
            });
        }


        private void ToggleXaxisSelectors()
        {
            // Reads the current selector flag and writes its negation within a single model
            // transaction.
            this.Model.Transactions.ExecuteTransaction(() => this.Model.XAxis.ShowAxisSelector = !this.IsXaxisSelectorsOn());
        }


        private void ToggleYaxisSelectors()
        {
            // Same pattern as the X-axis toggle, applied to the Y axis.
            this.Model.Transactions.ExecuteTransaction(() => this.Model.YAxis.ShowAxisSelector = !this.IsYaxisSelectorsOn());
        }


        private void XAxisSelectorsMenuItemClick(object sender, EventArgs e)
        {
            // Delegates to the toggle so the menu handler holds no logic of its own.
            this.ToggleXaxisSelectors();
        }


        private void XZoomSliderMenuItemClick(object sender, EventArgs e)
        {
            // Forward to the axis it's connected to
            bool auto = this.IsXZoomSliderOn();
            // The current ManualZoom value is captured before the transaction, and its negation is
            // written through the X scale's transaction object rather than the model's.
            this.Model.XAxis.Scale.Transactions.ExecuteTransaction(() => this.Model.XAxis.ManualZoom = !auto);
        }


        private void YAxisSelectorsMenuItemClick(object sender, EventArgs e)
        {
            // Delegates to the Y selector toggle.
            this.ToggleYaxisSelectors();
        }


        private void YZoomSliderMenuItemClick(object sender, EventArgs e)
        {
            // Forward to the axis it's connected to
            bool auto = this.IsYZoomSliderOn();
            // Mirrors the X zoom handler: ManualZoom is read first, then its negation is written
            // through the Y scale's transactions.
            this.Model.YAxis.Scale.Transactions.ExecuteTransaction(() => this.Model.YAxis.ManualZoom = !auto);
        }
    }
}
