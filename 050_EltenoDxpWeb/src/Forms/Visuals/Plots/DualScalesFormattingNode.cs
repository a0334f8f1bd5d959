/*
 * Formatting node for one scale axis at one dock position. Each operation delegates to the base
 * helpers with that axis and a CategoryKey built from the dock.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
	internal sealed class DualScalesFormattingNode : FormattingNode
	{
		private readonly ScaleAxis scaleAxis;
		private readonly ScaleDock dock;

		public DualScalesFormattingNode(ScaleAxis scaleAxis, ScaleDock dock)
		{
			this.scaleAxis = scaleAxis;
			this.dock = dock;
		}

		public override void CreateSettings(JsonBundle bundle, string key)
		{
			// When dual scales are off, an empty settings entry is written under the key in place
			// of the axis formatting.
			if (scaleAxis.IsDualScalesEnabled)
			{
				CreateSettings(bundle, key, scaleAxis, new CategoryKey(dock));
			}
			else
			{
				CreateEmptySettings(bundle, key);
			}
		}

		public override void ApplyFormattingOption(string formatOption, FormattingWebControl control)
		{
			ApplyFormattingOption(formatOption, control, scaleAxis, new CategoryKey(dock));
		}

		public override void ShowFormattingDialog(FormattingWebControl control, JsonBundle jsonArgs)
		{
			ShowFormattingDialog(control, scaleAxis, new CategoryKey(dock));
		}
	}
}
