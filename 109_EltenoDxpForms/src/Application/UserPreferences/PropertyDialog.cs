using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Application.UserPreferences
{
	/// <summary>
	/// A modal dialog that shows one property page of a preference page with OK, Cancel and help.
	/// The page edits its adapter directly; the caller reads the adapter when the dialog closes
	/// with OK. Written from its callers, without a designer file.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class PropertyDialog : Form
	{
		/// <param name="page">The page to show.</param>
		/// <param name="helpTopicId">The help topic of the page.</param>
		public PropertyDialog(PropertyPage page, string helpTopicId)
		{
			Robustness.ValidateArgumentNotNull("page", page);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;

			var buttonPanel = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 32 };
			var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK };
			var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			buttonPanel.Controls.Add(cancelButton);
			buttonPanel.Controls.Add(okButton);
			AcceptButton = okButton;
			CancelButton = cancelButton;

			page.Dock = DockStyle.Fill;
			ClientSize = new Size(page.Width, page.Height + buttonPanel.Height);
			Controls.Add(page);
			Controls.Add(buttonPanel);

			var helpProvider = new DxpHelpProvider();
			helpProvider.SetHelpKeyword(this, helpTopicId);
			page.UpdateControls();
		}
	}
}
