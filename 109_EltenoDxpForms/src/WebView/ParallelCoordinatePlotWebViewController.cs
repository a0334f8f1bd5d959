/*
 * Connects a parallel coordinate plot web view to its model for editing. It supplies a fixed help
 * topic id and builds the property dialog's pages. It maps a clicked part of the plot to the title
 * of the page that edits it, and adds two toggle items to the visualization features menu. Each
 * menu item takes its checked state from the model when the menu is built and flips model settings
 * inside a transaction when clicked.
 */
using System;
using System.Windows.Forms;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Forms.Visuals.Actions;
using Elteno.Dxp.Forms.Visuals.Coloring;
using Elteno.Dxp.Forms.Visuals.Plots;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Forms.Visuals.Plots;

namespace Elteno.Dxp.Forms.WebView
{
	[DoNotUseOutsideAssembly]
	internal sealed class ParallelCoordinatePlotWebViewController : CanvasVisualizationWebViewController<ParallelCoordinatePlotWebView, ParallelCoordinatePlot>
	{
		public ParallelCoordinatePlotWebViewController(ParallelCoordinatePlotWebView webView) : base(webView)
		{
		}

		protected override string GetHelpTopicId()
		{
			return "105000";
		}

		/// <summary>
		/// Returns the title of the dialog page that edits the context's target, using the same
		/// resource strings passed to AddPage in InitPropertyDialog. Either side scale leads to the
		/// scale labels page, and any other target falls back to the base mapping.
		/// </summary>
		protected override string GetPropertyPage(PropertyContext context)
		{
			var target = context.Target;
			if (target == Model.RightScale || target == Model.LeftScale)
			{
				return Resources.ParallelCoordinatePlotScaleLabelsTitle;
			}
			if (target == Model.LineByAxis)
			{
				return Resources.LineByPropertyPageTitle;
			}
			if (target == Model.ColorAxis)
			{
				return Resources.ColorsPropertyDialogTitle;
			}
			return base.GetPropertyPage(context);
		}

		/// <summary>
		/// Every page is added as a factory delegate, not as an instance. The delegates ignore
		/// their parameter and read the controller's Model property.
		/// </summary>
		protected override void InitPropertyDialog(PropertyDialog propertyDialog)
		{
			propertyDialog.AddPage(Resources.GeneralPropertyDialogTitle, model => new GeneralPropertyPage(Model, "105002"));
			propertyDialog.AddPage(Resources.DataPropertyDialogTitle, model => new DataPropertyPage(Model, "105024"));
			propertyDialog.AddPage(Elteno.Dxp.Application.Properties.Resources.AppearancePropertyDialogTitle, model => new ParallelCoordinatePlotAppearancePropertyPage(Model, "105003"));
			propertyDialog.AddPage(Resources.FormattingPropertyPageTitle, model => new FormattingPropertyPage(new ParallelCoordinatePlotFormattingContext(Model), "105027"));
			// Each font entry ties a display name to a model object and the name of its font
			// property. Together they cover the three scales, plot labels, trellis headers,
			// legend, description and the limiting-markings empty message.
			propertyDialog.AddPage(Resources.FontsDialogTitle, model => new FontPropertyPage(new FontSettings[]
			{
				new FontSettings(Resources.LeftScaleLabelsFontSettingsName, Model.LeftScale, ScaleBase.PropertyNames.Font),
				new FontSettings(Resources.RightScaleLabelsFontSettingsName, Model.RightScale, ScaleBase.PropertyNames.Font),
				new FontSettings(Resources.BottomScaleLabelsFontSettingsName, Model.BottomScale, ParallelCoordinatePlotColumnScale.PropertyNames.Font),
				new FontSettings(Resources.VisualizationLabelsFontSettingsName, Model, ParallelCoordinatePlot.PropertyNames.LabelFont),
				new FontSettings(Resources.TrellisHeadersFontSettingsName, Model.Trellis, Trellis.PropertyNames.HeaderFont),
				new FontSettings(Resources.LegendLabelsFontSettingsName, Model.Legend, Legend.PropertyNames.Font),
				new FontSettings(Resources.DescriptionFontSettingsName, Model, Visualization.PropertyNames.DescriptionFont),
				new FontSettings(Resources.LimitingMarkingsEmptyMessageFontSettingsName, Model.Data, VisualizationData.PropertyNames.LimitingMarkingsEmptyMessageFont)
			}, "105026", Model));
			propertyDialog.AddPage(Resources.ParallelCoordinatePlotScaleLabelsTitle, model => new ParallelCoordinatePlotYAxisPropertyPage(Model.LeftScale, Model.RightScale, Model.BottomScale, "105009"));
			propertyDialog.AddPage(Resources.ColumnsPropertyDialogTitle, model => new ParallelCoordinatePlotColumnsPropertyPage(Model, "105010"));
			propertyDialog.AddPage(Resources.ColorsPropertyDialogTitle, model => new ColoringPropertyPage(Model.ColorAxis, "105012"));
			propertyDialog.AddPage(Resources.ActionsPropertyDialogTitle, _ => new ActionsPropertyPage(Model, "105035"));
			propertyDialog.AddPage(Resources.LabelsPropertyDialogTitle, model => new ParallelCoordinatePlotLabelsPropertyPage(Model, "105015"));
			propertyDialog.AddPage(Resources.ToolTipsPropertyDialogTitle, model => new DetailsPropertyPage(Model.GetDetails(), "105016"));
			propertyDialog.AddPage(Resources.LegendPropertyPageTitle, model => new LegendPropertyPage(Model.Legend, "105017"));
			propertyDialog.AddPage(Resources.TrellisPropertyDialogTitle, model => new TrellisPropertyPage(Model.Trellis, "105018"));
			propertyDialog.AddPage(Resources.LineByPropertyPageTitle, model => new AggregationPropertyPage(Model, Model.LineByAxis, "105020"));
			propertyDialog.AddPage(Resources.SelectionsPropertyDialogTitle, model => new SelectionsPropertyPage(Model, "105032"));
			propertyDialog.AddPage(Resources.RulesPropertyDialogTitle, model =>
			{
				Model.TryGetFilterRules(out FilterRuleCollection filterRules);
				return new RulesPropertyPage(filterRules, "105031");
			});

			// The styling page is added only while this feature toggle is on.
			if (FeatureToggles.ShowStylingPropertyPages)
			{
				propertyDialog.AddPage(Resources.StylingPropertyDialogTitle, model => new StylingPropertyPage(Model.Visual, "9999999"));
			}
		}

		protected override void InitVisualizationFeaturesMenuCore(PopulateMenuEventArgs e)
		{
			// The base items are added first, so the two plot-specific toggles come after them in
			// the menu.
			base.InitVisualizationFeaturesMenuCore(e);

			// This item toggles scale labels: its text, click handler and checked state all refer
			// to scale labels, whatever the variable is called.
			ToolStripMenuItem columnZoomSlider = new ToolStripMenuItem(Resources.PlotOptionsMenuScaleLabels);
			columnZoomSlider.Click += ScaleLabelsMenuItemClick;
			columnZoomSlider.Checked = IsScaleLabelsOn();
			e.AddMenuItem(columnZoomSlider);

			// This item toggles the column zoom slider, wired to ColumnZoomSliderMenuItemClick and
			// to Model.Columns.ManualZoom.
			ToolStripMenuItem scaleLabelsSlider = new ToolStripMenuItem(Resources.PlotOptionsMenuColumnZoomSlider);
			scaleLabelsSlider.Click += ColumnZoomSliderMenuItemClick;
			scaleLabelsSlider.Checked = IsColumnZoomSliderOn();
			e.AddMenuItem(scaleLabelsSlider);
		}

		private void ColumnZoomSliderMenuItemClick(object sender, EventArgs e)
		{
			// The current value is read inside the transaction, so the flip is based on the state
			// at click time rather than on the menu's checked mark.
			Model.Transactions.ExecuteTransaction(() =>
			{
				Model.Columns.ManualZoom = !IsColumnZoomSliderOn();
			});
		}

		private bool IsColumnZoomSliderOn()
		{
			return Model.Columns.ManualZoom;
		}

		/// <summary>
		/// True when at least one of the three scales shows labels, so the menu item is checked
		/// even if only one scale has labels on.
		/// </summary>
		private bool IsScaleLabelsOn()
		{
			return Model.LeftScale.ShowLabels || Model.RightScale.ShowLabels || Model.BottomScale.ShowLabels;
		}

		private void ScaleLabelsMenuItemClick(object sender, EventArgs e)
		{
			// All three scales are set to one shared value in a single transaction. For example,
			// if the left scale shows labels and the others don't, IsScaleLabelsOn is true, so
			// showLabels becomes false and all three are turned off. A second click then turns all
			// three on.
			Model.Transactions.ExecuteTransaction(() =>
			{
				bool showLabels = !IsScaleLabelsOn();
				Model.LeftScale.ShowLabels = showLabels;
				Model.RightScale.ShowLabels = showLabels;
				Model.BottomScale.ShowLabels = showLabels;
			});
		}
	}
}
