/*
 * Shows the columns of a SAS file as a checklist with two naming and typing options, and on OK
 * copies the user's choice back into the prompt model's settings. The constructor reads the
 * settings to set the first check states. OkButtonClick splits the columns by check state and
 * writes the included and excluded lists and both options. Item i of the list box always stands
 * for SasColumns[i], because items are added in that order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Import
{
	/// <summary>
	/// Dialog for importing a SAS data file: the user picks the columns to import and how
	/// names and types are taken from the file. OK writes the choice to the settings.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class SasFileImportDialog : Form
	{
		private readonly SasFilePromptModel model;
		private readonly CheckedListBox columnsListBox = new CheckedListBox { CheckOnClick = true };
		private readonly CheckBox useDescriptionCheckBox = new CheckBox { Text = "Use the SAS descriptions as column names", AutoSize = true };
		private readonly CheckBox mapTypesCheckBox = new CheckBox { Text = "Map SAS formats to data types", AutoSize = true };

		/// <summary>
		/// Creates the dialog listing the columns of the SAS file; the columns the settings
		/// include are checked.
		/// </summary>
		public SasFileImportDialog(SasFilePromptModel model)
		{
			this.model = model;
			Text = "Import SAS Data File";
			ShowInTaskbar = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(420, 440);

			var label = new Label { Text = "Columns to import from " + model.Settings.FilePath + ":", Location = new Point(8, 8), Size = new Size(404, 16) };
			columnsListBox.Location = new Point(8, 28);
			columnsListBox.Size = new Size(404, 320);
			columnsListBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			// A null exclusion list means nothing was excluded before, so every column starts
			// checked.
			IList<SasFileDataColumn> excluded = model.Settings.ExcludedColumns ?? new List<SasFileDataColumn>();
			foreach (SasFileDataColumn column in model.SasColumns)
			{
				string text = string.IsNullOrEmpty(column.Description) ? column.Name : column.Name + " (" + column.Description + ")";
				// Columns are matched to excluded entries by Name alone, using ordinal,
				// case-sensitive ==. For example, an excluded "AGE" leaves a column "age" checked.
				columnsListBox.Items.Add(text, !excluded.Any(c => c.Name == column.Name));
			}

			useDescriptionCheckBox.Location = new Point(8, 356);
			useDescriptionCheckBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			useDescriptionCheckBox.Checked = model.Settings.UseDescriptionAsColumnName;
			mapTypesCheckBox.Location = new Point(8, 380);
			mapTypesCheckBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			mapTypesCheckBox.Checked = model.Settings.MapToEltenoTypes;
			var okButton = new Button { Text = "OK", Location = new Point(256, 406), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
			var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(337, 406), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
			okButton.Click += OkButtonClick;
			Controls.AddRange(new Control[] { label, columnsListBox, useDescriptionCheckBox, mapTypesCheckBox, okButton, cancelButton });
			AcceptButton = okButton;
			CancelButton = cancelButton;
		}

		private void OkButtonClick(object sender, EventArgs e)
		{
			var included = new List<SasFileDataColumn>();
			var excluded = new List<SasFileDataColumn>();
			// Reads the check state by index, which works only because the list box items were
			// added in SasColumns order.
			for (int i = 0; i < model.SasColumns.Count; i++)
			{
				(columnsListBox.GetItemChecked(i) ? included : excluded).Add(model.SasColumns[i]);
			}

			// Returning without a DialogResult keeps the dialog open and leaves the settings
			// untouched.
			if (included.Count == 0)
			{
				MessageBox.Show(this, "Select at least one column.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			model.Settings.Columns = included;
			model.Settings.ExcludedColumns = excluded;
			model.Settings.UseDescriptionAsColumnName = useDescriptionCheckBox.Checked;
			model.Settings.MapToEltenoTypes = mapTypesCheckBox.Checked;
			// The OK button has no DialogResult of its own, so the result is set here, only after
			// the check above passes.
			DialogResult = DialogResult.OK;
			Close();
		}
	}
}
