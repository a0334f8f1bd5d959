/*
 * Adds the bullet graph's formatting, axes and color range pages to a property dialog and maps the
 * dialog's shared page titles to help topic ids. Each page is built inside a delegate handed to
 * the dialog, using the same Model and its own topic id.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots.Miniatures {
	[DoNotUseOutsideAssembly]
	class BulletGraphPropertyDialogPopulator : MiniatureVisualizationPropertyDialogPopulator<BulletGraphMiniatureVisualization> {

		public BulletGraphPropertyDialogPopulator(BulletGraphMiniatureVisualization model) : base(model) { }

		public override void AddVisualizationSpecificPages(PropertyDialog dialog) {
			// The formatting page works on an AxisFormattingContext for Model.ValueAxis, so its
			// settings apply to the value axis.
			dialog.AddPage(Properties.Resources.FormattingPropertyPageTitle, delegate {
				return new FormattingPropertyPage(new AxisFormattingContext<BulletGraphMiniatureVisualization>(Model, Model.ValueAxis), "119027");
			});
			dialog.AddPage(Properties.Resources.BulletGraphAxesPropertyPageTitle, delegate {
				return new BulletGraphAxesPropertyPage(Model, "119033");
			});
			dialog.AddPage(Properties.Resources.BulletGraphColorRangesPropertyPageTitle, delegate {
				return new BulletGraphColorRangesPropertyPage(Model, "119012");
			});
		}

		public override string GetHelpTopic(string propertyDialogTitle) {
			// Titles are matched by exact string equality with the resource strings, and any other
			// title falls through to the base class.
			if (propertyDialogTitle == Properties.Resources.GeneralPropertyDialogTitle) {
				return "119002";
			} else if (propertyDialogTitle == Properties.Resources.DataPropertyDialogTitle) {
				return "119024";
			} else if (propertyDialogTitle == Properties.Resources.ActionsPropertyDialogTitle) {
				return "119034";
			} else if (propertyDialogTitle == Properties.Resources.ToolTipsPropertyDialogTitle) {
				return "119016";
			}
			return base.GetHelpTopic(propertyDialogTitle);
		}
	}
}
