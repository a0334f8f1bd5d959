/*
 * Lets the user edit the value list of a ValuesFilterPromptDevice in a grid bound directly to
 * promptDevice.Values, so cell edits, removals and pastes change that list itself. Values can be
 * typed into the grid, pasted as lines of text with Ctrl+V, or appended from the distinct values
 * of a column picked in GetColumnValuesDialog. After an edit or paste, rows are checked with
 * promptDevice.IsValidItem and failing cells get an error text. The label above the grid names the
 * selection limit when MaxSelections is positive.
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
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Application;
using DataValue = Elteno.Dxp.Data.InformationModel.Prompts.DataValue;

namespace Elteno.Dxp.Forms.Data.InformationDesigner.Prompts {
	[DesignTimeVisible(false)]
	internal partial class ValuesFilterPromptDeviceControl : UserControl {
		/// <summary>
		/// The prompt whose Values list backs the grid; every handler reads and changes it.
		/// </summary>
		private readonly ValuesFilterPromptDevice promptDevice;
		/// <summary>
		/// Resolved once from the prompt model's service provider; used both to enable the button
		/// and to open the dialog.
		/// </summary>
		private readonly AnalysisApplication mainApp;

		private ValuesFilterPromptDeviceControl() {
			InitializeComponent();
		}

		/// <summary>
		/// Chaining to the private constructor runs InitializeComponent first, so the label, grid
		/// and button exist before they are used here.
		/// </summary>
		public ValuesFilterPromptDeviceControl(ValuesFilterPromptDevice promptDevice)
			: this() {
			this.promptDevice = promptDevice;

			// Zero or a negative number falls through to the plain label without a limit.
			if (promptDevice.MaxSelections > 0) {
				this.valuesListLabel.Text = Localization.Format(Resources.PromptWizard_ValuesLabel_MaxSelection, promptDevice.MaxSelections);
			} else {
				this.valuesListLabel.Text = Elteno.Dxp.Forms.Properties.Resources.PromptWizard_ValuesLabel;
			}

			this.valuesListView.SuspendLayout();
			this.valuesListView.DataSource = promptDevice.Values;
			// No column is added to Columns in InitializeComponent, so Columns[0] is the first
			// column generated when the grid binds to Values.
			this.valuesListView.Columns[0].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			this.valuesListView.ResumeLayout();

			mainApp = promptDevice.PromptModel.ServiceProvider.GetService<AnalysisApplication>();

			this.getValuesButton.Enabled = GetColumnValuesDialog.IsGetValuesEnabled(mainApp);

			getValuesButton.Click += getValuesButton_Click;
		}

		private void getValuesButton_Click(object sender, EventArgs e) {

			// With no element on the prompt, the dialog gets an empty column name.
			string selectedColumn = string.Empty;
			if (this.promptDevice.Element != null)
				selectedColumn = this.promptDevice.Element.Name;

			GetColumnValuesDialog dlg = new GetColumnValuesDialog(mainApp, promptDevice.DataType, 
													selectedColumn);
			if (dlg.ShowDialog(this) == DialogResult.OK) {
				DataColumn dataColumn = dlg.SelectedDataColumn;
				DataTable dt = dataColumn.Context.GetAncestor<DataTable>();

				// Only rows included in the row mask chosen in the dialog contribute distinct
				// values.
				System.Collections.IEnumerable distinctValues = ((DataColumn)dataColumn).AsCxxDataColumn().FindDistinctValues(dlg.SelectedRowMask, dt);

				IList<object> currentValues = promptDevice.GetValues();

				// Existing values come first and the column's values follow, so a prompt holding
				// "a" that picks a column with "b" and "c" ends up with a, b, c.
				List<object> newValues = new List<object>();

				if (currentValues != null) {
					newValues.AddRange(currentValues);
				}

				foreach (object value in distinctValues) {
					newValues.Add(value);
				}

				this.valuesListView.SuspendLayout();
				promptDevice.SetValues(newValues);
				this.valuesListView.ResumeLayout();
			}
		}

		#region Keyboard and mouse handling of the list view

		private void valuesListView_CellEndEdit(object sender, DataGridViewCellEventArgs e) {
			// Index -1 and the grid's new-row line at index Values.Count have no item, so they are
			// ignored.
			if (e.RowIndex < 0 || e.RowIndex >= promptDevice.Values.Count) {
				return;
			}
			// Clearing the text of an item that has been set removes its row instead of keeping an
			// empty value.
			if (promptDevice.Values[e.RowIndex].Initialized && String.IsNullOrEmpty(promptDevice.Values[e.RowIndex].Value)) {
				promptDevice.Values.RemoveAt(e.RowIndex);
				return;
			}
			// Writing the item back into its own slot runs the list's indexer setter for the
			// edited entry.
			promptDevice.Values[e.RowIndex] = promptDevice.Values[e.RowIndex];

			DataGridViewRow row = this.valuesListView.Rows[e.RowIndex];

			if (promptDevice.IsValidItem(e.RowIndex)) {
				row.Cells[0].ErrorText = String.Empty;
			} else {
				row.Cells[0].ErrorText = Localization.Format(Resources.PromptWizard_InvalidValue);
			}
		}

		private void valuesListView_KeyDown(object sender, KeyEventArgs e) {

			// detect paste
			if (e.Control == true && e.KeyCode == Keys.V) {
				// Without Unicode text on the clipboard nothing is added, but the key is still
				// marked handled below.
				if (System.Windows.Forms.Clipboard.ContainsText(System.Windows.Forms.TextDataFormat.UnicodeText)) {

					// A trailing item whose Value is null is dropped so pasted lines follow the
					// real values.
					if (promptDevice.Values.Count > 0) {
						// remove the last row if it's an empty
						if (promptDevice.Values[promptDevice.Values.Count - 1].Value == null) {
							promptDevice.Values.RemoveAt(promptDevice.Values.Count - 1);
						}
					}

					// Text "a\r\nb\r\n\r\nc\r\n" becomes "a\nb\n\nc" and splits into a, b, "", c;
					// the empty entry is skipped, so three values are added. Lines holding only
					// spaces are not empty and are kept.
					string[] lines = Clipboard.GetText(TextDataFormat.UnicodeText).Replace("\r", "").Trim().Split('\n');

					foreach (string line in lines) {
						if (!string.IsNullOrEmpty(line)) {
							DataValue value = new DataValue(line);
							promptDevice.Values.Add(value);
						}
					}

					// revalidate the whole list
					for (int i = 0; i < this.valuesListView.Rows.Count; i++) {
						// The grid can show one more row than Values holds, the new-row line,
						// which has no item to check.
						if (i < promptDevice.Values.Count) {
							if (promptDevice.IsValidItem(i)) {
								this.valuesListView.Rows[i].Cells[0].ErrorText = String.Empty;
							} else {
								this.valuesListView.Rows[i].Cells[0].ErrorText = Localization.Format(Resources.PromptWizard_InvalidValue);
							}
						}
					}
				}

				e.Handled = true; // prevent new row from being added if pasting on the last row
			}
		}
		#endregion
	}
}
