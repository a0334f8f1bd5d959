/*
 * Supplies the bar chart's web view controller with its context menu entries, its property dialog
 * pages and its plot-options toggles, and turns clicks on those entries into changes on the bar
 * chart model. Each checked or enabled state is read from the model when the menu is built, while
 * each click handler reads the model again when it runs. Orientation and stack-mode entries store
 * their target value in Tag, and shared handlers unbox it. Scale-label changes run as one
 * transaction so both axes end up with the same setting.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.FittingModels;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Forms.Visuals.Actions;
using Elteno.Dxp.Forms.Visuals.Coloring;
using Elteno.Dxp.Forms.Visuals.Plots;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Forms.Visuals.Plots;

namespace Elteno.Dxp.Forms.WebView
{
	[DoNotUseOutsideAssembly]
	internal sealed class BarChartWebViewController : CanvasVisualizationWebViewController<BarChartWebView, BarChart>
	{
		public BarChartWebViewController(BarChartWebView webView) : base(webView)
		{
		}

		/// <summary>
		/// Builds a new item list on every call. The orientation pair and the three stack-mode
		/// items behave like radio groups: their checks come from IsTransposed and from comparing
		/// StackMode, so one item per group is checked whenever StackMode is one of the three
		/// listed values.
		/// </summary>
		protected override ToolStripItem[] CreatePlotSpecificMenuItems()
		{
			var menuItems = new List<ToolStripItem>();
			// Without edit rights, none of the editing items are added and only the curves menu is
			// returned.
			if (CanEditVisualizations)
			{
				var verticalBars = new ToolStripMenuItem(Resources.VerticalBarsContextMenuItem, Resources.VerticalBars);
				verticalBars.Checked = !Model.IsTransposed;
				verticalBars.Click += BarsOrientationMenuItem_Click;
				// BarsOrientationMenuItem_Click unboxes Tag as BarChartOrientation, so any item
				// wired to that handler must carry such a tag, or the cast throws.
				verticalBars.Tag = BarChartOrientation.Vertical;
				menuItems.Add(verticalBars);

				var horizontalBars = new ToolStripMenuItem(Resources.HorizontalBarsContextMenuItem, Resources.HorizontalBars);
				horizontalBars.Checked = Model.IsTransposed;
				horizontalBars.Click += BarsOrientationMenuItem_Click;
				horizontalBars.Tag = BarChartOrientation.Horizontal;
				menuItems.Add(horizontalBars);

				var sideBySideBars = new ToolStripMenuItem(Resources.SideBySideBarsText, Resources.SideBySideBars);
				// StackBarsMenuItemClick casts Tag to StackMode and assigns it directly, so the
				// tag alone decides which mode a click selects.
				sideBySideBars.Tag = StackMode.None;
				sideBySideBars.Checked = Model.StackMode == StackMode.None;
				sideBySideBars.Click += StackBarsMenuItemClick;
				menuItems.Add(sideBySideBars);

				var stackedBars = new ToolStripMenuItem(Resources.StackedBarsText, Resources.StackedBars);
				stackedBars.Tag = StackMode.Stack;
				stackedBars.Checked = Model.StackMode == StackMode.Stack;
				stackedBars.Click += StackBarsMenuItemClick;
				menuItems.Add(stackedBars);
				
				var stackedBars100 = new ToolStripMenuItem(Resources.HundredPercentStackedBarsText, Resources.HundredPercentStackedBars);
				stackedBars100.Tag = StackMode.Stack100Percent;
				stackedBars100.Checked = Model.StackMode == StackMode.Stack100Percent;
				stackedBars100.Click += StackBarsMenuItemClick;
				menuItems.Add(stackedBars100);

				// Sorting by value is enabled only for a categorical x axis; in any other axis
				// mode the item is shown but greyed out.
				var sortBarsByValueButton =
					new ToolStripMenuItem(Resources.SortBarsByValueText)
					{
						Checked = Model.SortedBars,
						Enabled = Model.XAxis.AxisMode == AxisMode.Categorical,
					};
				// Toggles from the model's current value at click time, not from the item's
				// Checked snapshot, so a stale menu still flips the real state.
				sortBarsByValueButton.Click += (sender, args) => Model.SortedBars = !Model.SortedBars;
				menuItems.Add(sortBarsByValueButton);

				// Segment order only affects stacked bars, so the item is disabled when StackMode
				// is None.
				var reverseBarOrderButton =
					new ToolStripMenuItem(Resources.ReverseBarSegmentOrder)
					{
						Checked = Model.ReverseSegmentOrder,
						Enabled = Model.StackMode != StackMode.None
					};
				reverseBarOrderButton.Click += (sender, args) => Model.ReverseSegmentOrder = !Model.ReverseSegmentOrder;
				menuItems.Add(reverseBarOrderButton);
			}
			// Added whether or not the user can edit, and always as the last item.
			menuItems.Add(CreateCurvesMenu(this.Model.FittingModels));
			return menuItems.ToArray();
		}

		protected override string GetHelpTopicId()
		{
			return "103000";
		}

		/// <summary>
		/// Chooses the dialog page title for the node being edited. An axis and its scale map to
		/// the same page. For example, a Target of Model.YAxis.Scale fails the x-axis test, matches
		/// the second test and returns the y-axis title. Unmatched nodes fall through to the base
		/// class.
		/// </summary>
		protected override string GetPropertyPage(PropertyContext context)
		{
			DocumentNode node = context.Target;
			if (node == Model.XAxis || node == Model.XAxis.Scale)
				return Properties.Resources.BarChartXAxisPropertyDialogTitle;
			if (node == Model.YAxis || node == Model.YAxis.Scale)
				return Properties.Resources.BarChartYAxisPropertyDialogTitle;
			if (node == Model.ColorAxis)
				return Properties.Resources.ColorsPropertyDialogTitle;
			if (node == Model.FittingModels)
				return Resources.CurvesPropertyDialogTitle;

			return base.GetPropertyPage(context);
		}

		/// <summary>
		/// Registers pages in the order they are added. Every factory ignores its parameter and
		/// reads this controller's Model when it is invoked.
		/// </summary>
		protected override void InitPropertyDialog(PropertyDialog propertyDialog)
		{
            propertyDialog.AddPage(Properties.Resources.GeneralPropertyDialogTitle, model => new GeneralPropertyPage(this.Model, "103002"));
            propertyDialog.AddPage(Properties.Resources.DataPropertyDialogTitle, model => new DataPropertyPage(this.Model, "103024"));
			propertyDialog.AddPage(Elteno.Dxp.Application.Properties.Resources.AppearancePropertyDialogTitle, model => new BarChartAppearancePropertyPage(Model, "103003"));
			propertyDialog.AddPage(Resources.FormattingPropertyPageTitle, model => new FormattingPropertyPage(new AxisFormattingContext<BarChart>(this.Model, this.Model.XAxis, this.Model.YAxis), "103027"));
			// Each FontSettings pairs a display name with the node that owns a font and that
			// font's property name, spanning axes, scales, labels, trellis headers, legend,
			// curves, description and the limiting-markings message.
			propertyDialog.AddPage(Properties.Resources.FontsDialogTitle, model => new FontPropertyPage(new[]
			{
				new FontSettings(Elteno.Dxp.Forms.Properties.Resources.XAxisLabelsFontSettingsNameBarChart, Model.XAxis.Scale, ScaleBase.PropertyNames.Font),
				new FontSettings(Elteno.Dxp.Forms.Properties.Resources.YAxisLabelsFontSettingsNameBarChart, Model.YAxis.Scale, ScaleBase.PropertyNames.Font),
				new FontSettings(Elteno.Dxp.Forms.Properties.Resources.XAxisTitlePrintFontSettingsNameBarChart, Model.XAxis, ScaleAxisBase.PropertyNames.TitleFont),
				new FontSettings(Elteno.Dxp.Forms.Properties.Resources.YAxisTitlePrintFontSettingsNameBarChart, Model.YAxis, ScaleAxisBase.PropertyNames.TitleFont),
				new FontSettings(Elteno.Dxp.Forms.Properties.Resources.BarLabelsFontSettingsName, Model, BarChart.PropertyNames.LabelFont),
				new FontSettings(Properties.Resources.TrellisHeadersFontSettingsName, Model.Trellis, Trellis.PropertyNames.HeaderFont),
				new FontSettings(Properties.Resources.LegendLabelsFontSettingsName, Model.Legend, Legend.PropertyNames.Font),
				new FontSettings(Elteno.Dxp.Forms.Properties.Resources.CurvesLabelsFontSettingsName, Model.FittingModels, FittingModelCollection.PropertyNames.LabelFont),
				new FontSettings(Properties.Resources.DescriptionFontSettingsName, Model, Visualization.PropertyNames.DescriptionFont),
				new FontSettings(Resources.LimitingMarkingsEmptyMessageFontSettingsName, this.Model.Data, VisualizationData.PropertyNames.LimitingMarkingsEmptyMessageFont)
			}, "103026", Model));
			propertyDialog.AddPage(Properties.Resources.BarChartXAxisPropertyDialogTitle,
				model => new ScaleAxisPropertyPage(Model.XAxis, Properties.Resources.XAxisPropertyPageLabel, "103005"));
			propertyDialog.AddPage(Properties.Resources.BarChartYAxisPropertyDialogTitle, model =>
			{
				// A trigger on the Orientation property is created for this page. The delegate
				// lets the page read IsTransposed at the moment it needs it rather than once at
				// construction.
				Trigger orientationChangeTrigger = Trigger.CreatePropertyTrigger(Model, BarChart.PropertyNames.Orientation);
				return new YAxisPropertyPage(Model.YAxis, Model.ColorAxis, orientationChangeTrigger, "103006", () => Model.IsTransposed);
			});
			propertyDialog.AddPage(Resources.ColorsPropertyDialogTitle, model => new ColoringPropertyPage(Model.ColorAxis, "103012"));
			propertyDialog.AddPage(Resources.ActionsPropertyDialogTitle, _ => new ActionsPropertyPage(Model, "103035"));
			propertyDialog.AddPage(Properties.Resources.LabelsPropertyDialogTitle, model => new BarChartLabelsPropertyPage(Model, "103015"));
			propertyDialog.AddPage(Properties.Resources.ToolTipsPropertyDialogTitle, model => new DetailsPropertyPage(Model.GetDetails(), "103016"));
			propertyDialog.AddPage(Properties.Resources.LegendPropertyPageTitle, model => new LegendPropertyPage(Model.Legend, "103017"));
			propertyDialog.AddPage(Properties.Resources.TrellisPropertyDialogTitle, model => new TrellisPropertyPage(Model.Trellis, "103018"));
			propertyDialog.AddPage(Resources.CurvesPropertyDialogTitle, model =>
			{
				// The curves page gets its own orientation trigger, created when its factory runs.
				var orientationChangeTrigger = Trigger.CreatePropertyTrigger(Model, BarChart.PropertyNames.Orientation);
				return new CurvesPropertyPage(this.Model.FittingModels, orientationChangeTrigger, "103025");
			});
			// The error bars page is registered only when the license manager reports that feature
			// as enabled; otherwise the dialog has no such page.
			if (this.Model.Context.GetService<LicenseManager>().IsEnabled(LicensedFeatures.ErrorBars))
			{
				propertyDialog.AddPage(Resources.ErrorBarsPropertyDialogTitle, model =>
				{
					var orientationChangeTrigger = Trigger.CreatePropertyTrigger(Model, BarChart.PropertyNames.Orientation);
					return new ErrorBarsPropertyPage(null, Model.YAxis, orientationChangeTrigger, "103028");
				});
			}
            propertyDialog.AddPage(Properties.Resources.SelectionsPropertyDialogTitle, model => new SelectionsPropertyPage(Model, "103032"));
			// The page is built from whatever collection TryGetFilterRules writes to its out
			// parameter.
			propertyDialog.AddPage(Properties.Resources.RulesPropertyDialogTitle, model => {
				FilterRuleCollection filterRuleCollection;
				this.Model.TryGetFilterRules(out filterRuleCollection);
				return new RulesPropertyPage(filterRuleCollection, "103031");
			});
			
			// The styling page depends on a feature toggle and is left out when that toggle is
			// off.
			if(FeatureToggles.ShowStylingPropertyPages)
			{
				propertyDialog.AddPage(Properties.Resources.StylingPropertyDialogTitle, model => new StylingPropertyPage(Model.Visual, "9999999"));
			}
		}

		/// <summary>
		/// Keeps the base class's items first, then appends the five toggles: axis selectors,
		/// merged scale labels and zoom sliders.
		/// </summary>
		protected override void InitVisualizationFeaturesMenuCore(PopulateMenuEventArgs e)
		{
			base.InitVisualizationFeaturesMenuCore(e);

			var toggleCategoryAxisSelectorItem = new ToolStripMenuItem(Resources.PlotOptionsMenuCategoryAxisSelector);
			toggleCategoryAxisSelectorItem.Click += XAxisSelectorsMenuItemClick;
			toggleCategoryAxisSelectorItem.Checked = Model.XAxis.ShowAxisSelector;
			e.AddMenuItem(toggleCategoryAxisSelectorItem);

			var toggleValueAxisSelectorItem = new ToolStripMenuItem(Resources.PlotOptionsMenuValueAxisSelector);
			toggleValueAxisSelectorItem.Click += YAxisSelectorsMenuItemClick;
			toggleValueAxisSelectorItem.Checked = Model.YAxis.ShowAxisSelector;
			e.AddMenuItem(toggleValueAxisSelectorItem);

			// The Scale Labels menu item is designed to be a merged toggle, 
			// in the sense that you shouldn't be able to hide the labels on one 
			// scale and not on the other (i.e. from the light-weight UI). 
			var toggleScaleLabelsItem = new ToolStripMenuItem(Resources.PlotOptionsMenuScaleLabels);
			toggleScaleLabelsItem.Click += ScaleLabelsMenuItemClick;
			// Checked when either axis shows labels, matching the merged toggle.
			toggleScaleLabelsItem.Checked = IsScaleLabelsOn();
			e.AddMenuItem(toggleScaleLabelsItem);

			var toggleXaxisZoomSliderItem = new ToolStripMenuItem(Resources.PlotOptionsBarCategoryZoomSlider);
			toggleXaxisZoomSliderItem.Click += XZoomSliderMenuItemClick;
			// Manual zoom is the state behind the category-axis zoom slider item.
			toggleXaxisZoomSliderItem.Checked = this.Model.XAxis.ManualZoom;
			e.AddMenuItem(toggleXaxisZoomSliderItem);

			var toggleYaxisZoomSliderItem = new ToolStripMenuItem(Resources.PlotOptionsBarValuesZoomSlider);
			toggleYaxisZoomSliderItem.Click += YZoomSliderMenuItemClick;
			toggleYaxisZoomSliderItem.Checked = this.Model.YAxis.ManualZoom;
			e.AddMenuItem(toggleYaxisZoomSliderItem);
		}

		/// <summary>
		/// Routes the change through ChangeOrientationAndPerformHeuristics rather than assigning
		/// the orientation, so whatever that model method adjusts alongside the orientation also
		/// happens on a menu click.
		/// </summary>
		private void BarsOrientationMenuItem_Click(object sender, EventArgs e)
		{
			var item = (ToolStripMenuItem)sender;
			var orientation = (BarChartOrientation)item.Tag;
			Model.ChangeOrientationAndPerformHeuristics(orientation);
		}

		/// <summary>
		/// Logical OR: true if either scale shows labels, false only when both are hidden.
		/// </summary>
		private bool IsScaleLabelsOn()
		{
			return Model.XAxis.Scale.ShowLabels || Model.YAxis.Scale.ShowLabels;
		}

		/// <summary>
		/// Wraps both assignments in one transaction so the two axes change together. Example: x
		/// labels on and y off gives IsScaleLabelsOn() true, so both become false. A second click
		/// then sees both off and turns both on.
		/// </summary>
		private void ScaleLabelsMenuItemClick(object sender, EventArgs e)
		{
			Model.Transactions.ExecuteTransaction(() =>
			{
				// Computed once before either assignment. Reading IsScaleLabelsOn again after the
				// x assignment could give a different answer and leave the axes mismatched.
				var showScaleLabels = !IsScaleLabelsOn();
				Model.XAxis.Scale.ShowLabels = showScaleLabels;
				Model.YAxis.Scale.ShowLabels = showScaleLabels;
			});
		}

		/// <summary>
		/// The Tag set in CreatePlotSpecificMenuItems picks the mode, so one handler serves all
		/// three stack-mode items.
		/// </summary>
		private void StackBarsMenuItemClick(object sender, EventArgs e)
		{
			var menuItem = (ToolStripMenuItem)sender;
			Model.StackMode = (StackMode)menuItem.Tag;
		}

		/// <summary>
		/// Flips the x-axis selector from its current model value.
		/// </summary>
		private void ToggleXaxisSelectors()
		{
			Model.XAxis.ShowAxisSelector = !Model.XAxis.ShowAxisSelector;
		}

		private void ToggleYaxisSelectors()
		{
			Model.YAxis.ShowAxisSelector = !Model.YAxis.ShowAxisSelector;
		}

		private void XAxisSelectorsMenuItemClick(object sender, EventArgs e)
		{
			this.ToggleXaxisSelectors();
		}

		/// <summary>
		/// Each click inverts the x axis's ManualZoom.
		/// </summary>
		private void XZoomSliderMenuItemClick(object sender, EventArgs e)
		{
			Model.XAxis.ManualZoom = !Model.XAxis.ManualZoom;
		}

		private void YAxisSelectorsMenuItemClick(object sender, EventArgs e)
		{
			this.ToggleYaxisSelectors();
		}

		/// <summary>
		/// Inverts the y axis's ManualZoom, backing the value-axis zoom slider item.
		/// </summary>
		private void YZoomSliderMenuItemClick(object sender, EventArgs e)
		{
			Model.YAxis.ManualZoom = !Model.YAxis.ManualZoom;
		}
	}
}
