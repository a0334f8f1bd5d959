/*
 * Connects a combination chart (bars plus lines) to its desktop web view host. It builds the
 * chart's context menu items, maps a clicked document node to the title of the property page to
 * open, and registers every property dialog page. It also adds axis selector, scale label and zoom
 * slider toggles to the visualization features menu. Menu check marks are computed from the model
 * when the menu is built. Click handlers read the model again at click time and write the new
 * state, mostly inside a model transaction so related property changes are grouped together.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Forms.Visuals.Actions;
using Elteno.Dxp.Forms.Visuals.Plots;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Web.Forms.Visuals.Plots;

using Resources = Elteno.Dxp.Forms.Properties.Resources;

namespace Elteno.Dxp.Forms.WebView
{
	/// <summary>
	/// The generic arguments tie this controller to CombinationChartWebView and make Model a
	/// CombinationChart.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class CombinationChartWebViewController : CanvasVisualizationWebViewController<CombinationChartWebView, CombinationChart>
	{
		public CombinationChartWebViewController(CombinationChartWebView view) : base(view)
		{
		}

		/// <summary>
		/// Bar layout and series type items appear only when the user can edit visualizations, each
		/// group followed by a separator; the curves menu for Model.FittingModels is appended
		/// regardless of edit permission.
		/// </summary>
		protected override ToolStripItem[] CreatePlotSpecificMenuItems()
		{
			var menuItems = new List<ToolStripItem>();
			if (CanEditVisualizations)
			{
				var sideBySideBars = new ToolStripMenuItem(Resources.SideBySideBarsText, Resources.SideBySideBars);
				// The Tag holds the StackMode that the shared StackBarsMenuItemClick handler
				// applies, and the two layout items act as a radio pair because each is checked
				// only when the current mode equals its own Tag.
				sideBySideBars.Tag = StackMode.None;
				sideBySideBars.Checked = Model.Bars.StackMode == StackMode.None;
				sideBySideBars.Click += StackBarsMenuItemClick;
				menuItems.Add(sideBySideBars);

				var stackedBars = new ToolStripMenuItem(Resources.StackedBarsText, Resources.StackedBars);
				stackedBars.Tag = StackMode.Stack;
				stackedBars.Checked = Model.Bars.StackMode == StackMode.Stack;
				stackedBars.Click += StackBarsMenuItemClick;
				menuItems.Add(stackedBars);

				var reverseSegmentOrder = new ToolStripMenuItem(Resources.ReverseBarSegmentOrder);
				reverseSegmentOrder.Checked = Model.Bars.ReverseSegmentOrder;
				// Segment order matters only for stacked bars, so the item is greyed out while the
				// mode is StackMode.None.
				reverseSegmentOrder.Enabled = Model.Bars.StackMode != StackMode.None;
				// Flips the value read at click time, so the check mark set above does not drive
				// the result.
				reverseSegmentOrder.Click += (sender, args) => Model.Bars.ReverseSegmentOrder = !Model.Bars.ReverseSegmentOrder;
				menuItems.Add(reverseSegmentOrder);

				menuItems.Add(new ToolStripSeparator());

				var allBar = new ToolStripMenuItem();
				allBar.Text = Resources.ShowAllSeriesAsBars;
				// The Tag carries the series type that ShowAllAsItemClick applies to the whole
				// chart; neither of these items is ever shown checked.
				allBar.Tag = CombinationChartSeriesType.Bar;
				allBar.Click += ShowAllAsItemClick;
				menuItems.Add(allBar);

				var allLine = new ToolStripMenuItem();
				allLine.Text = Resources.ShowAllSeriesAsLines;
				allLine.Tag = CombinationChartSeriesType.Line;
				allLine.Click += ShowAllAsItemClick;
				menuItems.Add(allLine);

				menuItems.Add(new ToolStripSeparator());
			}

			menuItems.Add(CreateCurvesMenu(Model.FittingModels));

			return menuItems.ToArray();
		}

		protected override string GetHelpTopicId()
		{
			return "113000";
		}

		/// <summary>
		/// Returns the title of the page to select for the clicked node, using the same resource
		/// strings that InitPropertyDialog registers: clicking either an axis or its scale opens
		/// that axis page, the color axis opens the Series page, fitting models open Curves, and
		/// any other node falls back to the base lookup.
		/// </summary>
		protected override string GetPropertyPage(PropertyContext context)
		{
			DocumentNode target = context.Target;

			if (target == Model.XAxis || target == Model.XAxis.Scale)
			{
				return Resources.XAxisPropertyDialogTitle;
			}
			else if (target == Model.YAxis || target == Model.YAxis.Scale)
			{
				return Resources.YAxisPropertyDialogTitle;
			}
			else if (target == Model.ColorAxis)
			{
				return Resources.SeriesPropertyDialogTitle;
			}
			else if (target == Model.FittingModels)
			{
				return Resources.CurvesPropertyDialogTitle;
			}

			return base.GetPropertyPage(context);
		}

		/// <summary>
		/// Pages are registered in this order, each as a lambda that ignores its argument and
		/// captures Model, paired with its own help topic string.
		/// </summary>
		protected override void InitPropertyDialog(PropertyDialog propertyDialog)
		{
			propertyDialog.AddPage(Resources.GeneralPropertyDialogTitle, _ => new GeneralPropertyPage(Model, "113002"));

			propertyDialog.AddPage(Resources.DataPropertyDialogTitle, _ => new DataPropertyPage(Model, "113024"));

			propertyDialog.AddPage(Elteno.Dxp.Application.Properties.Resources.AppearancePropertyDialogTitle, _ => new CombinationChartAppearancePropertyPage(Model, "113003"));

			propertyDialog.AddPage(Resources.FormattingPropertyPageTitle, _ => new FormattingPropertyPage(new AxisFormattingContext<CombinationChart>(Model, Model.XAxis, Model.YAxis), "113027"));

			// Each FontSettings entry pairs a display name with the document node and the property
			// name that holds that text element's font.
			propertyDialog.AddPage(Resources.FontsDialogTitle, _ => new FontPropertyPage(new[] {
				new FontSettings(Resources.XAxisLabelsFontSettingsName, Model.XAxis.Scale, ScaleBase.PropertyNames.Font),
				new FontSettings(Resources.YAxisLabelsFontSettingsName, Model.YAxis.Scale, ScaleBase.PropertyNames.Font),
				new FontSettings(Resources.XAxisTitlePrintFontSettingsName, Model.XAxis, ScaleAxisBase.PropertyNames.TitleFont),
				new FontSettings(Resources.YAxisTitlePrintFontSettingsName, Model.YAxis, ScaleAxisBase.PropertyNames.TitleFont),
				new FontSettings(Resources.VisualizationLabelsFontSettingsName, Model, CombinationChart.PropertyNames.LabelFont),
				new FontSettings(Resources.TrellisHeadersFontSettingsName, Model.Trellis, Trellis.PropertyNames.HeaderFont),
				new FontSettings(Resources.LegendLabelsFontSettingsName, Model.Legend, Legend.PropertyNames.Font),
				new FontSettings(Resources.CurvesLabelsFontSettingsName, Model.FittingModels, global::Elteno.Dxp.Application.Visuals.FittingModels.FittingModelCollection.PropertyNames.LabelFont),
				new FontSettings(Resources.DescriptionFontSettingsName, Model, Visualization.PropertyNames.DescriptionFont),
				new FontSettings(Resources.LimitingMarkingsEmptyMessageFontSettingsName, Model.Data, VisualizationData.PropertyNames.LimitingMarkingsEmptyMessageFont)
			}, "113026", Model));

			propertyDialog.AddPage(Resources.XAxisPropertyDialogTitle, _ => new ScaleAxisPropertyPage(Model.XAxis, Resources.XAxisPropertyPageLabel, "113005"));

			// The Y axis page also receives the color axis, so both can be edited from one page.
			propertyDialog.AddPage(Resources.YAxisPropertyDialogTitle, _ => new YAxisPropertyPage(Model.YAxis, Model.ColorAxis, "113006"));

			propertyDialog.AddPage(Resources.SeriesPropertyDialogTitle, _ => new CombinationChartSeriesPropertyPage(Model, "113028"));

			propertyDialog.AddPage(Resources.ActionsPropertyDialogTitle, _ => new ActionsPropertyPage(Model, "113035"));

			propertyDialog.AddPage(Resources.LabelsPropertyDialogTitle, _ => new CombinationChartLabelsPropertyPage(Model, "113015"));

			propertyDialog.AddPage(Resources.ToolTipsPropertyDialogTitle, _ => new DetailsPropertyPage(Model.Details, "113016"));

			propertyDialog.AddPage(Resources.LegendPropertyPageTitle, _ => new LegendPropertyPage(Model.Legend, "113017"));

			propertyDialog.AddPage(Resources.TrellisPropertyDialogTitle, _ => new TrellisPropertyPage(Model.Trellis, "113018"));

			propertyDialog.AddPage(Resources.CurvesPropertyDialogTitle, _ => new CurvesPropertyPage(Model.FittingModels, "113025"));

			propertyDialog.AddPage(Resources.SelectionsPropertyDialogTitle, _ => new SelectionsPropertyPage(Model, "113032"));

			propertyDialog.AddPage(Resources.RulesPropertyDialogTitle, _ => {
				// The rules page receives whatever the out parameter holds; the Boolean result of
				// the lookup is not used.
				Model.TryGetFilterRules(out FilterRuleCollection filterRules);
				return new RulesPropertyPage(filterRules, "113031");
			});

			// The styling page is added only while this feature toggle is on.
			if (FeatureToggles.ShowStylingPropertyPages)
			{
				propertyDialog.AddPage(Resources.StylingPropertyDialogTitle, _ => new StylingPropertyPage(Model.Visual, "9999999"));
			}
		}

		/// <summary>
		/// Base feature items are added first, then five toggles whose check marks reflect the
		/// model at the moment the menu opens.
		/// </summary>
		protected override void InitVisualizationFeaturesMenuCore(Elteno.Dxp.Forms.Components.PopulateMenuEventArgs e)
		{
			base.InitVisualizationFeaturesMenuCore(e);

			var xAxisSelectorsItem = new ToolStripMenuItem(Resources.PlotOptionsMenuXaxisSelector);
			xAxisSelectorsItem.Click += XAxisSelectorsMenuItemClick;
			xAxisSelectorsItem.Checked = IsXaxisSelectorsOn();
			e.AddMenuItem(xAxisSelectorsItem);

			var yAxisSelectorsItem = new ToolStripMenuItem(Resources.PlotOptionsMenuYaxisSelector);
			yAxisSelectorsItem.Click += YAxisSelectorsMenuItemClick;
			yAxisSelectorsItem.Checked = IsYaxisSelectorsOn();
			e.AddMenuItem(yAxisSelectorsItem);

			var scaleLabelsMenuItem = new ToolStripMenuItem(Resources.PlotOptionsMenuScaleLabels);
			scaleLabelsMenuItem.Click += ScaleLabelsMenuItem_Click;
			scaleLabelsMenuItem.Checked = IsScaleLabelsOn();
			e.AddMenuItem(scaleLabelsMenuItem);

			var xZoomSliderMenuItem = new ToolStripMenuItem(Resources.PlotOptionsMenuXZoomSlider);
			xZoomSliderMenuItem.Click += XZoomSliderMenuItem_Click;
			xZoomSliderMenuItem.Checked = IsXZoomSliderOn();
			e.AddMenuItem(xZoomSliderMenuItem);

			var yZoomSliderMenuItem = new ToolStripMenuItem(Resources.PlotOptionsMenuYZoomSlider);
			yZoomSliderMenuItem.Click += YZoomSliderMenuItem_Click;
			yZoomSliderMenuItem.Checked = IsYZoomSliderOn();
			e.AddMenuItem(yZoomSliderMenuItem);
		}

		private bool IsScaleLabelsOn()
		{
			// Counts as on when either axis shows labels; with X shown and Y hidden the item is
			// checked, and a click then hides both.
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

		private void ScaleLabelsMenuItem_Click(object sender, EventArgs e)
		{
			Model.Transactions.ExecuteTransaction(() => {
				// Computing the value inside the transaction and writing it to both scales brings
				// mixed states into line, so one click leaves both axes with the same setting.
				var showScaleLabels = !IsScaleLabelsOn();
				Model.XAxis.Scale.ShowLabels = showScaleLabels;
				Model.YAxis.Scale.ShowLabels = showScaleLabels;
			});
		}

		private void ShowAllAsItemClick(object sender, EventArgs e)
		{
			// The cast relies on the Tag set to a CombinationChartSeriesType when the item was
			// created in CreatePlotSpecificMenuItems.
			object tag = ((ToolStripMenuItem)sender).Tag;
			var type = (CombinationChartSeriesType)tag;
			Model.Transactions.ExecuteTransaction(() => {
				// Per-index series type entries are cleared first, so afterwards only the
				// chart-wide SeriesType remains set.
				Model.IndexedSeriesType.Clear();
				Model.SeriesType = type;
			});
		}

		private void StackBarsMenuItemClick(object sender, EventArgs e)
		{
			Model.Transactions.ExecuteTransaction(() => {
				var toolStripMenuItem = (ToolStripMenuItem)sender;
				// The Tag was set to a StackMode when the item was built, so this one handler
				// serves both layout items.
				Model.Bars.StackMode = (StackMode)toolStripMenuItem.Tag;
			});
		}

		private void ToggleXaxisSelectors()
		{
			Model.Transactions.ExecuteTransaction(() => Model.XAxis.ShowAxisSelector = !IsXaxisSelectorsOn());
		}

		private void ToggleYaxisSelectors()
		{
			Model.Transactions.ExecuteTransaction(() => Model.YAxis.ShowAxisSelector = !IsYaxisSelectorsOn());
		}

		private void XAxisSelectorsMenuItemClick(object sender, EventArgs e)
		{
			ToggleXaxisSelectors();
		}

		private void XZoomSliderMenuItem_Click(object sender, EventArgs e)
		{
			// The current ManualZoom value is read before the transaction starts, and its negation
			// is written inside a transaction on the X axis scale.
			var auto = IsXZoomSliderOn();
			Model.XAxis.Scale.Transactions.ExecuteTransaction(() => Model.XAxis.ManualZoom = !auto);
		}

		private void YAxisSelectorsMenuItemClick(object sender, EventArgs e)
		{
			ToggleYaxisSelectors();
		}

		private void YZoomSliderMenuItem_Click(object sender, EventArgs e)
		{
			var auto = IsYZoomSliderOn();
			// Mirrors the X slider: reads the Y axis ManualZoom and writes its negation in a
			// transaction on the Y axis scale.
			Model.YAxis.Scale.Transactions.ExecuteTransaction(() => Model.YAxis.ManualZoom = !auto);
		}
	}
}
