using System;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Data
{
	/// <summary>
	/// Dialog that renames a data column. The rename is applied by the dialog itself when the
	/// user presses OK; a name the column refuses is shown and the dialog stays open.
	/// </summary>
	internal sealed class RenameDataColumnDialog : Form
	{
		private readonly DataColumn column;
		private readonly TextBox nameTextBox;

		/// <summary>
		/// Creates a dialog that renames <paramref name="column"/>.
		/// </summary>
		public RenameDataColumnDialog(DataColumn column)
		{
			this.column = column;

			Text = Resources.DataPanel_ContextMenu_Rename;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(320, 80);

			nameTextBox = new TextBox { Location = new Point(12, 12), Width = 296, Text = column.Name };
			Button okButton = new Button { Text = "OK", Location = new Point(152, 45) };
			Button cancelButton = new Button { Text = "Cancel", Location = new Point(233, 45), DialogResult = DialogResult.Cancel };
			okButton.Click += OkButtonClick;
			Controls.Add(nameTextBox);
			Controls.Add(okButton);
			Controls.Add(cancelButton);
			AcceptButton = okButton;
			CancelButton = cancelButton;
		}

		private void OkButtonClick(object sender, EventArgs e)
		{
			string newName = nameTextBox.Text.Trim();
			if (newName.Length == 0)
			{
				MessageBox.Show(this, Resources.InvalidNameReasonEmpty, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			try
			{
				// The column checks the name (unique, no reserved prefix) and renames in a transaction.
				column.Name = newName;
			}
			catch (ArgumentException ex)
			{
				MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			DialogResult = DialogResult.OK;
		}
	}
}
