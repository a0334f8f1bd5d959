/*
 * Lets the user edit the value list of a ValuesPromptDevice in a grid bound directly to
 * promptDevice.Values, so edits, removals and pastes in the grid change that list. Values arrive
 * by typing, by pasting lines of text with Ctrl+V, or from GetColumnValuesDialog, whose distinct
 * column values are appended after the current ones. Each edit or paste is followed by a check
 * with promptDevice.IsValidItem, and cells that fail show an error text. The Get Values button is
 * only usable when GetColumnValuesDialog.IsGetValuesEnabled allows it for the application.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Data.InformationModel.Prompts;
using static Elteno.Dxp.Web.Actions.Services;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Forms.Properties;
using static Elteno.Dxp.Web.Actions.Services;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Application;
using DataValue = Elteno.Dxp.Data.InformationModel.Prompts.DataValue;

namespace Elteno.Dxp.Forms.Data.InformationDesigner.Prompts {
	[DesignTimeVisible(false)]
	internal partial class ValuesPromptDeviceControl : UserControl {
		/// <summary>
		/// Owner of the Values list that the grid displays and edits.
		/// </summary>
		private ValuesPromptDevice promptDevice;
		private AnalysisApplication mainApp;

		private ValuesPromptDeviceControl() {
			InitializeComponent();
		}

		/// <summary>
		/// The chained private constructor builds the controls before this body configures them.
		/// </summary>
		public ValuesPromptDeviceControl(ValuesPromptDevice promptDevice) : this()
		{
			this.promptDevice = promptDevice;

			this.valuesListView.SuspendLayout();
			// Replaces the binding source set in InitializeComponent; with AutoGenerateColumns
			// off, the designer's Value column stays Columns[0].
			this.valuesListView.DataSource = promptDevice.Values;
			this.valuesListView.Columns[0].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			this.valuesListView.ResumeLayout();

			// Kept for the click handler, which passes it to the dialog.
			mainApp = promptDevice.PromptModel.ServiceProvider.GetService<AnalysisApplication>();

			this.getValuesButton.Enabled = GetColumnValuesDialog.IsGetValuesEnabled(mainApp);

			getValuesButton.Click += getValuesButton_Click;
		}

		private void getValuesButton_Click(object sender, EventArgs e)
		{

			// Preselects the prompt element's column in the dialog, or none when the prompt has no
			// element.
			string selectedColumn = string.Empty;
			if (this.promptDevice.Element != null)
				selectedColumn = this.promptDevice.Element.Name;

			GetColumnValuesDialog dlg = new GetColumnValuesDialog(mainApp, promptDevice.DataType,
													selectedColumn);
			if (dlg.ShowDialog(this) == DialogResult.OK)
			{

				DataColumn dataColumn = dlg.SelectedDataColumn;
				DataTable dt = dataColumn.Context.GetAncestor<DataTable>();

				// Distinct values come only from the rows included in the dialog's selected row
				// mask.
				System.Collections.IEnumerable distinctValues = ((DataColumn)dataColumn).AsCxxDataColumn().FindDistinctValues(dlg.SelectedRowMask, dt);

				// A null result is treated as an empty list, so the new list then holds only the
				// column's values.
				IList<object> currentValues = promptDevice.GetValues();

				List<object> newValues = new List<object>();

				if (currentValues != null)
				{
					newValues.AddRange(currentValues);
				}

				foreach (object value in distinctValues)
				{
					newValues.Add(value);
				}

				// Current values followed by the new ones; for current "x" and distinct "y", "z"
				// the prompt gets x, y, z.
				promptDevice.SetValues(newValues);
			}
		}

		#region Keyboard and mouse handling of the list view

		private void valuesListView_CellEndEdit(object sender, DataGridViewCellEventArgs e)
		{
			// Skips the header index -1 and the new-row line, which has no item in Values.
			if (e.RowIndex < 0 || e.RowIndex >= promptDevice.Values.Count)
			{
				return;
			}
			// An item that was set and is now blank is removed rather than validated.
			if (promptDevice.Values[e.RowIndex].Initialized && String.IsNullOrEmpty(promptDevice.Values[e.RowIndex].Value))
			{
				promptDevice.Values.RemoveAt(e.RowIndex);
				return;
			}
			// Assigning the item to its own slot passes the edited entry through the list's
			// setter.
			promptDevice.Values[e.RowIndex] = promptDevice.Values[e.RowIndex];

			DataGridViewRow row = this.valuesListView.Rows[e.RowIndex];

			// Only the edited row is checked here; a paste checks every row.
			if (promptDevice.IsValidItem(e.RowIndex))
			{
				row.Cells[0].ErrorText = String.Empty;
			}
			else
			{
				row.Cells[0].ErrorText = Localization.Format(Resources.PromptWizard_InvalidValue);
			}
		}

		private void valuesListView_KeyDown(object sender, KeyEventArgs e)
		{

            // detect paste
            if (e.Control == true && e.KeyCode == Keys.V)
            {
                if (System.Windows.Forms.Clipboard.ContainsText(System.Windows.Forms.TextDataFormat.UnicodeText))
                {

                    // An empty list has no trailing item to inspect.
                    if (promptDevice.Values.Count > 0)
                    {
                        // remove the last row if it's an empty
                        if (promptDevice.Values[promptDevice.Values.Count - 1].Value == null)
                        {
                            // A last item with a null Value is removed so pasted lines join
                            // directly after the filled values.
                            promptDevice.Values.RemoveAt(promptDevice.Values.Count - 1);
                        }
                    }

                    // Carriage returns are removed and the whole text trimmed, so "1\r\n2\r\n"
                    // splits into "1" and "2"; inner blank lines give empty entries, which are
                    // skipped.
                    string[] lines = Clipboard.GetText(TextDataFormat.UnicodeText).Replace("\r", "").Trim().Split('\n');

                    foreach (string line in lines)
                    {
                        if (!string.IsNullOrEmpty(line))
                        {
                            DataValue value = new DataValue(line);
                            promptDevice.Values.Add(value);
                        }
                    }

                    // revalidate the whole list
                    for (int i = 0; i < this.valuesListView.Rows.Count; i++)
                    {
                        // The grid's extra new-row line has no item in Values and is left
                        // unchecked.
                        if (i < promptDevice.Values.Count)
                        {
                            if (promptDevice.IsValidItem(i))
                            {
                                this.valuesListView.Rows[i].Cells[0].ErrorText = String.Empty;
                            }
                            else
                            {
                                this.valuesListView.Rows[i].Cells[0].ErrorText = Localization.Format(Resources.PromptWizard_InvalidValue);
                            }
                        }
                    }
                }

                // Set for every Ctrl+V, even when the clipboard holds no text.
                e.Handled = true; // prevent new row from being added if pasting on the last row
            }
		}
        #endregion
	}
}
