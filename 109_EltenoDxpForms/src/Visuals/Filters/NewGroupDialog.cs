using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application.Filters;

namespace Elteno.Dxp.Forms.Visuals.Filters
{
	/// <summary>
	/// Asks for the name of a new filter subgroup in a table group; OK is allowed only for a
	/// non-empty name that no subgroup of the table group has yet.
	/// </summary>
	internal sealed class NewGroupDialog : Form
	{
		private readonly TableGroup tableGroup;
		private readonly TextBox nameTextBox = new TextBox();
		private readonly Button okButton = new Button();
		private readonly Button cancelButton = new Button();

		/// <summary>
		/// Creates the dialog for a new subgroup of <paramref name="tableGroup"/>.
		/// </summary>
		public NewGroupDialog(TableGroup tableGroup)
		{
			this.tableGroup = tableGroup;
			Text = "New Group";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(300, 80);
			var label = new Label { Text = "Name:", Location = new Point(10, 14), AutoSize = true };
			nameTextBox.Location = new Point(60, 10);
			nameTextBox.Width = 228;
			nameTextBox.TextChanged += delegate { UpdateOkButton(); };
			okButton.Text = "OK";
			okButton.DialogResult = DialogResult.OK;
			okButton.Location = new Point(132, 45);
			cancelButton.Text = "Cancel";
			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.Location = new Point(213, 45);
			Controls.AddRange(new Control[] { label, nameTextBox, okButton, cancelButton });
			AcceptButton = okButton;
			CancelButton = cancelButton;
			UpdateOkButton();
		}

		/// <summary>
		/// Gets the name entered for the new group.
		/// </summary>
		public string GroupName
		{
			get { return nameTextBox.Text.Trim(); }
		}

		private void UpdateOkButton()
		{
			string name = GroupName;
			bool taken = false;
			if (tableGroup != null)
			{
				foreach (FilterSubGroup group in tableGroup.SubGroups)
				{
					if (String.Equals(name, group.Name, StringComparison.Ordinal))
					{
						taken = true;
						break;
					}
				}
			}

			okButton.Enabled = name.Length > 0 && !taken;
		}
	}
}
