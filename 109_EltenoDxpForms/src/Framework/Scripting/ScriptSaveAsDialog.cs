using System;
using System.Windows.Forms;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Framework.Scripting
{
	/// <summary>
	/// Asks for the name a script is saved under as a new script.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ScriptSaveAsDialog : Form
	{
		private readonly TextBox nameTextBox;

		private readonly Button okButton;

		/// <summary>
		/// Opens the dialog with <paramref name="scriptName"/> as the proposed name.
		/// </summary>
		public ScriptSaveAsDialog(string scriptName)
		{
			Text = "Save Script As";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new System.Drawing.Size(360, 110);

			var nameLabel = new Label { Text = "Name:", Left = 12, Top = 15, AutoSize = true };
			nameTextBox = new TextBox { Left = 12, Top = 35, Width = 336, Text = scriptName ?? string.Empty };
			okButton = new Button { Text = "OK", Left = 192, Top = 75, DialogResult = DialogResult.OK };
			var cancelButton = new Button { Text = "Cancel", Left = 273, Top = 75, DialogResult = DialogResult.Cancel };
			nameTextBox.TextChanged += (sender, e) => UpdateOkButton();
			Controls.AddRange(new Control[] { nameLabel, nameTextBox, okButton, cancelButton });
			AcceptButton = okButton;
			CancelButton = cancelButton;
			UpdateOkButton();
		}

		/// <summary>
		/// The name entered, without surrounding blanks.
		/// </summary>
		public string ScriptName => nameTextBox.Text.Trim();

		private void UpdateOkButton()
		{
			// A script needs a name.
			okButton.Enabled = ScriptName.Length > 0;
		}
	}
}
