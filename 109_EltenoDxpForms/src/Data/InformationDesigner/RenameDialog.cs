using System;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Data.InformationDesigner
{
	/// <summary>
	/// Dialog that asks for a name, starting from a suggested one; the caller sets the title and
	/// reads <see cref="Value"/> after OK.
	/// </summary>
	internal sealed class RenameDialog : Form
	{
		private readonly TextBox nameTextBox;

		/// <summary>
		/// Creates a dialog that starts from <paramref name="initialValue"/>.
		/// </summary>
		public RenameDialog(string initialValue)
		{
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(320, 80);

			nameTextBox = new TextBox { Location = new Point(12, 12), Width = 296, Text = initialValue };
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
		/// Gets the name entered.
		/// </summary>
		public string Value
		{
			get { return nameTextBox.Text.Trim(); }
		}

		private void OkButtonClick(object sender, EventArgs e)
		{
			if (Value.Length == 0)
			{
				MessageBox.Show(this, Resources.InvalidNameReasonEmpty, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			DialogResult = DialogResult.OK;
		}
	}
}
