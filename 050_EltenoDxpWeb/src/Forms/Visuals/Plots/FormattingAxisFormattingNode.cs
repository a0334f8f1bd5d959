/*
 * A formatting pane node for one formatting axis with no category: each override passes the stored
 * axis and CategoryKey.Empty to the static helpers in FormattingNode, and the dialog ignores its
 * JSON arguments.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots {
	internal sealed class FormattingAxisFormattingNode : FormattingNode {
		private readonly IFormattingAxis formattingAxis;

		public FormattingAxisFormattingNode(IFormattingAxis formattingAxis) {
			this.formattingAxis = formattingAxis;
		}

		public override void CreateSettings(JsonBundle bundle, string key) {
			CreateSettings(bundle, key, formattingAxis, CategoryKey.Empty);
		}

		public override void ApplyFormattingOption(string formatOption, FormattingWebControl control) {
			ApplyFormattingOption(formatOption, control, formattingAxis, CategoryKey.Empty);
		}

		public override void ShowFormattingDialog(FormattingWebControl control, JsonBundle jsonArgs) {
			ShowFormattingDialog(control, formattingAxis, CategoryKey.Empty);
		}
	}
}
