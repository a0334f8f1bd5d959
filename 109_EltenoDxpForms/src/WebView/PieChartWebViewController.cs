/*
 * Connects a pie chart web view to its model for editing. It supplies a fixed help topic id, maps
 * a clicked part of the chart to the title of the page that edits it, and builds the property
 * dialog's pages from factory delegates that read the controller's Model.
 */
using Elteno.Dxp.Application.Visuals.Styles;
using System.Collections.Generic;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Forms.Visuals.Actions;
using Elteno.Dxp.Forms.Visuals.Coloring;
using Elteno.Dxp.Forms.Visuals.Plots;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Forms.Visuals.Plots;

namespace Elteno.Dxp.Forms.WebView
{
	[DoNotUseOutsideAssembly]
	internal sealed class PieChartWebViewController : CanvasVisualizationWebViewController<PieChartWebView, PieChart>
	{
		public PieChartWebViewController(PieChartWebView webView) : base(webView)
		{
		}

		protected override string GetHelpTopicId()
		{
			return "106000";
		}

		/// <summary>
		/// Both the scatter layer's size axis and the sector size axis lead to the same size page.
		/// The colour axis leads to the colours page, and anything else goes to the base mapping.
		/// </summary>
		protected override string GetPropertyPage(PropertyContext context)
		{
			var target = context.Target;
			if (target == Model.ColorAxis)
			{
				return Resources.ColorsPropertyDialogTitle;
			}

			if (target == Model.ScatterLayer.SizeAxis)
			{
				return Resources.PieChartSizePropertyDialogTitle;
			}

			if (target == Model.SectorSizeAxis)
			{
				return Resources.PieChartSizePropertyDialogTitle;
			}

			return base.GetPropertyPage(context);
		}

		protected override void InitPropertyDialog(PropertyDialog propertyDialog)
		{
			propertyDialog.AddPage(Resources.GeneralPropertyDialogTitle, model => new GeneralPropertyPage(Model, "106002"));
			propertyDialog.AddPage(Resources.DataPropertyDialogTitle, model => new DataPropertyPage(Model, "106024"));
			propertyDialog.AddPage(Elteno.Dxp.Application.Properties.Resources.AppearancePropertyDialogTitle, model => new PieChartAppearancePropertyPage(Model, "106003"));
			// The label font entry is built from delegates rather than from an object and property
			// name. It reads the font from Model.VisualAttributes but writes it to
			// Model.ScatterLayer. GetValueOrDefault gives the getter a value even when none is
			// set.
			propertyDialog.AddPage(Resources.FontsDialogTitle, _ =>
			{
				var labelsFontSetting = 
					new FontSettings(
					  Resources.VisualizationLabelsFontSettingsName,
					  ((FontPropertyName)PieChartVisualAttributes.PropertyNames.LabelFont).FontCategory,
					  () => Model.VisualAttributes.LabelFontInfo.GetValueOrDefault(),
					  (value) => { Model.ScatterLayer.LabelFontInfo = value; },
					  () => Trigger.CreatePropertyTrigger(Model.VisualAttributes, PieChartVisualAttributes.PropertyNames.LabelFont),
					  true);

				// Unlike the parallel coordinate plot, there are no scale fonts here: only labels,
				// trellis headers, legend, description and the limiting-markings empty message.
				return new FontPropertyPage(new FontSettings[]
				{
					labelsFontSetting,
					new FontSettings(Resources.TrellisHeadersFontSettingsName, Model.Trellis, Trellis.PropertyNames.HeaderFont),
					new FontSettings(Resources.LegendLabelsFontSettingsName, Model.Legend, Legend.PropertyNames.Font),
					new FontSettings(Resources.DescriptionFontSettingsName, Model, Visualization.PropertyNames.DescriptionFont),
					new FontSettings(Resources.LimitingMarkingsEmptyMessageFontSettingsName, Model.Data, VisualizationData.PropertyNames.LimitingMarkingsEmptyMessageFont),
				}, "106026", Model);
			});
			propertyDialog.AddPage(Resources.ColorsPropertyDialogTitle, model => new ColoringPropertyPage(Model.ColorAxis, "106012"));
			propertyDialog.AddPage(Resources.ActionsPropertyDialogTitle, _ => new ActionsPropertyPage(Model, "106035"));
			propertyDialog.AddPage(Resources.PieChartSizePropertyDialogTitle, model => new PieChartSizePropertyPage(Model, "106013"));
			propertyDialog.AddPage(Resources.LabelsPropertyDialogTitle, model => new PieChartLabelsPropertyPage(Model.VisualAttributes, "106015"));
			propertyDialog.AddPage(Resources.ToolTipsPropertyDialogTitle, model => new DetailsPropertyPage(Model.GetDetails(), "106016"));
			propertyDialog.AddPage(Resources.LegendPropertyPageTitle, model => new LegendPropertyPage(Model.Legend, "106017"));
			propertyDialog.AddPage(Resources.TrellisPropertyDialogTitle, model => new TrellisPropertyPage(Model.Trellis, "106018"));
			propertyDialog.AddPage(Resources.SelectionsPropertyDialogTitle, model => new SelectionsPropertyPage(Model, "106032"));
			propertyDialog.AddPage(Resources.RulesPropertyDialogTitle, model =>
			{
				// The result of TryGetFilterRules is not checked, so the page receives whatever
				// the out parameter holds.
				Model.TryGetFilterRules(out FilterRuleCollection filterRules);
				return new RulesPropertyPage(filterRules, "106031");
			});
			// The styling page is added only while this feature toggle is on.
			if (FeatureToggles.ShowStylingPropertyPages)
			{
				propertyDialog.AddPage(Resources.StylingPropertyDialogTitle, model => new StylingPropertyPage(Model.Visual, "9999999"));
			}
		}
	}
}
