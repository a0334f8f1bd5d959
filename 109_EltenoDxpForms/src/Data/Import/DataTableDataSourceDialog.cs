/*
 * Lists the model's selectable tables in a combo box and shows a check box for automatic updates.
 * The model's current input table is preselected when it is listed, and otherwise the first table
 * is. OK writes the selected table and an Automatic or Manual update behavior back to the model
 * and closes with DialogResult.OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Import
{
	/// <summary>
	/// Dialog where the user picks the data table of the analysis to load data from, and whether
	/// the data follows changes in that table automatically. OK writes the choice to the model.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class DataTableDataSourceDialog : Form
	{
		private readonly DataTableDataSourcePromptModel model;
		/// <summary>
		/// The drop-down list shows each table's Name and accepts no typed text.
		/// </summary>
		private readonly ComboBox tableComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Name" };
		private readonly CheckBox automaticCheckBox = new CheckBox { Text = "Update automatically", AutoSize = true };

		/// <summary>
		/// Creates the dialog listing the selectable tables of the model.
		/// </summary>
		public DataTableDataSourceDialog(DataTableDataSourcePromptModel model)
		{
			this.model = model;
			Text = "Select Data Table";
			ShowInTaskbar = false;
			MinimizeBox = false;
			MaximizeBox = false;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(360, 120);

			var label = new Label { Text = "Data table:", Location = new Point(8, 11), AutoSize = true };
			tableComboBox.Location = new Point(90, 8);
			tableComboBox.Size = new Size(262, 21);
			foreach (DataTable table in model.SelectableTables)
			{
				tableComboBox.Items.Add(table);
			}

			// An input table that is not among the selectable ones is ignored, and the first table
			// is selected instead.
			if (model.InputDataTable != null && tableComboBox.Items.Contains(model.InputDataTable))
			{
				tableComboBox.SelectedItem = model.InputDataTable;
			}
			else if (tableComboBox.Items.Count > 0)
			{
				tableComboBox.SelectedIndex = 0;
			}

			automaticCheckBox.Location = new Point(8, 44);
			// Any behavior other than Automatic starts unchecked, and OK writes it back as Manual.
			automaticCheckBox.Checked = model.UpdateBehavior == DataTableDataSourceUpdateBehavior.Automatic;
			var okButton = new Button { Text = "OK", Location = new Point(196, 86) };
			var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(277, 86) };
			// With no selectable tables the OK button is disabled. Otherwise a table is always
			// selected, so OK never writes a null table through its button.
			okButton.Enabled = tableComboBox.Items.Count > 0;
			okButton.Click += OkButtonClick;
			Controls.AddRange(new Control[] { label, tableComboBox, automaticCheckBox, okButton, cancelButton });
			AcceptButton = okButton;
			CancelButton = cancelButton;
		}

		private void OkButtonClick(object sender, EventArgs e)
		{
			model.InputDataTable = tableComboBox.SelectedItem as DataTable;
			// The check box maps only to Automatic or Manual; no other behavior can come out of
			// this dialog.
			model.UpdateBehavior = automaticCheckBox.Checked ? DataTableDataSourceUpdateBehavior.Automatic : DataTableDataSourceUpdateBehavior.Manual;
			DialogResult = DialogResult.OK;
			Close();
		}
	}
}
