using System;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data
{
	/// <summary>
	/// Dialog shown when a data table of an analysis cannot be opened: it tells why, and the
	/// user chooses to open the table empty (OK) or not at all (Cancel), for this table or all.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class FailedToOpenDataTableDialog : Form
	{
		private readonly FailedToOpenDataTableModel model;
		private readonly CheckBox doSameForAllCheckBox = new CheckBox { Text = "Do the same for all data tables that cannot be opened", AutoSize = true };

		/// <summary>
		/// Creates the dialog for the table of the model.
		/// </summary>
		public FailedToOpenDataTableDialog(FailedToOpenDataTableModel model)
		{
			this.model = model;
			Text = "Failed to Open Data Table";
			ShowInTaskbar = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(460, 260);

			var messageLabel = new Label { Text = "The data table '" + model.TableName + "' could not be opened. Open it without data?", Location = new Point(8, 8), Size = new Size(444, 32) };
			var detailsTextBox = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Text = model.ErrorDetails ?? string.Empty, Location = new Point(8, 44), Size = new Size(444, 140) };
			detailsTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			doSameForAllCheckBox.Location = new Point(8, 192);
			doSameForAllCheckBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			doSameForAllCheckBox.Checked = model.DoSameForAll;
			var openEmptyButton = new Button { Text = "Open Empty", Location = new Point(296, 226), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
			var cancelButton = new Button { Text = "Cancel", Location = new Point(377, 226), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
			openEmptyButton.Click += delegate { Finish(true, DialogResult.OK); };
			cancelButton.Click += delegate { Finish(false, DialogResult.Cancel); };
			Controls.AddRange(new Control[] { messageLabel, detailsTextBox, doSameForAllCheckBox, openEmptyButton, cancelButton });
			AcceptButton = openEmptyButton;
			CancelButton = cancelButton;
		}

		private void Finish(bool openEmptyData, DialogResult result)
		{
			model.OpenEmptyData = openEmptyData;
			model.DoSameForAll = doSameForAllCheckBox.Checked;
			DialogResult = result;
			Close();
		}
	}
}
