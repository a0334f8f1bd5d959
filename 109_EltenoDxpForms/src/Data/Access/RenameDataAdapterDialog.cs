using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Data.Access
{
	/// <summary>
	/// Dialog that asks for a new name of a data connection; the name must be non-empty and
	/// differ from the names already used.
	/// </summary>
	internal sealed class RenameDataAdapterDialog : Form
	{
		private readonly ICollection<string> preExistingNames;
		private readonly TextBox nameTextBox;

		/// <summary>
		/// Creates a dialog that starts from <paramref name="oldName"/> and refuses the names in <paramref name="preExistingNames"/>.
		/// </summary>
		public RenameDataAdapterDialog(string oldName, ICollection<string> preExistingNames)
		{
			this.preExistingNames = preExistingNames;

			Text = Resources.DataPanel_ContextMenu_Rename;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(320, 80);

			nameTextBox = new TextBox { Location = new Point(12, 12), Width = 296, Text = oldName };
			Button okButton = new Button { Text = "OK", Location = new Point(152, 45) };
			Button cancelButton = new Button { Text = "Cancel", Location = new Point(233, 45), DialogResult = DialogResult.Cancel };
			okButton.Click += OkButtonClick;
			Controls.Add(nameTextBox);
			Controls.Add(okButton);
			Controls.Add(cancelButton);
			AcceptButton = okButton;
			CancelButton = cancelButton;
		}

		/// <summary>
		/// Gets the name entered, once the dialog is closed with OK.
		/// </summary>
		public string SourceName { get; private set; }

		private void OkButtonClick(object sender, EventArgs e)
		{
			string newName = nameTextBox.Text.Trim();
			if (newName.Length == 0 || preExistingNames.Contains(newName))
			{
				MessageBox.Show(this, newName.Length == 0 ? Resources.InvalidNameReasonEmpty : Resources.InvalidNameReasonAlreadyUsed, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			SourceName = newName;
			DialogResult = DialogResult.OK;
		}
	}
}
