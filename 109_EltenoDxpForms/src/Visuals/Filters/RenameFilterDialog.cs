/*
 * Shows a filter's current name in a text box and, when the dialog closes with OK, writes the
 * trimmed new name to the filter inside a transaction. The write is skipped when the name is
 * unchanged. The constructor builds a fixed layout and ties Enter and Escape to the OK and Cancel
 * buttons.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application.Filters;

namespace Elteno.Dxp.Forms.Visuals.Filters
{
	/// <summary>
	/// Renames a filter: shows its name and, on OK, gives the filter the name entered.
	/// </summary>
	internal sealed class RenameFilterDialog : Form
	{
		private readonly Filter filter;
		private readonly TextBox nameTextBox = new TextBox();
		private readonly Button okButton = new Button();
		private readonly Button cancelButton = new Button();

		/// <summary>
		/// Creates the dialog for <paramref name="filter"/>.
		/// </summary>
		public RenameFilterDialog(Filter filter)
		{
			this.filter = filter;
			Text = "Rename Filter";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(300, 80);
			var label = new Label { Text = "Name:", Location = new Point(10, 14), AutoSize = true };
			nameTextBox.Location = new Point(60, 10);
			nameTextBox.Width = 228;
			nameTextBox.Text = filter.Name;
			// Runs on every edit: text made only of spaces, such as "  ", trims to length 0 and
			// disables OK.
			nameTextBox.TextChanged += delegate { okButton.Enabled = nameTextBox.Text.Trim().Length > 0; };
			okButton.Text = "OK";
			okButton.DialogResult = DialogResult.OK;
			okButton.Location = new Point(132, 45);
			cancelButton.Text = "Cancel";
			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.Location = new Point(213, 45);
			Controls.AddRange(new Control[] { label, nameTextBox, okButton, cancelButton });
			AcceptButton = okButton;
			CancelButton = cancelButton;
		}

		/// <inheritdoc />
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			// Runs after the base handler, so a handler that cancelled the close also stops the
			// rename. Cancel and the close box leave the filter untouched.
			if (DialogResult == DialogResult.OK && !e.Cancel)
			{
				string name = nameTextBox.Text.Trim();
				// The comparison is ordinal, so a change only in letter case still counts as a
				// rename.
				if (!String.Equals(name, filter.Name, StringComparison.Ordinal))
				{
					filter.Transactions.ExecuteTransaction(delegate { filter.Name = name; });
				}
			}
		}
	}
}
