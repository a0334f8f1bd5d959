/*
 * Edits the list of fixed name/value pairs of a FixedValuesProvider in a virtual-mode
 * DataGridView. The values are checked against the data type of the owning property, and the
 * edited list is written back on Save. The grid holds no data: CellValueNeeded reads from
 * displayList, while CellValuePushed writes into a working copy (itemInEdit at rowInEdit), and
 * RowValidated moves that copy into the list. The isUpdating flag makes the grid handlers return
 * early while the list is changed by code. FixedValuesControl must be set before Load, because
 * Load, DataProperty and most handlers dereference fixedValuesControl.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application.HtmlTextAreaControls;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Forms.Data;
using Elteno.Dxp.Forms.Data.Ncfe;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Forms.Visuals.HtmlTextAreaSupport
{
	/// <summary>
	/// Control for the fixed value provider.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class FixedValuesProviderControl : SettingsControl
	{
		/// <summary>
		/// Matched against Columns[...].Name in the cell handlers, so these must equal the Name
		/// values assigned in InitializeComponent.
		/// </summary>
		private const string NameColumn = "DisplayNameColumn";
		private const string ValueColumnName = "ValueColumn";
		/// <summary>
		/// Header text as loaded from resources; AdaptToValueType restores it after switching to
		/// the expression header.
		/// </summary>
		private readonly string valueColumnHeaderText;

		private FixedValuesProvider fixedValuesControl;
		private List<ListItem> displayList = new List<ListItem>();
		/// <summary>
		/// Working copy of the row being edited; grid edits land here and reach displayList only
		/// when RowValidated commits them.
		/// </summary>
		private ListItem itemInEdit;
		/// <summary>
		/// Grid index of the row whose working copy is itemInEdit; -1 means no row is in edit.
		/// </summary>
		private int rowInEdit = -1;
		/// <summary>
		/// True while AddExpression changes the list, so that grid events raised meanwhile (for
		/// example while its dialog is open) are ignored.
		/// </summary>
		private bool isUpdating;
		/// <summary>
		/// Holds the subscription to the property control's DataPropertyReference changes; it is
		/// replaced on each resubscribe and disposed with the control.
		/// </summary>
		private ExternalEventManager externalEventManager;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.DataGridView valuesGridView;
		private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
		private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
		private System.Windows.Forms.Button addButton;
		private System.Windows.Forms.Button removeButton;
		private System.Windows.Forms.Button moveUpButton;
		private System.Windows.Forms.Button moveDownButton;
		private System.Windows.Forms.CheckBox includeNoneCheckBox;
		private System.Windows.Forms.TableLayoutPanel buttonLayoutPanel;
		private System.Windows.Forms.Button addExpressionButton;
		private System.Windows.Forms.Button editButton;
		private System.Windows.Forms.Button constraintsButton;
		private System.Windows.Forms.ContextMenuStrip gridContextMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem copyToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem pasteToolStripMenuItem;
		private System.Windows.Forms.DataGridViewTextBoxColumn DisplayNameColumn;
		private System.Windows.Forms.DataGridViewTextBoxColumn ValueColumn;

		/// <summary>
		/// Initializes a new instance of the <see cref="FixedValuesProviderControl"/> class.
		/// </summary>
		public FixedValuesProviderControl()
		{
			this.InitializeComponent();
			// Read after InitializeComponent so it holds the resource-applied header text.
			this.valueColumnHeaderText = this.ValueColumn.HeaderText;
		}

		/// <summary>
		/// Gets the fixed value items of this control.
		/// </summary>
		public IEnumerable<FixedValuesProvider.FixedValueItem> FixedValueItems
		{
			// Evaluated lazily, so every enumeration parses again; rows whose Value fails to parse
			// are skipped, and so is every row when no DataProperty exists, so Save keeps only
			// parsed objects.
			get
			{
				foreach (ListItem item in this.DisplayList)
				{
					if (!this.ValidateInput(item.Value, out object convertedValue, out _))
						continue;

					yield return new FixedValuesProvider.FixedValueItem(item.Name, convertedValue);
				}
			}
		}

		/// <summary>
		/// Gets or sets the <see cref="FixedValuesProvider"/> for this control.
		/// </summary>
		public FixedValuesProvider FixedValuesControl
		{
			get { return this.fixedValuesControl; }
			set
			{
				// Resubscribes and updates the buttons for the new provider; Load repeats both
				// calls.
				this.fixedValuesControl = value;
				this.AddPropertyChangedEventHandler();
				this.AdaptToValueType();
			}
		}

		/// <summary>
		/// Returns true if all selected values are valid.
		/// </summary>
		public override bool IsValid
		{
			get
			{
				// Checks only the stored ErrorText and does not parse again; an item never
				// validated (null error text) or validated successfully (empty text) counts as
				// valid.
				foreach (ListItem item in this.DisplayList)
				{
					if (!string.IsNullOrEmpty(item.ErrorText))
					{
						return false;
					}
				}

				return true;
			}
		}

		#region Private methods and properties

		/// <inheritdoc />
		public override void Save()
		{
			base.Save();
			// Values are taken from FixedValueItems, so rows that do not parse are left out of the
			// saved list.
			this.fixedValuesControl.IncludeNoneAlternative = this.includeNoneCheckBox.Checked;
			this.fixedValuesControl.SetValues(this.FixedValueItems);
		}

		/// <summary>
		/// Dispose the control.
		/// </summary>
		/// <param name="disposing">True if run from user code, otherwise false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.externalEventManager != null)
			{
				this.externalEventManager.Dispose();
				this.externalEventManager = null;
			}

			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private List<ListItem> DisplayList
		{
			get { return this.displayList; }
		}

		private ManagedDataProperty DataProperty
		{
			// Resolves the property through the provider's context ancestor PropertyControl; it
			// can return null, which callers check before using DataType.
			get { return this.fixedValuesControl.Context.GetAncestor<PropertyControl>().DataProperty; }
		}

		private DataType DataType
		{
			// Only valid when DataProperty is not null.
			get { return this.DataProperty.Metadata.DataType; }
		}

		private void AddExpression()
		{
			this.isUpdating = true;

			// Drops any in-progress grid edit so that the appended row cannot be mistaken for the
			// row in edit.
			this.rowInEdit = -1;
			this.itemInEdit = null;
			string expression = string.Empty;
			string displayName = string.Empty;

			// On cancel, expression and displayName stay empty, and no entry is appended.
			this.ShowExpressionDialog(ref expression, ref displayName);
			// An entry is appended when either the expression or the name is non-empty; both
			// empty, as after a cancel, appends nothing.
			if (string.IsNullOrEmpty(expression) && string.IsNullOrEmpty(displayName))
			{
				this.isUpdating = false;
				return;
			}

			ListItem newItem = new ListItem();
			newItem.Name = displayName;
			newItem.Value = expression;

			this.displayList.Add(newItem);
			this.isUpdating = false;

			// Called after isUpdating is cleared so that CellValueNeeded serves the new row.
			this.RedrawGridView();
		}

		private void ShowExpressionDialog(ref string expression, ref string displayName)
		{
			// Both arguments are in/out: on OK they are replaced by the dialog's expression and
			// trimmed result name; on cancel they keep what the caller passed, so EditButton_Click
			// leaves an item unchanged.
			DataManager dataManager = this.fixedValuesControl.Context.GetService<DataManager>();

			// Turns a null argument into an empty string before it is handed to the expression.
			if (string.IsNullOrEmpty(expression))
			{
				expression = string.Empty;
			}

			if (string.IsNullOrEmpty(displayName))
			{
				displayName = string.Empty;
			}

			// Changes made while the dialog is open are grouped in one transaction, committed on
			// OK and rolled back otherwise.
			using (var transactionHandle = this.fixedValuesControl.BeginAggregatedTransaction("Expression Dialog"))
			{
				var expr = new DynamicExpression(dataManager.Tables.DefaultTableReference, dataManager, Localization.Format(Properties.Resources.DisplayNameLabel), true)
				{
					AllowMultipleContinuous = true,
					AllowContinuous = true,
					AllowCategorical = true,
					Expression = expression,
					ResultName = displayName
				};

				Elteno.Dxp.Forms.Data.Ncfe.ExpressionBase exprBase = expr;
				using (ExpressionDialog dialog = new ExpressionDialog(Properties.Resources.DynamicExpressionCaption, exprBase, this.fixedValuesControl.Context.GetService<DataManager>(), "201004"))
				{
					// Seeds the dialog with a sample shown as "N/A" with an undefined data type.
					dialog.SampleValueChanged(new ExpressionSample("N/A", DataType.Undefined, null), expr.IsPreprocessorEntitiesUsed());
					// Only columns whose data type is simple are offered in the dialog.
					dialog.ColumnIncludePredicate = (Elteno.Dxp.Data.IDataColumn column) => column.Properties.DataType.IsSimple;
					if (dialog.ShowDialog(this) == DialogResult.OK)
					{
						expression = expr.Expression;
						displayName = expr.ResultName.Trim();
						transactionHandle.Commit();
					}
					else
					{
						transactionHandle.Rollback();
					}
				}
			}
		}

		private void DeleteRow(int rowIndex)
		{
			// A row inside the list is removed and rowInEdit is shifted to follow its item; for
			// example, with rowInEdit 3, deleting row 1 makes it 2.
			if (rowIndex < this.displayList.Count)
			{
				this.displayList.RemoveAt(rowIndex);
				if (rowIndex == this.rowInEdit)
				{
					this.itemInEdit = null;
					this.rowInEdit = -1;
				}
				else if (rowIndex < this.rowInEdit)
				{
					this.rowInEdit--;
				}
			}
			else if (rowIndex == this.rowInEdit)
			{
				// Deleting the uncommitted new row in edit resets the working copy rather than
				// nulling it, so later value requests for that index still get an item.
				this.itemInEdit = new ListItem();
			}
		}

		private void SetButtonStatus()
		{
			// Remove, move and edit act on the first selected row, so they are enabled only when a
			// row is selected.
			bool itemSelected = this.valuesGridView.SelectedRows.Count > 0;
			this.removeButton.Enabled = itemSelected;
			this.moveDownButton.Enabled = itemSelected;
			this.moveUpButton.Enabled = itemSelected;
			this.editButton.Enabled = itemSelected;

			// Selection constraints only apply to list-valued properties.
			bool isListValued = this.DataProperty != null && this.DataProperty.Metadata.IsListValued;
			this.constraintsButton.Visible = isListValued;
		}

		private void SetGridEnabledStatus()
		{
			// Switches the cell, selection, header and background colors between normal and grayed
			// palettes according to the grid's Enabled state.
			bool gridEnabled = this.valuesGridView.Enabled;
			Color backColor1 = gridEnabled ? SystemColors.Window : SystemColors.Control;
			Color foreColor = gridEnabled ? SystemColors.ControlText : SystemColors.GrayText;
			Color backColor2 = gridEnabled ? SystemColors.Highlight : SystemColors.Control;
			Color foreColor1 = gridEnabled ? SystemColors.HighlightText : SystemColors.GrayText;

			this.valuesGridView.DefaultCellStyle.BackColor = backColor1;
			this.valuesGridView.DefaultCellStyle.SelectionBackColor = backColor2;
			this.valuesGridView.DefaultCellStyle.SelectionForeColor = foreColor1;
			this.valuesGridView.DefaultCellStyle.ForeColor = foreColor;
			this.valuesGridView.ColumnHeadersDefaultCellStyle.ForeColor = foreColor;
			this.valuesGridView.BackgroundColor = backColor1;

            // Error icons are hidden while the grid is disabled.
            this.valuesGridView.ShowCellErrors = gridEnabled;
			this.valuesGridView.EnableHeadersVisualStyles = gridEnabled;
		}

		private void RedrawGridView()
		{
			// One row more than the list for the grid's new row; for example, 3 items give 4 rows,
			// and row 3 is the blank entry row.
			this.valuesGridView.RowCount = this.DisplayList.Count + 1;
			this.valuesGridView.Invalidate();
		}

		/// <summary>
		/// Returns false with null error text when there is no DataProperty; otherwise parses with
		/// the data type's formatter and returns its parse error message on failure or an empty
		/// string on success.
		/// </summary>
		private bool ValidateInput(string formattedValue, out object value, out string errorText)
		{
			if (this.DataProperty == null)
			{
				value = null;
				errorText = null;
				return false;
			}

			bool validates = this.DataType.Formatter.TryParse(formattedValue, out value);
			if (!validates)
			{
				DataType dataType = this.DataType;
				errorText = dataType.GetParseErrorMessage();
				return validates;
			}

			errorText = string.Empty;
			return validates;
		}

		/// <summary>
		/// Writes error text onto the item only when parsing fails.
		/// </summary>
		private bool ValidateAndSetError(ListItem item)
		{
			object convertedValue;
			string errorText;
			bool validates = this.ValidateInput(item.Value, out convertedValue, out errorText);
			if (!validates)
			{
				item.ErrorText = errorText;
			}

			return validates;
		}

		/// <summary>
		/// Prefers the working copy for the row in edit, so error text reflects uncommitted edits;
		/// rows past the list give null.
		/// </summary>
		private ListItem GetCurrentListItem(int rowIndex)
		{
			ListItem item = null;

			if (rowIndex == this.rowInEdit)
			{
				return this.itemInEdit;
			}
			if (rowIndex < this.DisplayList.Count)
			{
				item = this.DisplayList[rowIndex];
			}

			return item;
		}

		#endregion

		#region Event handlers

		/// <summary>
		/// Class representing a value in the grid view.
		/// </summary>
		public class ListItem
		{
			/// <summary>
			/// The Name and Value getters never return null, so a null assigned from the grid reads
			/// back as empty; ErrorText may be null.
			/// </summary>
			private string name = string.Empty;
			private string value = string.Empty;
			private string errorText;

			/// <summary>
			/// Gets or sets the name of the item.
			/// </summary>
			public string Name
			{
				get { return this.name ?? string.Empty; }
				set { this.name = value; }
			}

			/// <summary>
			/// Gets or sets the value.
			/// </summary>
			public string Value
			{
				get { return this.value ?? string.Empty; }
				set { this.value = value; }
			}

			/// <summary>
			/// Gets or sets the error text.
			/// </summary>
			public string ErrorText
			{
				get { return this.errorText; }
				set { this.errorText = value; }
			}
		}

		private void ValuesGridView_EnabledChanged(object sender, EventArgs e)
		{
			this.SetGridEnabledStatus();
		}

		private void ValuesGridView_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
		{
			if (this.isUpdating)
			{
				return;
			}

			// The last row is the new row and has no values.
			if (e.RowIndex == this.valuesGridView.RowCount - 1)
			{
				return;
			}

			ListItem item = null;
			// The row in edit shows its working copy instead of the committed item.
			if (e.RowIndex == this.rowInEdit)
			{
				item = this.itemInEdit;
			}
			else if (e.RowIndex < this.DisplayList.Count)
			{
				item = this.DisplayList[e.RowIndex];
			}

			if (item == null)
			{
				return;
			}

			switch (this.valuesGridView.Columns[e.ColumnIndex].Name)
			{
				case NameColumn:
					e.Value = item.Name;
					break;
				case ValueColumnName:
					e.Value = item.Value;
					break;
				default:
					break;
			}
		}

		private void ValuesGridView_CellValuePushed(object sender, DataGridViewCellValueEventArgs e)
		{
			if (this.isUpdating)
			{
				return;
			}

			ListItem item = null;
			// For an existing row, the first pushed cell copies the item, so edits reach the list
			// only when RowValidated commits them.
			if (e.RowIndex < this.DisplayList.Count)
			{
				if (this.itemInEdit == null)
				{
					this.itemInEdit = new ListItem();
					this.itemInEdit.Name = this.DisplayList[e.RowIndex].Name;
					this.itemInEdit.Value = this.DisplayList[e.RowIndex].Value;
					this.itemInEdit.ErrorText = this.DisplayList[e.RowIndex].ErrorText;
				}

				item = this.itemInEdit;
				this.rowInEdit = e.RowIndex;
			}
			else
			{
				// A push into a row past the list starts a working copy for the new row if none
				// exists.
				if (this.itemInEdit == null)
				{
					this.itemInEdit = new ListItem();
					this.rowInEdit = e.RowIndex;
				}

				item = this.itemInEdit;
			}

			// Non-string cell values become null, which ListItem reads back as empty.
			string value = e.Value as string;
			switch (this.valuesGridView.Columns[e.ColumnIndex].Name)
			{
				case NameColumn:
					item.Name = value;
					break;
				case ValueColumnName:
					item.Value = value;
					break;
				default:
					break;
			}
		}

		private void ValuesGridView_NewRowNeeded(object sender, DataGridViewRowEventArgs e)
		{
			if (this.isUpdating)
			{
				return;
			}

			this.itemInEdit = new ListItem();
			// Records the grid's current last row index as the row in edit, with a fresh empty
			// working copy.
			this.rowInEdit = this.valuesGridView.Rows.Count - 1;
		}

		private void ValuesGridView_UserDeletingRow(object sender, DataGridViewRowCancelEventArgs e)
		{
			if (this.isUpdating)
			{
				return;
			}

			// Keeps displayList and rowInEdit in step with the row the grid is about to remove.
			this.DeleteRow(e.Row.Index);
		}

		private void ValuesGridView_CancelRowEdit(object sender, QuestionEventArgs e)
		{
			if (this.isUpdating)
			{
				return;
			}

			// When the cancelled row is the uncommitted new row (for example, 2 items and 4 grid
			// rows, so rowInEdit 2), a fresh empty copy is kept so that row still has an item; any
			// other cancel discards the edit.
			if ((this.rowInEdit == this.valuesGridView.Rows.Count - 2 &&
				 this.rowInEdit == this.displayList.Count))
			{
				this.itemInEdit = new ListItem();
				return;
			}

			this.itemInEdit = null;
			this.rowInEdit = -1;
		}

		private void ValuesGridView_RowValidated(object sender, DataGridViewCellEventArgs e)
		{
			if (this.isUpdating)
			{
				return;
			}

			// A validated new row (past the list but not the last grid row) is appended even if
			// invalid, carrying its error text; for example, with 2 items, row 2 is appended as
			// index 2.
			if (this.itemInEdit != null && e.RowIndex >= this.displayList.Count && e.RowIndex != this.valuesGridView.Rows.Count - 1)
			{
				if (!this.ValidateAndSetError(this.itemInEdit))
				{
					this.valuesGridView.InvalidateRow(e.RowIndex);
				}
				this.displayList.Add(this.itemInEdit);
				this.itemInEdit = null;
				this.rowInEdit = -1;
			}
			else if (this.itemInEdit != null && e.RowIndex < this.displayList.Count)
			{
				if (!this.ValidateAndSetError(this.itemInEdit))
				{
					this.valuesGridView.InvalidateRow(e.RowIndex);
				}
				this.displayList[e.RowIndex] = this.itemInEdit;
				this.itemInEdit = null;
				this.rowInEdit = -1;
			}
			else if (this.valuesGridView.ContainsFocus)
			{
				this.itemInEdit = null;
				this.rowInEdit = -1;
			}

			// Raised after every row validation, whichever branch ran.
			this.OnSettingsChanged();
		}

		private void ValuesGridView_SelectionChanged(object sender, EventArgs e)
		{
			if (this.isUpdating)
			{
				return;
			}

			this.SetButtonStatus();
		}

		private void ValuesGridView_CellErrorTextNeeded(object sender, DataGridViewCellErrorTextNeededEventArgs e)
		{
			if (this.isUpdating)
			{
				return;
			}

			// Only the Value column carries error text.
			if (valuesGridView.Columns[e.ColumnIndex].Name == ValueColumnName)
			{
				ListItem item = this.GetCurrentListItem(e.RowIndex);
				if (item != null)
				{
					e.ErrorText = item.ErrorText;
				}
			}
		}

		/// <summary>
		/// Parses the typed FormattedValue rather than the stored Value, and always overwrites
		/// ErrorText, so correcting a value clears its error. The edit is never cancelled: invalid
		/// input is kept and shown with an error.
		/// </summary>
		private void ValuesGridView_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
		{
			if (this.isUpdating)
			{
				return;
			}

			if (valuesGridView.Columns[e.ColumnIndex].Name == ValueColumnName)
			{
				ListItem item = this.GetCurrentListItem(e.RowIndex);
				if (item != null)
				{
					string errorText = string.Empty;
					object convertedValue;
					this.ValidateInput(e.FormattedValue as string, out convertedValue, out errorText);
					item.ErrorText = errorText;
				}
			}

			this.OnSettingsChanged();
		}

		private void FixedValuesSettings_Load(object sender, EventArgs e)
		{
			this.includeNoneCheckBox.Checked = this.fixedValuesControl.IncludeNoneAlternative;
			foreach (FixedValuesProvider.FixedValueItem item in this.fixedValuesControl.FixedValues)
			{
				ListItem fixedItem = new ListItem();
				fixedItem.Name = item.Name;
				// Without a DataProperty the value cannot be formatted and stays empty.
				if (this.DataProperty != null)
				{
					fixedItem.Value = this.DataType.Formatter.Format(item.Value);
				}

				this.DisplayList.Add(fixedItem);
			}

			// Runs after the list is filled so that RedrawGridView sets the row count from the
			// loaded items.
			this.AddPropertyChangedEventHandler();
			this.AdaptToValueType();
			this.SetButtonStatus();
			this.RedrawGridView();
			this.SetGridEnabledStatus();
		}

		private void ConstraintsButton_Click(object sender, EventArgs e)
		{
			// An existing constraints object is edited in place inside a transaction; a new one is
			// assigned only when the provider had none.
			SelectionConstraintsDialog dialog = new SelectionConstraintsDialog();

			SelectionConstraints constraints = new SelectionConstraints();
			if (this.fixedValuesControl.SelectionConstraints != null)
			{
				constraints = this.fixedValuesControl.SelectionConstraints;
			}

			dialog.MinimumSelections = constraints.Minimum;
			dialog.MaximumSelections = constraints.Maximum;

			DialogResult result = dialog.ShowDialog(MainForm.Current);
			if (result == DialogResult.OK)
			{
				this.fixedValuesControl.Transactions.ExecuteTransaction(delegate
				{
					constraints.Minimum = dialog.MinimumSelections;
					constraints.Maximum = dialog.MaximumSelections;

					if (this.fixedValuesControl.SelectionConstraints == null)
					{
						this.fixedValuesControl.SelectionConstraints = constraints;
					}
				});
			}
		}

		private void PasteToolStripMenuItem_Click(object sender, EventArgs e)
		{
			string text = Clipboard.GetText().Trim();
			// A single line pasted while a cell is being edited goes into the editing text box;
			// anything else ends editing and is pasted as a block of rows.
			if (!text.ContainsOrdinal("\n") && this.valuesGridView.CurrentCell != null && this.valuesGridView.CurrentCell.IsInEditMode)
			{
				TextBox editingTextBox = this.valuesGridView.EditingControl as TextBox;
				if (editingTextBox != null)
				{
					editingTextBox.Paste(text);
				}
			}
			else
			{
				this.valuesGridView.CancelEdit();
				this.valuesGridView.EndEdit();
				this.Paste(text);
			}
		}

		private void CopyToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (this.valuesGridView.SelectedRows.Count > 0)
			{
				ClipboardHelper.TrySetDataObject(this.valuesGridView.GetClipboardContent(), false);
			}
		}

		private void GridContextMenuStrip_Opening(object sender, CancelEventArgs e)
		{
			this.copyToolStripMenuItem.Enabled = this.valuesGridView.GetClipboardContent() != null;
			this.pasteToolStripMenuItem.Enabled = Clipboard.ContainsText();
		}

		private void Paste(string text)
		{
			// Starts at the current cell, or row 0 and column 0 if there is none. Each line fills
			// one row, and its tab-separated fields fill columns from the current column on.
			// Fields past column 1 are dropped, and each field is trimmed, which also removes a
			// trailing carriage return. For example, from column 1, the line "a\tb" sets Value to
			// "a" and drops "b".
			string[] lines = text.Split('\n');
			int rowIndex = 0;
			int columnIndex = 0;

			if (this.valuesGridView.CurrentCell != null)
			{
				rowIndex = this.valuesGridView.CurrentCell.RowIndex;
				columnIndex = this.valuesGridView.CurrentCell.ColumnIndex;
			}

			foreach (string line in lines)
			{
				// Stops at the first empty line. Each pasted row is validated and given error
				// text.
				if (line.Length <= 0)
					break;

				// Reaching the end of the list appends a new item, so a paste can grow the list.
				if (rowIndex == this.displayList.Count)
					this.displayList.Add(new ListItem());

				var row = this.displayList[rowIndex];
				string[] tabValues = line.Split('\t');
				for (int tabCount = 0; tabCount < tabValues.GetLength(0); tabCount++)
				{
					int lookUpColumnIndex = columnIndex + tabCount;
					if (lookUpColumnIndex > 1)
						break;

					if (lookUpColumnIndex == 0)
					{
						row.Name = tabValues[tabCount].Trim();
					}
					else if (lookUpColumnIndex == 1)
					{
						row.Value = tabValues[tabCount].Trim();
					}
				}

				// Error text is recomputed for every pasted row, replacing any earlier text.
				this.ValidateInput(row.Value, out _, out string pasteErrorText);
				row.ErrorText = pasteErrorText;
				rowIndex++;
			}

			this.RedrawGridView();
		}

		private void AddPropertyChangedEventHandler()
		{
			// Disposing the old manager keeps a single subscription, even though both the setter
			// and Load call this method.
			if (this.externalEventManager != null)
			{
				this.externalEventManager.Dispose();
			}

			this.externalEventManager = new ExternalEventManager();

			var dataPropertyTrigger = Trigger.CreatePropertyTrigger(this.fixedValuesControl.Context.GetAncestor<PropertyControl>(),
				PropertyControl.PropertyNames.DataPropertyReference);

			this.externalEventManager.AddEventHandler(this.DataPropertyChanged,
				dataPropertyTrigger);
		}

		private void AdaptToValueType()
		{
			// Expression-valued providers add and edit rows through the expression dialog, and the
			// value column header changes to match.
			if (this.FixedValuesControl.HasExpressionValues)
			{
				this.addButton.Visible = false;
				this.addExpressionButton.Visible = true;
				this.editButton.Visible = true;
				this.ValueColumn.HeaderText = Properties.Resources.ExpressionColumnHeaderText;
			}
			else
			{
				this.addButton.Visible = true;
				this.addExpressionButton.Visible = false;
				this.editButton.Visible = false;
				this.ValueColumn.HeaderText = this.valueColumnHeaderText;
			}
		}

		private void DataPropertyChanged()
		{
			// A changed data property can change the data type, so every stored value is parsed
			// again before the grid is repainted.
			this.ValidateFixedValues();
			this.valuesGridView.Invalidate();
			this.SetButtonStatus();
			this.OnSettingsChanged();
		}

		/// <summary>
		/// Unlike ValidateAndSetError, this overwrites ErrorText on every entry, clearing it on
		/// success; it returns false if any entry fails.
		/// </summary>
		private bool ValidateFixedValues()
		{
			bool ret = true;
			foreach (var entry in this.displayList)
			{
				string errorText;
				object value;
				bool validates = ValidateInput(entry.Value, out value, out errorText);
				entry.ErrorText = errorText;
				if (!validates)
					ret = false;
			}

			return ret;
		}

		private void AddButton_Click(object sender, EventArgs e)
		{
			this.displayList.Add(new ListItem());
			this.RedrawGridView();
		}

		private void RemoveButton_Click(object sender, EventArgs e)
		{
			if (this.valuesGridView.SelectedRows.Count > 0)
			{
				// Only the first selected row is acted on.
				int rowIndex = this.valuesGridView.SelectedRows[0].Index;

				this.DeleteRow(rowIndex);
				this.RedrawGridView();
			}
		}

		private void MoveUpButton_Click(object sender, EventArgs e)
		{
			if (this.valuesGridView.SelectedRows.Count > 0)
			{
				int value = this.valuesGridView.SelectedRows[0].Index;
				// The top item and the new row cannot move up; the selection follows the moved
				// item.
				if (value != 0 && value < this.displayList.Count)
				{
					ListItem item = this.displayList[value];
					this.displayList.RemoveAt(value);
					this.displayList.Insert(value - 1, item);
					this.valuesGridView.ClearSelection();
					this.valuesGridView.Rows[value - 1].Selected = true;
					this.RedrawGridView();
				}
			}
		}

		private void MoveDownButton_Click(object sender, EventArgs e)
		{
			if (this.valuesGridView.SelectedRows.Count > 0)
			{
				int value = this.valuesGridView.SelectedRows[0].Index;
				// The last item and the new row cannot move down; the selection follows the moved
				// item.
				if (value != this.displayList.Count - 1 && value < this.displayList.Count)
				{
					ListItem item = this.displayList[value];
					this.displayList.RemoveAt(value);
					this.displayList.Insert(value + 1, item);
					this.valuesGridView.ClearSelection();
					this.valuesGridView.Rows[value + 1].Selected = true;
					this.RedrawGridView();
				}
			}
		}

		private void AddExpressionButton_Click(object sender, EventArgs e)
		{
			this.AddExpression();
		}

		private void EditButton_Click(object sender, EventArgs e)
		{
			if (this.valuesGridView.SelectedRows.Count > 0)
			{
				int index = this.valuesGridView.SelectedRows[0].Index;
				if (index < this.displayList.Count)
				{
					ListItem listItem = this.displayList[index];
					string expression = listItem.Value;
					string displayName = listItem.Name;
					this.ShowExpressionDialog(ref expression, ref displayName);
					listItem.Name = displayName;
					listItem.Value = expression;

					this.RedrawGridView();
				}
				else if (index == this.displayList.Count)
				{
					this.AddExpression();
				}
			}
		}

		#endregion

		/// <summary>
		/// Builds the virtual-mode grid with the two fill-weighted, non-sortable columns and wires
		/// the grid, button and menu events to the handlers above; the include-none check box has
		/// no handler because Save only reads its state.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FixedValuesProviderControl));
			this.valuesGridView = new System.Windows.Forms.DataGridView();
			this.DisplayNameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ValueColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.gridContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.pasteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.addButton = new System.Windows.Forms.Button();
			this.removeButton = new System.Windows.Forms.Button();
			this.moveUpButton = new System.Windows.Forms.Button();
			this.moveDownButton = new System.Windows.Forms.Button();
			this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.includeNoneCheckBox = new System.Windows.Forms.CheckBox();
			this.buttonLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.addExpressionButton = new System.Windows.Forms.Button();
			this.editButton = new System.Windows.Forms.Button();
			this.constraintsButton = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.valuesGridView)).BeginInit();
			this.gridContextMenuStrip.SuspendLayout();
			this.buttonLayoutPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// valuesGridView
			// 
			this.valuesGridView.AllowUserToResizeRows = false;
			resources.ApplyResources(this.valuesGridView, "valuesGridView");
			this.valuesGridView.BackgroundColor = System.Drawing.SystemColors.Window;
			this.valuesGridView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.valuesGridView.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.EnableWithoutHeaderText;
			this.valuesGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.valuesGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
				this.DisplayNameColumn,
				this.ValueColumn});
			this.valuesGridView.ContextMenuStrip = this.gridContextMenuStrip;
			this.valuesGridView.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnKeystroke;
			this.valuesGridView.Name = "valuesGridView";
			this.valuesGridView.RowHeadersVisible = false;
			this.valuesGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.valuesGridView.ShowEditingIcon = false;
			this.valuesGridView.ShowRowErrors = false;
			this.valuesGridView.VirtualMode = true;
			this.valuesGridView.UserDeletingRow += new System.Windows.Forms.DataGridViewRowCancelEventHandler(this.ValuesGridView_UserDeletingRow);
			this.valuesGridView.CancelRowEdit += new System.Windows.Forms.QuestionEventHandler(this.ValuesGridView_CancelRowEdit);
			this.valuesGridView.CellValueNeeded += new System.Windows.Forms.DataGridViewCellValueEventHandler(this.ValuesGridView_CellValueNeeded);
			this.valuesGridView.EnabledChanged += new System.EventHandler(this.ValuesGridView_EnabledChanged);
			this.valuesGridView.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.ValuesGridView_CellValidating);
			this.valuesGridView.RowValidated += new System.Windows.Forms.DataGridViewCellEventHandler(this.ValuesGridView_RowValidated);
			this.valuesGridView.CellErrorTextNeeded += new System.Windows.Forms.DataGridViewCellErrorTextNeededEventHandler(this.ValuesGridView_CellErrorTextNeeded);
			this.valuesGridView.CellValuePushed += new System.Windows.Forms.DataGridViewCellValueEventHandler(this.ValuesGridView_CellValuePushed);
			this.valuesGridView.NewRowNeeded += new System.Windows.Forms.DataGridViewRowEventHandler(this.ValuesGridView_NewRowNeeded);
			this.valuesGridView.SelectionChanged += new System.EventHandler(this.ValuesGridView_SelectionChanged);
			// 
			// DisplayNameColumn
			// 
			this.DisplayNameColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.DisplayNameColumn.FillWeight = 50F;
			resources.ApplyResources(this.DisplayNameColumn, "DisplayNameColumn");
			this.DisplayNameColumn.Name = "DisplayNameColumn";
			this.DisplayNameColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// ValueColumn
			// 
			this.ValueColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.ValueColumn.FillWeight = 50F;
			resources.ApplyResources(this.ValueColumn, "ValueColumn");
			this.ValueColumn.Name = "ValueColumn";
			this.ValueColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// gridContextMenuStrip
			// 
			this.gridContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.copyToolStripMenuItem,
				this.pasteToolStripMenuItem});
			this.gridContextMenuStrip.Name = "gridContextMenuStrip";
			resources.ApplyResources(this.gridContextMenuStrip, "gridContextMenuStrip");
			this.gridContextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.GridContextMenuStrip_Opening);
			// 
			// copyToolStripMenuItem
			// 
			this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
			resources.ApplyResources(this.copyToolStripMenuItem, "copyToolStripMenuItem");
			this.copyToolStripMenuItem.Click += new System.EventHandler(this.CopyToolStripMenuItem_Click);
			// 
			// pasteToolStripMenuItem
			// 
			this.pasteToolStripMenuItem.Name = "pasteToolStripMenuItem";
			resources.ApplyResources(this.pasteToolStripMenuItem, "pasteToolStripMenuItem");
			this.pasteToolStripMenuItem.Click += new System.EventHandler(this.PasteToolStripMenuItem_Click);
			// 
			// addButton
			// 
			resources.ApplyResources(this.addButton, "addButton");
			this.addButton.Name = "addButton";
			this.addButton.UseVisualStyleBackColor = true;
			this.addButton.Click += new System.EventHandler(this.AddButton_Click);
			// 
			// removeButton
			// 
			resources.ApplyResources(this.removeButton, "removeButton");
			this.removeButton.Name = "removeButton";
			this.removeButton.UseVisualStyleBackColor = true;
			this.removeButton.Click += new System.EventHandler(this.RemoveButton_Click);
			// 
			// moveUpButton
			// 
			resources.ApplyResources(this.moveUpButton, "moveUpButton");
			this.moveUpButton.Name = "moveUpButton";
			this.moveUpButton.UseVisualStyleBackColor = true;
			this.moveUpButton.Click += new System.EventHandler(this.MoveUpButton_Click);
			// 
			// moveDownButton
			// 
			resources.ApplyResources(this.moveDownButton, "moveDownButton");
			this.moveDownButton.Name = "moveDownButton";
			this.moveDownButton.UseVisualStyleBackColor = true;
			this.moveDownButton.Click += new System.EventHandler(this.MoveDownButton_Click);
			// 
			// dataGridViewTextBoxColumn1
			// 
			this.dataGridViewTextBoxColumn1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.dataGridViewTextBoxColumn1.FillWeight = 50F;
			resources.ApplyResources(this.dataGridViewTextBoxColumn1, "dataGridViewTextBoxColumn1");
			this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
			this.dataGridViewTextBoxColumn1.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// dataGridViewTextBoxColumn2
			// 
			this.dataGridViewTextBoxColumn2.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.dataGridViewTextBoxColumn2.FillWeight = 50F;
			resources.ApplyResources(this.dataGridViewTextBoxColumn2, "dataGridViewTextBoxColumn2");
			this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
			this.dataGridViewTextBoxColumn2.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// includeNoneCheckBox
			// 
			resources.ApplyResources(this.includeNoneCheckBox, "includeNoneCheckBox");
			this.includeNoneCheckBox.Name = "includeNoneCheckBox";
			this.includeNoneCheckBox.UseVisualStyleBackColor = true;
			// 
			// buttonLayoutPanel
			// 
			resources.ApplyResources(this.buttonLayoutPanel, "buttonLayoutPanel");
			this.buttonLayoutPanel.Controls.Add(this.addExpressionButton, 0, 1);
			this.buttonLayoutPanel.Controls.Add(this.addButton, 0, 0);
			this.buttonLayoutPanel.Controls.Add(this.moveUpButton, 0, 4);
			this.buttonLayoutPanel.Controls.Add(this.removeButton, 0, 3);
			this.buttonLayoutPanel.Controls.Add(this.editButton, 0, 2);
			this.buttonLayoutPanel.Controls.Add(this.moveDownButton, 0, 5);
			this.buttonLayoutPanel.Name = "buttonLayoutPanel";
			// 
			// addExpressionButton
			// 
			resources.ApplyResources(this.addExpressionButton, "addExpressionButton");
			this.addExpressionButton.Name = "addExpressionButton";
			this.addExpressionButton.UseVisualStyleBackColor = true;
			this.addExpressionButton.Click += new System.EventHandler(this.AddExpressionButton_Click);
			// 
			// editButton
			// 
			resources.ApplyResources(this.editButton, "editButton");
			this.editButton.Name = "editButton";
			this.editButton.UseVisualStyleBackColor = true;
			this.editButton.Click += new System.EventHandler(this.EditButton_Click);
			// 
			// constraintsButton
			// 
			resources.ApplyResources(this.constraintsButton, "constraintsButton");
			this.constraintsButton.Name = "constraintsButton";
			this.constraintsButton.UseVisualStyleBackColor = true;
			this.constraintsButton.Click += new System.EventHandler(this.ConstraintsButton_Click);
			// 
			// FixedValuesProviderControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.constraintsButton);
			this.Controls.Add(this.valuesGridView);
			this.Controls.Add(this.buttonLayoutPanel);
			this.Controls.Add(this.includeNoneCheckBox);
			this.Name = "FixedValuesProviderControl";
			this.Load += new System.EventHandler(this.FixedValuesSettings_Load);
			((System.ComponentModel.ISupportInitialize)(this.valuesGridView)).EndInit();
			this.gridContextMenuStrip.ResumeLayout(false);
			this.buttonLayoutPanel.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
