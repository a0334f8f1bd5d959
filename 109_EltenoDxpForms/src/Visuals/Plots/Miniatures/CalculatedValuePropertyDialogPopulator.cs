/*
 * Adds the calculated value's formatting page and values page to a property dialog, each built in
 * a delegate for the shared Model with its own help topic id. It also maps the general, data,
 * actions and tooltip dialog titles to help topic ids.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots.Miniatures {
	[DoNotUseOutsideAssembly]
	class CalculatedValuePropertyDialogPopulator : MiniatureVisualizationPropertyDialogPopulator<CalculatedValueMiniatureVisualization> {

		public CalculatedValuePropertyDialogPopulator(CalculatedValueMiniatureVisualization model) : base(model) { }

		public override void AddVisualizationSpecificPages(PropertyDialog dialog) {
			dialog.AddPage(Properties.Resources.FormattingPropertyPageTitle, delegate {
				// Formatting is applied through an AxisFormattingContext on Model.ValueAxis.
				return new FormattingPropertyPage(new AxisFormattingContext<CalculatedValueMiniatureVisualization>(Model, Model.ValueAxis), "117027");
			});
			dialog.AddPage(Properties.Resources.CalculatedValueValuesPropertyDialogTitle, delegate {
				return new CalculatedValuePropertyPage(Model, "117033");
			});
		}

		public override string GetHelpTopic(string propertyDialogTitle) {
			// Exact string comparison against resource titles; unmatched titles get the base
			// class's topic.
			if (propertyDialogTitle == Properties.Resources.GeneralPropertyDialogTitle) {
				return "117002";
			} else if (propertyDialogTitle == Properties.Resources.DataPropertyDialogTitle) {
				return "117024";
			} else if (propertyDialogTitle == Properties.Resources.ActionsPropertyDialogTitle) {
				return "117034";
			} else if (propertyDialogTitle == Properties.Resources.ToolTipsPropertyDialogTitle) {
				return "117016";
			}
			return base.GetHelpTopic(propertyDialogTitle);
		}
	}
}
