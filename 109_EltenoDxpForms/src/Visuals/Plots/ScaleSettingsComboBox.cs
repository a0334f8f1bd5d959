/*
 * Gives the StreamingComboBox base a default-item text from the all-scales resource, and asks the
 * base to clear the selection on non-streaming updates.
 */
using System.Windows.Forms;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	internal class ScaleSettingsComboBox : StreamingComboBox<CategoryKey, ScaleSettingFeatures>
	{
		public ScaleSettingsComboBox()
		{
		}

		protected override string DefaultItemText
		{
			get { return Resources.YAxisAllScalesText; }
		}

		protected override bool ClearSelectedForNonStreamingUpdates
		{
			get { return true; }
		}
	}
}
