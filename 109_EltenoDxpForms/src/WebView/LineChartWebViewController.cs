/*
 * Connects a line chart's web view to the desktop UI through the generic canvas controller base,
 * which supplies the Model being edited. It adds a curves menu, maps a clicked chart part to the
 * property dialog page that should open, and registers every property page together with the help
 * id it is given. It also adds five plot-option toggles whose checked marks are read from the
 * model when the menu is built. Each toggle's click handler flips the matching model setting
 * inside a transaction on Model.Transactions.
 */
using System;
using System.Windows.Forms;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Forms.Visuals.Actions;
using Elteno.Dxp.Forms.Visuals.Coloring;
using Elteno.Dxp.Forms.Visuals.Plots;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Forms.Visuals.Plots;

namespace Elteno.Dxp.Forms.WebView
{
	[DoNotUseOutsideAssembly]
	internal sealed class LineChartWebViewController : CanvasVisualizationWebViewController<LineChartWebView, LineChart>
	{
		public LineChartWebViewController(LineChartWebView webView)
			: base(webView)
		{
		}

		/// <summary>
		/// Only one chart-specific menu item is returned: the curves menu, built from the chart's
		/// fitting model collection.
		/// </summary>
		protected override ToolStripItem[] CreatePlotSpecificMenuItems()
		{
			return new[] { CreateCurvesMenu(Model.FittingModels) };
		}

		protected override string GetHelpTopicId()
		{
			// HelpID is: LineChart page
			return "104000";
		}

		/// <summary>
		/// Resolves which dialog page title belongs to the clicked target. The returned strings are
		/// the same resources used as page titles in InitPropertyDialog, so a title changed in one
		/// place must be changed in the other for the lookup to keep matching.
		/// </summary>
		protected override string GetPropertyPage(PropertyContext context)
		{
			var target = context.Target;
			// Either the axis object or its scale leads to the same page, so the X axis and its
			// scale labels both resolve to the X-axis title; the Y axis below works the same way.
			if (target == Model.XAxis || target == Model.XAxis.Scale)
			{
				return Resources.XAxisPropertyDialogTitle;
			}
			if (target == Model.YAxis || target == Model.YAxis.Scale)
			{
				return Resources.YAxisPropertyDialogTitle;
			}
			if (target == Model.ColorAxis)
			{
				return Resources.ColorsPropertyDialogTitle;
			}
			if (target == Model.LineByAxis)
			{
				return Resources.LineChartLineByPropertyDialogTitle;
			}
			if (target == Model.FittingModels)
			{
				return Resources.CurvesPropertyDialogTitle;
			}
			// Any target not matched above, such as the legend or trellis, is resolved by the base
			// controller.
			return base.GetPropertyPage(context);
		}

		protected override void InitPropertyDialog(PropertyDialog propertyDialog)
		{
			// Each page is registered as a delegate that builds it with the model part it edits
			// and its help id string; the Error bars and Styling pages are the only ones added
			// conditionally.
			propertyDialog.AddPage(Resources.GeneralPropertyDialogTitle, delegate
				{
					// HelpID is: WebLine chart > Line chart properties > 'General' tab
					return new GeneralPropertyPage(Model, "104002");
				});
			propertyDialog.AddPage(Resources.DataPropertyDialogTitle, delegate
				{
					// HelpID is: WebLine chart > Line chart properties > 'Data' tab
					return new DataPropertyPage(Model, "104024");
				});
			// The Appearance title comes from the application-level resources, so the full
			// global:: path is needed to pick that class over the Forms Resources imported above.
			propertyDialog.AddPage(global::Elteno.Dxp.Application.Properties.Resources.AppearancePropertyDialogTitle, delegate
				{
					// HelpID is: Line chart > Line chart properties > 'Appearance' tab
					return new LineChartAppearancePropertyPage(Model, "104003");
				});
			propertyDialog.AddPage(Resources.FormattingPropertyPageTitle, delegate
				{
					// HelpID is: Line chart > Line chart properties > 'Formatting' tab
					return new FormattingPropertyPage(new AxisFormattingContext<LineChart>(Model, Model.XAxis, Model.YAxis), "104027");
				});
			propertyDialog.AddPage(Resources.FontsDialogTitle, delegate
				{
                    // HelpID is: Line chart > Line chart properties > 'Fonts' tab
                    var fontSettings = new[]
						{
							new FontSettings(Resources.XAxisLabelsFontSettingsName, Model.XAxis.Scale, ScaleBase.PropertyNames.Font),
							new FontSettings(Resources.YAxisLabelsFontSettingsName, Model.YAxis.Scale, ScaleBase.PropertyNames.Font),
							new FontSettings(Resources.XAxisTitlePrintFontSettingsName, Model.XAxis, Axis.PropertyNames.TitleFont),
							new FontSettings(Resources.YAxisTitlePrintFontSettingsName, Model.YAxis, Axis.PropertyNames.TitleFont),
							new FontSettings(Resources.VisualizationLabelsFontSettingsName, Model, LineChart.PropertyNames.LabelFont),
							new FontSettings(Resources.TrellisHeadersFontSettingsName, Model.Trellis, Elteno.Dxp.Application.Visuals.Trellis.PropertyNames.HeaderFont),
							new FontSettings(Resources.LegendLabelsFontSettingsName, Model.Legend, Legend.PropertyNames.Font),
							new FontSettings(Resources.CurvesLabelsFontSettingsName, Model.FittingModels, Elteno.Dxp.Application.Visuals.FittingModels.FittingModelCollection.PropertyNames.LabelFont),
							new FontSettings(Resources.DescriptionFontSettingsName, Model, Visualization.PropertyNames.DescriptionFont),
							new FontSettings(Resources.LimitingMarkingsEmptyMessageFontSettingsName, Model.Data, VisualizationData.PropertyNames.LimitingMarkingsEmptyMessageFont)
                        };
					return new FontPropertyPage(fontSettings, "104026", Model);
				});
			propertyDialog.AddPage(Resources.XAxisPropertyDialogTitle, delegate
				{
					// HelpID is: Line chart > Line chart properties > 'X-axis' tab
					return new ScaleAxisPropertyPage(Model.XAxis, Resources.XAxisPropertyPageLabel, "104005");
				});
			propertyDialog.AddPage(Resources.YAxisPropertyDialogTitle, delegate
				{
					// HelpID is: Line chart > Line chart properties > 'Y-axis' tab
					return new YAxisPropertyPage(Model.YAxis, Model.ColorAxis, "104006");
				});
			propertyDialog.AddPage(Resources.LineChartLineByPropertyDialogTitle, delegate
				{
					// HelpID is: Line chart > Line chart properties > 'Line by' tab
					return new AggregationPropertyPage(Model, Model.LineByAxis, "104007");
				});
			propertyDialog.AddPage(Resources.ColorsPropertyDialogTitle, delegate
				{
					// HelpID is: Line chart > Line chart properties > 'Colors' tab
					return new ColoringPropertyPage(Model.ColorAxis, "104012");
				});
			propertyDialog.AddPage(Resources.ActionsPropertyDialogTitle, _ =>
				{
					// HelpID is: Line chart > Line chart properties > 'Actions' tab
					return new ActionsPropertyPage(Model, "104035");
				});
			propertyDialog.AddPage(Resources.LabelsPropertyDialogTitle, delegate
				{
					// HelpID is: Line chart > Line chart properties > 'Label' tab
					return new LineChartLabelsPropertyPage(Model, "104015");
				});
			propertyDialog.AddPage(Resources.ToolTipsPropertyDialogTitle, delegate
				{
					// HelpID is: Line chart > Line chart properties > 'Tooltips' tab
					return new DetailsPropertyPage(Model.GetDetails(), "104016");
				});
			propertyDialog.AddPage(Resources.LegendPropertyPageTitle, delegate
				{
					// HelpID is: Line chart > Line chart properties > 'Legend' tab
					return new LegendPropertyPage(Model.Legend, "104017");
				});
			propertyDialog.AddPage(Resources.TrellisPropertyDialogTitle, delegate
				{
					// HelpID is: Line chart > Line chart properties > 'Trellis' tab
					return new TrellisPropertyPage(Model.Trellis, "104018");
				});
			propertyDialog.AddPage(Resources.CurvesPropertyDialogTitle, delegate
				{
					// HelpID is: Line chart > Line chart properties > 'Curves' tab
					return new CurvesPropertyPage(Model.FittingModels, "104025");
				});

			// The licence is checked while the dialog is being set up, so the Error bars page is
			// left out entirely when the ErrorBars feature is not enabled.
			if (Model.Context.GetService<LicenseManager>().IsEnabled(LicensedFeatures.ErrorBars))
			{
				propertyDialog.AddPage(Resources.ErrorBarsPropertyDialogTitle, delegate
				{
					// HelpID is: Line chart > Line chart properties > 'Error bars' tab
					return new ErrorBarsPropertyPage(null, Model.YAxis, "104028");
				});
			}

			propertyDialog.AddPage(Resources.SelectionsPropertyDialogTitle, delegate
				{
					// HelpID is: Line chart > Line chart properties > 'Selectors' tab
					return new SelectionsPropertyPage(Model, "104032");
				});
			propertyDialog.AddPage(Resources.RulesPropertyDialogTitle, delegate
				{
					// HelpID is: Line chart > Line chart properties > 'Rules' tab
					FilterRuleCollection rules;
					Model.TryGetFilterRules(out rules);
					return new RulesPropertyPage(rules, "104031");
				});
			// The Styling page is offered only while this feature toggle is on, and it edits
			// Model.Visual rather than the chart model itself.
			if (FeatureToggles.ShowStylingPropertyPages)
			{
				propertyDialog.AddPage(Resources.StylingPropertyDialogTitle, delegate
				{
					return new StylingPropertyPage(Model.Visual, "9999999");
				});
			}			
		}

		protected override void InitVisualizationFeaturesMenuCore(PopulateMenuEventArgs e)
		{
			// Base items are added first; the five toggles below are then appended in a fixed
			// sequence.
			base.InitVisualizationFeaturesMenuCore(e);

			var xAxisSelectorMenuItem = new ToolStripMenuItem(Resources.PlotOptionsMenuXaxisSelector);
			xAxisSelectorMenuItem.Click += XAxisSelectorsMenuItemClick;
			// Checked is set once, from the model's state at the moment the menu is populated, so
			// it reflects the setting as it was when the menu opened.
			xAxisSelectorMenuItem.Checked = IsXaxisSelectorsOn();
			e.AddMenuItem(xAxisSelectorMenuItem);
			var yAxisSelectorMenuItem = new ToolStripMenuItem(Resources.PlotOptionsMenuYaxisSelector);
			yAxisSelectorMenuItem.Click += YAxisSelectorsMenuItemClick;
			yAxisSelectorMenuItem.Checked = IsYaxisSelectorsOn();
			e.AddMenuItem(yAxisSelectorMenuItem);
			var scaleLabelsMenuItem = new ToolStripMenuItem(Resources.PlotOptionsMenuScaleLabels);
			scaleLabelsMenuItem.Click += ScaleLabelsMenuItemClick;
			scaleLabelsMenuItem.Checked = IsScaleLabelsOn();
			e.AddMenuItem(scaleLabelsMenuItem);
			var xZoomSliderMenuItem = new ToolStripMenuItem(Resources.PlotOptionsMenuXZoomSlider);
			xZoomSliderMenuItem.Click += XZoomSliderMenuItemClick;
			xZoomSliderMenuItem.Checked = IsXZoomSliderOn();
			e.AddMenuItem(xZoomSliderMenuItem);
			var yZoomSliderMenuItem = new ToolStripMenuItem(Resources.PlotOptionsMenuYZoomSlider);
			yZoomSliderMenuItem.Click += YZoomSliderMenuItemClick;
			yZoomSliderMenuItem.Checked = IsYZoomSliderOn();
			e.AddMenuItem(yZoomSliderMenuItem);
		}

		/// <summary>
		/// Reports on when either axis shows scale labels. For example, X showing and Y hidden
		/// counts as on, so the menu item appears checked.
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
			// ManualZoom is the setting this menu calls the X zoom slider, so the slider counts as
			// on exactly when manual zoom is set.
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

		private void ScaleLabelsMenuItemClick(object sender, EventArgs e)
		{
			Model.Transactions.ExecuteTransaction(() =>
				{
					// One value is written to both axes, so a mixed state is resolved. For
					// example, X on and Y off gives IsScaleLabelsOn true, so visible is false and
					// both axes turn off; with both off, the next click turns both on.
					var visible = !IsScaleLabelsOn();
					Model.XAxis.Scale.ShowLabels = visible;
					Model.YAxis.Scale.ShowLabels = visible;
				});
		}

		private void XAxisSelectorsMenuItemClick(object sender, EventArgs e)
		{
			Model.Transactions.ExecuteTransaction(() =>
				{
					// The current state is read inside the transaction, so the write always stores
					// the opposite of the value found at that moment.
					Model.XAxis.ShowAxisSelector = !IsXaxisSelectorsOn();
				});
		}

		private void XZoomSliderMenuItemClick(object sender, EventArgs e)
		{
			// Unlike the selector handlers, the current ManualZoom value is read before the
			// transaction starts and captured by the lambda. For example, true here makes the
			// transaction set ManualZoom to false.
			var auto = IsXZoomSliderOn();
			Model.Transactions.ExecuteTransaction(() =>
				{
					Model.XAxis.ManualZoom = !auto;
				});
		}

		private void YAxisSelectorsMenuItemClick(object sender, EventArgs e)
		{
			Model.Transactions.ExecuteTransaction(() =>
				{
					// Works like the X selector toggle, but for the Y axis alone; the X axis
					// setting is left unchanged.
					Model.YAxis.ShowAxisSelector = !IsYaxisSelectorsOn();
				});
		}

		private void YZoomSliderMenuItemClick(object sender, EventArgs e)
		{
			// Same capture-then-negate pattern as the X zoom slider, applied only to the Y axis.
			var auto = IsYZoomSliderOn();
			Model.Transactions.ExecuteTransaction(() =>
				{
					Model.YAxis.ManualZoom = !auto;
				});
		}
	}
}

#pragma warning restore CS1591
