using System;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Data
{
	/// <summary>
	/// Dialog that renames a data table. The rename is applied by the dialog itself, in one
	/// transaction, when the user presses OK with a valid new name.
	/// </summary>
	internal sealed class RenameDataTableDialog : Form
	{
		private readonly DataTable table;
		private readonly DataManager dataManager;
		private readonly TextBox nameTextBox;

		/// <summary>
		/// Creates a dialog that renames <paramref name="table"/> among the tables of <paramref name="dataManager"/>.
		/// </summary>
		public RenameDataTableDialog(DataTable table, DataManager dataManager)
		{
			this.table = table;
			this.dataManager = dataManager;

			Text = Resources.DataPanel_ContextMenu_Rename;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(320, 80);

			nameTextBox = new TextBox { Location = new Point(12, 12), Width = 296, Text = table.Name };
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
			if (newName == table.Name)
			{
				DialogResult = DialogResult.OK;
				return;
			}

			if (newName.Length == 0 || !dataManager.Tables.IsValidName(newName))
			{
				// The dialog stays open so that the user can correct the name.
				MessageBox.Show(this, newName.Length == 0 ? Resources.InvalidNameReasonEmpty : Resources.InvalidNameReasonAlreadyUsed, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			dataManager.Transactions.ExecuteTransaction(() => table.Name = newName);
			DialogResult = DialogResult.OK;
		}
	}
}
