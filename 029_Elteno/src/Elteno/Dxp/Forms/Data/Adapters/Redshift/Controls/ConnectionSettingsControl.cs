namespace Elteno.Dxp.Forms.Data.Adapters.Redshift.Controls
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Data;
	using System.Drawing;
	using System.Globalization;
	using System.Linq;
	using System.Text;
	using System.Windows.Forms;
	using Elteno.Dxp.Data.Adapters.Redshift;
	using Elteno.Dxp.Forms.Data.Adapters.Redshift.Properties;

	/// <summary>
	/// UserControl used for configuring user defined connection strings.
	/// </summary>
	internal class ConnectionSettingsControl : UserControl
	{
		/// <summary>
		/// Specifies the column index of the setting names.
		/// </summary>
		public const int SettingNameColumnIndex = 0;

		/// <summary>
		/// Specifies the column index of the setting values.
		/// </summary>
		public const int SettingValueColumnIndex = 1;

		/// <summary>
		/// Names are stored upper-invariant. Rows with these names get read-only name cells and
		/// cannot be deleted or cleared.
		/// </summary>
		private readonly HashSet<string> requiredSettingNames = new HashSet<string>();

		/// <summary>
		/// Settings that are forbidden to be defined by the user.
		/// </summary>
		private readonly HashSet<string> forbiddenSettingNames = new HashSet<string>();

		/// <summary>
		/// Settings that are allowed to be defined by the user.
		/// </summary>
		private readonly HashSet<string> allowedSettingNames = new HashSet<string>();

		/// <summary>
		/// Selected settings in the data grid view.
		/// </summary>
		private readonly HashSet<string> selectedSettings = new HashSet<string>();
		/// <summary>
		/// Predicates supplied by other parts of the dialog, each reporting whether a setting name
		/// is already defined elsewhere.
		/// </summary>
		private readonly HashSet<Func<string, bool>> settingExistenceInjectors = new HashSet<Func<string, bool>>();

		/// <summary>
		/// Null until ShowCheckBoxes is first set to true.
		/// </summary>
		private SettingCheckBoxColumn settingCheckBoxColumn;

		private IContainer components;
		private DataGridView dataGridView;
		private ContextMenuStrip contextMenuStrip;
		private ToolStripMenuItem copyToolStripMenuItem;
		private ToolStripMenuItem pasteToolStripMenuItem;
		private ToolStripMenuItem clearAllRowsToolStripMenuItem;
		private ToolStripMenuItem clearSelectedRowsToolStripMenuItem;
		private ToolStripMenuItem removeSelectedRowsToolStripMenuItem;
		private ToolStripSeparator toolStripSeparator1;

		private DataGridViewTextBoxColumn settingColumn;
		private DataGridViewTextBoxColumn valueColumn;

		/// <summary>
		/// The name captured when editing begins, compared with the name when editing ends so that
		/// renames can be detected.
		/// </summary>
		private string latestEditedSetting = string.Empty;

		/// <summary>
		/// Initializes a new instance of the <see cref="ConnectionSettingsControl"/> class.
		/// </summary>
		public ConnectionSettingsControl()
		{
			this.InitializeComponent();

			// This runs after InitializeComponent because it subscribes to dataGridView, which
			// must exist first.
			this.InitEventHandlers();
		}

		/// <summary>
		/// Triggers whenever the user input is changed and validates the user input.
		/// </summary>
		public event InputValidationEventHandler InputValidation;

		/// <summary>
		/// Triggers when editing setting begins.
		/// </summary>
		public event SettingEventHandler SettingBeginEdit;

		/// <summary>
		/// Triggers when editing setting ends.
		/// </summary>
		public event SettingEventHandler SettingEndEdit;

		/// <summary>
		/// Triggers when rows are removed in the data grid view.
		/// </summary>
		public event SettingsEventHandler SettingsRemoved;

		/// <summary>
		/// Triggers when rows are cleared in the data grid view.
		/// </summary>
		public event SettingsEventHandler SettingsCleared;

		/// <summary>
		/// Triggers when a setting value is added or when a setting value is changed.
		/// </summary>
		public event SettingChangedEventHandler SettingChanged;

		/// <summary>
		/// Triggers when the setting column cell changes.
		/// </summary>
		public event DataGridViewCellEventHandler SettingCellChanged;

		/// <summary>
		/// Raised together with SettingChanged when a name edit changes the name.
		/// </summary>
		public event Action<object, DataGridViewRow> SettingOnRowChanged;

		/// <summary>
		/// Raised before a user deletion proceeds, and only for optional rows.
		/// </summary>
		public event Action<object, DataGridViewRow> RemovingRow;

		/// <summary>
		/// Whether to show check-boxes next to the settings.
		/// </summary>
		public bool ShowCheckBoxes
		{
			// Check boxes count as shown exactly while their column is in the grid.
			get => this.dataGridView.Columns.Contains(this.settingCheckBoxColumn);
			set
			{
				if (value)
				{
					// Setting true repeatedly adds another column each time and replaces the
					// field.
					this.settingCheckBoxColumn = new SettingCheckBoxColumn();
					this.dataGridView.Columns.Add(this.settingCheckBoxColumn);
					this.settingCheckBoxColumn.Width = this.settingCheckBoxColumn.MinimumWidth;
				}
				else if (this.ShowCheckBoxes)
				{
					// Disposing the column is the only step taken here when the check boxes are
					// turned off.
					this.settingCheckBoxColumn.Dispose();
				}
			}
		}

		/// <summary>
		/// Whether the user input is valid or not.
		/// </summary>
		public bool IsValid { get; private set; }

		public IEnumerable<string> RequiredSettings
		{ 
			get => new HashSet<string>(requiredSettingNames);
			set
			{
				if (value == null) return;

				requiredSettingNames.Clear();
				foreach(var setting in value)
				{
					// Names are stored upper-invariant so that the lookups in validation ignore
					// case. A null entry is stored as null.
					requiredSettingNames.Add(setting?.ToUpperInvariant());
				}

				// Replaces every row with the required names, each with an empty value, so earlier
				// values are lost. A null collection leaves everything unchanged.
				this.ConnectionSettings = value.ToDictionary(setting => setting, _ => string.Empty);

				// Required names cannot be edited, only their values.
				foreach (var row in this.AllButNewEntryRow)
				{
					row.Cells[SettingNameColumnIndex].ReadOnly = true;
				}
			}
		}

		/// <summary>
		/// Gets or sets the setting names that are forbidden to be defined by the user.
		/// </summary>
		public IEnumerable<string> ForbiddenSettings
		{
			get => new HashSet<string>(this.forbiddenSettingNames);
			set
			{
				this.forbiddenSettingNames.Clear();
				this.AddForbiddenSettings(value);
			}
		}

		/// <summary>
		/// Gets or sets the setting names that are allowed to be defined by the user.
		/// </summary>
		public IEnumerable<string> AllowedSettings
		{
			get => new HashSet<string>(this.allowedSettingNames);
			set
			{
				this.allowedSettingNames.Clear();
				foreach(var setting in value)
				{
					this.allowedSettingNames.Add(setting?.ToUpperInvariant());
				}
			}
		}

		/// <summary>
		/// Gets or sets the connection settings showed in the data grid view cell. Gets or sets the setting names and setting values 
		/// belonging to the connection string defined by the user. Formats the setting values appropriately for the actual sub-characters
		/// used in a connection string.
		/// </summary>
		public IReadOnlyDictionary<string, string> ConnectionSettings
		{
			get
			{
				var connSettings = new Dictionary<string, string>();
				foreach (var row in this.AllButNewEntryRow)
				{
					var settingName = row.Cells[SettingNameColumnIndex].FormattedValue as string;
					// Empty names are skipped, and for duplicate names the first row wins. The
					// dictionary key keeps the case as typed.
					if (settingName is { Length: > 0 } && !connSettings.ContainsKey(settingName))
					{
						var valueCell = row.Cells[SettingValueColumnIndex];
						var nameCell = row.Cells[SettingNameColumnIndex];
						var isSecretSetting = CustomConnectionSettings.SecretConnectionSettingNames.Contains(nameCell.Value);
						// Secret or hidden values are read from the cell Tag because
						// FormattedValue holds only the masking bullets.
						// DataGridViewCellFormatting fills the Tag, so this is correct only after
						// the cell has been formatted at least once.
						var cellValue = (HideSettingValues || isSecretSetting) ? valueCell.Tag : valueCell.FormattedValue;
						connSettings.Add(settingName, cellValue?.ToString() ?? string.Empty);
					}
				}

				return connSettings;
			}
			set
			{
				this.dataGridView.Rows.Clear();
				foreach (var setting in value)
				{
					this.dataGridView.Rows.Add(setting.Key, setting.Value);
				}

				// Revalidates after rebuilding, because setting new rows may change duplicate and
				// forbidden errors.
				this.DoInputValidation();
			}
		}

		/// <summary>
		/// Gets the checked settings of the control, mapping setting name to setting value.
		/// </summary>
		public IReadOnlyDictionary<string, string> CheckedSettings => this.ShowCheckBoxes ? this.settingCheckBoxColumn.CheckedSettings : new Dictionary<string, string>();

		/// <summary>
		/// Gets the unchecked settings of the control, mapping setting name to setting value.
		/// </summary>
		public IReadOnlyDictionary<string, string> UncheckedSettings => this.ShowCheckBoxes ? this.settingCheckBoxColumn.UncheckedSettings : new Dictionary<string, string>();

		/// <summary>
		/// Whether or not the user is allowed to add rows manually.
		/// </summary>
		public bool AllowUserToAddRows
		{
			get => this.dataGridView.AllowUserToAddRows;
			set => this.dataGridView.AllowUserToAddRows = value;
		}

		/// <summary>
		/// Whether or not the user is allowed to delete rows manually.
		/// </summary>
		public bool AllowUserToDeleteRows
		{ 
			get => this.dataGridView.AllowUserToDeleteRows; 
			set => this.dataGridView.AllowUserToDeleteRows = value; 
		}

		/// <summary>
		/// Whether the user is allowed to drop.
		/// </summary>
		public bool AllowDrop
		{
			get => this.dataGridView.AllowDrop;
			set => this.dataGridView.AllowDrop = value;
		}
		
		/// <summary>
		/// When true, every value is masked and read from Tag, not only the values of secret
		/// settings.
		/// </summary>
		public bool HideSettingValues { get; set; } = false;

		public IEnumerable<DataGridViewRow> AllRows
		{
			get => this.dataGridView.GetRows();
		}

		/// <summary>
		/// Excludes the new-entry row, which never holds a setting.
		/// </summary>
		public IEnumerable<DataGridViewRow> AllButNewEntryRow
		{
			get => this.dataGridView.GetAllButNewEntryRow();
		}

		/// <summary>
		/// Indexer that returns a specific cell in the data grid view with the given indices,
		/// or sets the value in that cell.
		/// </summary>
		/// <param name="columnIndex"> The column index of the cell.</param>
		/// <param name="rowIndex"> The row index of the cell.</param>
		/// <returns>The specified cell in the data grid view.</returns>
		public DataGridViewCell this[int columnIndex, int rowIndex]
		{
			get => this.dataGridView[columnIndex, rowIndex];
			set => this.dataGridView[columnIndex, rowIndex] = value;
		}

		/// <summary>
		/// Indexer that returns a specific cell in the data grid view with the given column name and row index,
		/// or sets the value in that cell.
		/// </summary>
		/// <param name="columnName"> The column name of the cell.</param>
		/// <param name="rowIndex"> The row index of the cell.</param>
		/// <returns>The specified cell in the data grid view.</returns>
		public DataGridViewCell this[string columnName, int rowIndex]
		{
			get => this.dataGridView.Rows[rowIndex].Cells[columnName];
			set => this.dataGridView.Rows[rowIndex].Cells[columnName] = value;
		}

		/// <summary>
		/// Sets the setting value of the given setting name.
		/// </summary>
		/// <param name="settingName">The name of the setting.</param>
		/// <param name="settingValue">The value of the setting.</param>
		/// <exception cref="ArgumentException">Thrown if the setting name does not exist in the control.</exception>
		public void SetSettingValue(string settingName, string settingValue)
		{
			// A missing row and a non-text value cell both lead to the ArgumentException.
			if (this.GetSettingRow(settingName)?.Cells[SettingValueColumnIndex] is DataGridViewTextBoxCell cell)
			{
				cell.Value = settingValue;
				this.DoInputValidation();
			}
			else
			{
				throw new ArgumentException("The setting name does not exist in the control!");
			}
		}

		/// <summary>
		/// Sets the value of the data grid view check box in the specified row of the given setting name.
		/// </summary>
		/// <param name="settingName">The name of the setting.</param>
		/// <param name="isChecked">Whether it should be checked or not.</param>
		/// <exception cref="InvalidOperationException">Thrown if the data grid view check box is not shown.</exception> 
		/// <exception cref="ArgumentException">Thrown if the setting name does not exist in the control.</exception>
		public void SetSettingChecked(string settingName, bool isChecked)
		{
			if (!this.ShowCheckBoxes)
			{
				throw new InvalidOperationException("Check boxes are not shown and their values cannot be set.");
			}

			// The check box column is added after the value column, so it is expected at index 2.
			if (this.GetSettingRow(settingName)?.Cells[SettingValueColumnIndex + 1] is DataGridViewCheckBoxCell checkBoxCell)
			{
				checkBoxCell.Value = isChecked;
				return;
			}

			throw new ArgumentException("The setting name does not exist in the control!");
		}

		/// <summary>
		/// Adds a new row to the data grid view with the given setting name and value.
		/// </summary>
		/// <param name="settingName">The name of the setting.</param>
		/// <param name="settingValue">The value of the setting.</param>
		/// <param name="isRequired">Whether the setting is required or not.</param>
		public void AddRow(string settingName, string settingValue, bool isRequired = false, bool isChecked = false)
		{
			var row = new DataGridViewRow();
			var nameCell = new DataGridViewTextBoxCell { Value = settingName };
			row.Cells.AddRange(nameCell, new DataGridViewTextBoxCell { Value = settingValue });
			nameCell.ReadOnly = isRequired;

			if (this.ShowCheckBoxes)
			{
				// The check box cell is added only when the column exists, which keeps the cell
				// count equal to the column count.
				row.Cells.Add(new DataGridViewCheckBoxCell { Value = isChecked });
			}

			this.dataGridView.Rows.Add(row);
			this.DoInputValidation();
		}

		/// <summary>
		/// Adds the given setting name to the forbidden settings.
		/// </summary>
		/// <param name="setting">Setting name to be forbidden.</param>
		public void AddForbiddenSetting(string setting)
		{
			this.forbiddenSettingNames.Add(setting?.ToUpperInvariant());
			this.DoInputValidation();
		}

		/// <summary>
		/// Adds the given setting names to the forbidden settings.
		/// </summary>
		/// <param name="settings">Setting names to be forbidden.</param>
		public void AddForbiddenSettings(IEnumerable<string> settings)
		{
			foreach (var setting in settings)
			{
				this.forbiddenSettingNames.Add(setting?.ToUpperInvariant());
			}
			this.DoInputValidation();
		}

		/// <summary>
		/// Removes the given setting from the forbidden settings.
		/// </summary>
		/// <param name="setting">Setting name to be no longer forbidden.</param>
		public void RemoveForbiddenSetting(string setting)
		{
			this.forbiddenSettingNames.Remove(setting?.ToUpperInvariant());
			this.DoInputValidation();
		}

		/// <summary>
		/// Removes the given settings from the forbidden settings.
		/// </summary>
		/// <param name="settings">Setting names to be no longer forbidden.</param>
		public void RemoveForbiddenSettings(IEnumerable<string> settings)
		{
			foreach (var setting in settings)
			{
				this.forbiddenSettingNames.Remove(setting?.ToUpperInvariant());
			}

			this.DoInputValidation();
		}

		public void AddSettingExistenceInjector(Func<string, bool> injector)
		{
			this.settingExistenceInjectors.Add(injector);
		}

		public void RemoveSettingExistenceInjector(Func<string, bool> injector)
		{
			this.settingExistenceInjectors.Remove(injector);
		}

		/// <summary>
		/// Gets whether the default connection settings contains the given connection setting or not.
		/// </summary>
		/// <param name="setting">The connection setting name.</param>
		/// <returns>True, if the given connection setting exists in the default connection settings.</returns>
		public bool ContainsSetting(string setting)
		{
			// The comparison ignores case in both directions. It reads the settings the user has
			// entered, including values taken from Tag.
			return this.ConnectionSettings.Keys.Select(p => p.ToUpperInvariant()).Contains(setting.ToUpperInvariant());
		}

		/// <summary>
		/// Tries to get the setting name and value from the given row index.
		/// </summary>
		/// <param name="rowIndex">The index of the row to retrieve the setting from.</param>
		/// <param name="settingName">The setting name, or <c>null</c> if the setting cannot be retrieved.</param>
		/// <param name="settingValue">The setting value, or <c>null</c> if the setting cannot be retrieved.</param>
		/// <returns><c>true</c> if the setting can be retrieved from the given row. <c>false</c> otherwise.</returns>
		public bool TryGetSetting(int rowIndex, out string settingName, out string settingValue)
		{
			// The new-entry row is outside the valid range, so it is never reported as a setting.
			if (0 <= rowIndex && rowIndex < this.GetSettingRowCount())
			{
				var row = this.dataGridView.Rows[rowIndex];
				settingName = row.Cells[SettingNameColumnIndex].FormattedValue as string;
				settingValue = row.Cells[SettingValueColumnIndex].FormattedValue as string;
				return true;
			}

			settingName = null;
			settingValue = null;
			return false;
		}

		private DataGridViewRow GetSettingRow(string settingName)
		{
			foreach (var row in this.AllButNewEntryRow)
			{
				// The cast assumes the name cell holds a string. Matching ignores case in the
				// current culture, and the first matching row wins.
				if (((string)row.Cells[SettingNameColumnIndex].Value).Equals(settingName, StringComparison.CurrentCultureIgnoreCase))
				{
					return row;
				}
			}

			return null;
		}

		private int GetSettingRowCount()
		{
			// When users may add rows, the grid keeps one extra empty new-entry row, which is not
			// a setting.
			return this.AllowUserToAddRows ? this.dataGridView.RowCount - 1 : this.dataGridView.RowCount;
		}

		/// <summary>
		/// Gets whether all the settings in the grid view can be cleared or not.
		/// </summary>
		/// <returns>True, if all the settings in the grid view can be cleared.</returns>
		private bool CanAllRowsBeCleared()
		{
			// GetRange drops the trailing new-entry row when users may add rows.
			var settingRows = this.dataGridView.Rows.Cast<DataGridViewRow>().ToList().GetRange(0, this.GetSettingRowCount());
			return this.AreRowsOptional(settingRows);
		}

		/// <summary>
		/// Gets whether given grid view rows can be removed or not.
		/// </summary>
		/// <param name="rows">The selected grid view rows.</param>
		/// <returns>True, if the given rows can be cleared.</returns>
		private bool AreRowsOptional(IEnumerable rows)
		{
			var dataGridViewedRows = rows.Cast<DataGridViewRow>().ToList();
			// An empty selection returns false, which disables the clear and remove menu items.
			return dataGridViewedRows.Count > 0 && dataGridViewedRows.All(this.IsRowOptional);
		}

		/// <summary>
		/// Gets whether the given setting in the row is optional or not.
		/// </summary>
		/// <param name="row">The data grid row</param>
		/// <returns>True, if the setting is optional.</returns>
		private bool IsRowOptional(DataGridViewRow row)
		{
			if (!row.IsNewRow)
			{
				var settingName = row.Cells[SettingNameColumnIndex].FormattedValue as string;
				// A required row still counts as optional when the same name appears on an earlier
				// row, so duplicate copies of a required setting can be removed or cleared. Rows
				// with a null name are optional.
				return settingName == null || !this.requiredSettingNames.Contains(settingName.ToUpperInvariant()) || this.DuplicateSettingNamesAbove(row);
			}

			// The new-entry row is never optional, so a selection that includes it disables the
			// row actions.
			return false;
		}

		private bool DuplicateSettingNamesAbove(DataGridViewRow row)
		{
			var rowSetting = row.Cells[SettingNameColumnIndex].FormattedValue as string;
			if (rowSetting is null)
			{
				return false;
			}

			var allRows = this.dataGridView.Rows;
			for (var i = 0; i < row.Index; i++)
			{
				var currentSetting = allRows[i].Cells[SettingNameColumnIndex].FormattedValue as string;
				// The match ignores case in the current culture, while validation compares
				// upper-invariant names.
				if (currentSetting is not null && rowSetting.Equals(currentSetting, StringComparison.CurrentCultureIgnoreCase))
				{
					return true;
				}
			}

			return false;
		}

		private void DataGridViewCellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
		{
			var cell = this.dataGridView[e.ColumnIndex, e.RowIndex];
			var nameCell = this.dataGridView[SettingNameColumnIndex, e.RowIndex];
			var isSecretSetting = CustomConnectionSettings.SecretConnectionSettingNames.Contains(nameCell.Value);
			if (e.ColumnIndex == SettingValueColumnIndex && (this.HideSettingValues || isSecretSetting))
			{
				// A null or empty value also clears Tag, so the ConnectionSettings getter reports
				// an empty string instead of an earlier secret.
				if (e.Value == null || ((e.Value is string value) && value.Length == 0))
				{
					cell.Tag = null;
					return;
				}

				// The real value is kept in Tag and only the display is masked. For example, "abc"
				// is shown as "●●●", one bullet per character, so the length of a secret stays
				// visible.
				cell.Tag = e.Value;
				e.Value = new string('●', e.Value.ToString().Length);
			}
		}

		private void DataGridViewEditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
		{
			var nameCell = this.dataGridView.CurrentRow?.Cells[SettingNameColumnIndex];
			// Whether a setting is secret is decided by the raw value of the name cell in the
			// current row.
			var isSecretSetting = CustomConnectionSettings.SecretConnectionSettingNames.Contains(nameCell.Value);
			if (e.Control is TextBox editControl)
			{
				if (this.dataGridView.CurrentCell?.ColumnIndex == SettingValueColumnIndex && (this.HideSettingValues || isSecretSetting))
				{
					// Secret values are masked while they are edited, not only while they are
					// displayed.
					editControl.UseSystemPasswordChar = true;
				}
				else
				{
					editControl.UseSystemPasswordChar = false;
				}
			}
		}

		private void DataGridViewCellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
		{
			// Column 0 is the name column, and only edits to names raise the begin and end events.
			if (e.ColumnIndex == 0)
			{
				this.SettingBeginEdit?.Invoke(sender, this.dataGridView[SettingNameColumnIndex, e.RowIndex].FormattedValue as string);
			}

			this.DoInputValidation();
		}

		private void DataGridViewCellEndEdit(object sender, DataGridViewCellEventArgs e)
		{
			if (e.ColumnIndex == 0)
			{
				// Names are trimmed when editing ends, so surrounding spaces never take part in
				// validation or lookups.
				this.dataGridView[e.ColumnIndex, e.RowIndex].Value = (this.dataGridView[e.ColumnIndex, e.RowIndex].Value as string)?.Trim();
				this.SettingCellChanged?.Invoke(sender, e);
				this.SettingEndEdit?.Invoke(sender, this.dataGridView[SettingNameColumnIndex, e.RowIndex].FormattedValue as string);
			}

			this.DoInputValidation();
		}

		private void DataGridViewRowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e)
		{
			// selectedSettings was last filled by DataGridViewSelectionChanged, so it reports the
			// names selected before the removal. It is cleared afterwards so stale names are not
			// reported again.
			this.SettingsRemoved?.Invoke(this, this.selectedSettings);
			this.selectedSettings.Clear();
			this.DoInputValidation();
		}

		private void PasteFromClipboardToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Clipboard text is split into lines, then on ';' into settings, then on '=' into name
			// and value. Empty pieces are dropped, so "a==b" yields name "a" with value "b", and
			// "=x" yields name "x" with an empty value. Only the first two pieces are used, so
			// "a=b=c" yields value "b".
			foreach (var line in Clipboard.GetText().Split(new[] { "\n", "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
			{
				foreach (var setting in line.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries))
				{
					var settingSplit = setting.Split(new[] { "=" }, StringSplitOptions.RemoveEmptyEntries);
					string settingName = settingSplit.Length > 0 ? settingSplit[0] : string.Empty;
					string value = settingSplit.Length > 1 ? settingSplit[1] : string.Empty;

					if (!string.IsNullOrEmpty(settingName))
					{
						// Rows.Add raises RowsAdded, and that runs validation before the name and
						// value are written.
						var rowIndex = this.dataGridView.Rows.Add();
						this.dataGridView.Rows[rowIndex].Cells[0].Value = settingName;
						this.dataGridView.Rows[rowIndex].Cells[1].Value = value;
					}
				}
			}

			this.DoInputValidation();
		}

		private void CopyToClipboardToolStripMenuItem_Click(object sender, EventArgs e)
		{
			string lineDelimiter = Environment.NewLine;
			string cellDelimiter = "=";
			var clipboard = new StringBuilder();

			foreach (DataGridViewRow dataGridViewRow in this.dataGridView.Rows)
			{
				if (!dataGridViewRow.IsNewRow)
				{
					if (dataGridViewRow.Cells[0].Value != null && dataGridViewRow.Cells[0].Value.ToString().Length > 0)
					{
						// Each row is copied as "name=value" on its own line, a form the paste
						// handler reads back. Rows with an empty name are skipped.
						clipboard.Append(dataGridViewRow.Cells[0].Value + cellDelimiter);
						clipboard.Append(dataGridViewRow.Cells[1].Value + lineDelimiter);
					}
				}
			}

			var clipboardText = clipboard.ToString();
			// An empty grid leaves the clipboard untouched.
			if (!string.IsNullOrEmpty(clipboardText))
			{
				Clipboard.SetText(clipboardText);
			}
		}

		private void ClearAllRowsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			var settings = new List<string>(this.GetSettingRowCount());
			foreach (DataGridViewRow row in this.dataGridView.Rows)
			{
				// Names are collected before the rows are cleared so that SettingsCleared can
				// report them.
				settings.Add(row.Cells[0].FormattedValue as string);
			}

			// The event fires and validation runs before the rows are removed.
			// DataGridViewRowsRemoved then validates again.
			this.OnSettingsCleared(this, settings);
			this.dataGridView.Rows.Clear();
		}

		private void ClearSelectedRowsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			var settings = new List<string>(this.dataGridView.SelectedRows.Count);
			foreach (DataGridViewRow row in this.dataGridView.SelectedRows)
			{
				settings.Add(row.Cells[0].FormattedValue as string);
				// The rows stay in place and only their contents are emptied. Validation then
				// flags them as empty names.
				row.Cells[0].Value = row.Cells[1].Value = string.Empty;
			}

			this.OnSettingsCleared(this, settings);
		}

		private void RemoveSelectedRowsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			var selectedRows = dataGridView.SelectedRows;
			for (var i = 0; i < selectedRows.Count; i++)
			{
				this.dataGridView.Rows.RemoveAt(selectedRows[i].Index);
			}
		}

		private void OnContextMenuOpening(object sender, CancelEventArgs e)
		{
			this.clearAllRowsToolStripMenuItem.Enabled = this.CanAllRowsBeCleared();
			
			var enableSelectedRowsButtons = this.AreRowsOptional(this.dataGridView.SelectedRows);
			this.clearSelectedRowsToolStripMenuItem.Enabled = enableSelectedRowsButtons;
			this.removeSelectedRowsToolStripMenuItem.Enabled = enableSelectedRowsButtons;
		}

		private void OnDataGridViewEnabledChanged(object sender, EventArgs e)
		{
			var control = this.dataGridView;
			if (control.Enabled)
			{
				control.DefaultCellStyle.BackColor = SystemColors.Window;
				control.DefaultCellStyle.ForeColor = SystemColors.ControlText;
				control.ColumnHeadersDefaultCellStyle.BackColor = SystemColors.Window;
				control.ColumnHeadersDefaultCellStyle.ForeColor = SystemColors.ControlText;
				control.ReadOnly = false;
				control.EnableHeadersVisualStyles = true;
			}
			else
			{
				control.DefaultCellStyle.BackColor = SystemColors.Control;
				control.DefaultCellStyle.ForeColor = SystemColors.GrayText;
				control.ColumnHeadersDefaultCellStyle.BackColor = SystemColors.Control;
				control.ColumnHeadersDefaultCellStyle.ForeColor = SystemColors.GrayText;
				// Clearing the current cell ends any edit that is in progress before the grid
				// turns read-only.
				control.CurrentCell = null;
				control.ReadOnly = true;
				control.EnableHeadersVisualStyles = false;
			}
		}

		private void InitEventHandlers()
		{
			this.SettingBeginEdit += (object sender, string value) =>
			{
				this.latestEditedSetting = value;
			};

			this.SettingEndEdit += (object sender, string value) =>
			{
				// SettingChanged fires only when the name differs ordinally from the value at the
				// start of the edit. A null starting name always counts as a change.
				if (this.latestEditedSetting == null || !this.latestEditedSetting.Equals(value, StringComparison.Ordinal))
				{
					this.SettingChanged?.Invoke(sender, this.latestEditedSetting, value);
					// OwningRow is passed only when the sender is a cell. Otherwise the handlers
					// receive null.
					this.SettingOnRowChanged?.Invoke(sender, (sender as DataGridViewCell)?.OwningRow);
				}
			};

			this.dataGridView.CellFormatting += this.DataGridViewCellFormatting;
			this.dataGridView.EditingControlShowing += this.DataGridViewEditingControlShowing;
		}

		private void OnSettingsCleared(object sender, IEnumerable<string> settings)
		{
			this.SettingsCleared?.Invoke(sender, settings);
			this.DoInputValidation();
		}

		private void DataGridViewUserDeletingRow(object sender, DataGridViewRowCancelEventArgs e)
		{
			// Deleting a required row is cancelled, and RemovingRow is raised only for deletions
			// that go ahead.
			e.Cancel = !this.IsRowOptional(e.Row);
			if(!e.Cancel) this.RemovingRow?.Invoke(this, e.Row);
		}

		private void DataGridViewVisibleChanged(object sender, EventArgs e)
		{
			this.DoInputValidation();
		}

		private void DataGridViewSelectionChanged(object sender, EventArgs e)
		{
			this.selectedSettings.Clear();
			var selectedCells = this.dataGridView.SelectedCells;
			for (var i = 0; i < selectedCells.Count; i++)
			{
				if (selectedCells[i].ColumnIndex == SettingNameColumnIndex)
				{
					var setting = selectedCells[i].FormattedValue as string;
					if (setting != null)
					{
						this.selectedSettings.Add(setting);
					}
				}
			}
		}

		private void DataGridViewRowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
		{
			this.DoInputValidation();
		}

		private bool SettingExistsExternally(string settingName)
		{
			// A name exists externally when any injector returns true. With no injectors, nothing
			// is external.
			return this.settingExistenceInjectors.Count > 0 && this.settingExistenceInjectors.Any(injector => injector.Invoke(settingName));
		}

		private void DoInputValidation()
		{
			// The result stays true only if no row produced a warning. The new-entry row is never
			// checked.
			bool isValid = true;

			var checkedSetting = new Dictionary<string, int>();
			for (var rowIndex = 0; rowIndex < this.dataGridView.RowCount; rowIndex++)
			{
				var currentRow = this.dataGridView.Rows[rowIndex];
				if (currentRow.IsNewRow)
				{
					continue;
				}

				var nameCell = this.dataGridView[SettingNameColumnIndex, rowIndex];
				var valueCell = this.dataGridView[SettingValueColumnIndex, rowIndex];
				// Names are upper-cased before every check, so "Host" and "HOST" count as the same
				// setting and as duplicates. A null name is treated as empty.
				var currentSetting = (nameCell.FormattedValue as string ?? string.Empty).ToUpperInvariant();

				// Errors on value cells are always reset, because only name cells carry validation
				// errors.
				valueCell.ErrorText = string.Empty;

				if (currentSetting.Length == 0)
				{
					SetValidationText(nameCell, string.Format(CultureInfo.CurrentCulture, Resources.EmptyConnectionSettingName));
				}
				else if (this.forbiddenSettingNames.Contains(currentSetting) || !this.allowedSettingNames.Contains(currentSetting))
				{
					SetValidationText(nameCell, string.Format(CultureInfo.CurrentCulture, Resources.ForbiddenConnectionSetting, currentSetting));
				}
				else if (this.SettingExistsExternally(currentSetting))
				{
					SetValidationText(nameCell, string.Format(CultureInfo.CurrentCulture, Resources.SettingExistsInOtherControl, currentSetting));
				}
				else
				{
					// The first row with a given name is remembered by its index, and any stale
					// error from an earlier pass is cleared.
					if (!checkedSetting.TryGetValue(currentSetting, out int seenIndex))
					{
						checkedSetting[currentSetting] = rowIndex;
						if (nameCell.ErrorText.Length > 0)
						{
							nameCell.ErrorText = string.Empty;
						}
					}
					else
					{ // Duplicate - ensure error on this and seen row!
						var warningMessage = string.Format(CultureInfo.CurrentCulture, Resources.MultipleDefinitionSetting, currentSetting);
						SetValidationText(nameCell, warningMessage);

						// A non-negative index means this is the first duplicate found for the
						// name, so the earlier row must now be flagged as well.
						if (seenIndex >= 0)
						{ // Handle duplicate by setting validation failure
							this.dataGridView[SettingNameColumnIndex, seenIndex].ErrorText = warningMessage;
							// Storing -1 records that the first occurrence already carries the
							// duplicate error. A third or later duplicate then flags only its own
							// row and does not write to the first row again.
							checkedSetting[currentSetting] = -1; //-1 indicates error already set
						}
					}
				}
			}
			this.IsValid = isValid;
			this.InputValidation?.Invoke(this, isValid);

			void SetValidationText(DataGridViewCell cell, string warningMessage, bool isSettingValid = false)
			{
				// ErrorText is assigned only when it changes, which avoids redundant updates of
				// the cell.
				if (!warningMessage.Equals(cell.ErrorText, StringComparison.Ordinal))
				{
					cell.ErrorText = warningMessage;
				}
				// isSettingValid defaults to false, so any warning makes the whole input invalid.
				isValid &= isSettingValid;
			}
		}

		/// <inheritdoc/>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The check box column may not belong to the grid, so it is disposed here
				// explicitly.
				this.settingCheckBoxColumn?.Dispose();
				this.components?.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConnectionSettingsControl));
			this.dataGridView = new System.Windows.Forms.DataGridView();
			this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.pasteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.clearAllRowsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.clearSelectedRowsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.removeSelectedRowsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.settingColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.valueColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();
			this.contextMenuStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// dataGridView
			// 
			this.dataGridView.AllowUserToResizeRows = false;
			this.dataGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
			this.dataGridView.BackgroundColor = System.Drawing.SystemColors.Window;
			this.dataGridView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.dataGridView.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.Raised;
			this.dataGridView.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
			this.dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
			this.dataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.settingColumn,
            this.valueColumn});
			this.dataGridView.ContextMenuStrip = this.contextMenuStrip;
			resources.ApplyResources(this.dataGridView, "dataGridView");
			this.dataGridView.Name = "dataGridView";
			this.dataGridView.RowTemplate.Height = 24;
			this.dataGridView.StandardTab = true;
			this.dataGridView.CellBeginEdit += new System.Windows.Forms.DataGridViewCellCancelEventHandler(this.DataGridViewCellBeginEdit);
			this.dataGridView.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.DataGridViewCellEndEdit);
			this.dataGridView.RowsAdded += new System.Windows.Forms.DataGridViewRowsAddedEventHandler(this.DataGridViewRowsAdded);
			this.dataGridView.RowsRemoved += new System.Windows.Forms.DataGridViewRowsRemovedEventHandler(this.DataGridViewRowsRemoved);
			this.dataGridView.SelectionChanged += new System.EventHandler(this.DataGridViewSelectionChanged);
			this.dataGridView.UserDeletingRow += new System.Windows.Forms.DataGridViewRowCancelEventHandler(this.DataGridViewUserDeletingRow);
			this.dataGridView.EnabledChanged += new System.EventHandler(this.OnDataGridViewEnabledChanged);
			this.dataGridView.VisibleChanged += new System.EventHandler(this.DataGridViewVisibleChanged);
			// 
			// contextMenuStrip
			// 
			this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.copyToolStripMenuItem,
            this.pasteToolStripMenuItem,
            this.toolStripSeparator1,
            this.clearAllRowsToolStripMenuItem,
            this.clearSelectedRowsToolStripMenuItem,
            this.removeSelectedRowsToolStripMenuItem});
			this.contextMenuStrip.Name = "contextMenuStrip";
			resources.ApplyResources(this.contextMenuStrip, "contextMenuStrip");
			this.contextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.OnContextMenuOpening);
			// 
			// copyToolStripMenuItem
			// 
			this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
			resources.ApplyResources(this.copyToolStripMenuItem, "copyToolStripMenuItem");
			this.copyToolStripMenuItem.Click += new System.EventHandler(this.CopyToClipboardToolStripMenuItem_Click);
			// 
			// pasteToolStripMenuItem
			// 
			this.pasteToolStripMenuItem.Name = "pasteToolStripMenuItem";
			resources.ApplyResources(this.pasteToolStripMenuItem, "pasteToolStripMenuItem");
			this.pasteToolStripMenuItem.Click += new System.EventHandler(this.PasteFromClipboardToolStripMenuItem_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
			// 
			// clearAllRowsToolStripMenuItem
			// 
			this.clearAllRowsToolStripMenuItem.Name = "clearAllRowsToolStripMenuItem";
			resources.ApplyResources(this.clearAllRowsToolStripMenuItem, "clearAllRowsToolStripMenuItem");
			this.clearAllRowsToolStripMenuItem.Click += new System.EventHandler(this.ClearAllRowsToolStripMenuItem_Click);
			// 
			// clearSelectedRowsToolStripMenuItem
			// 
			this.clearSelectedRowsToolStripMenuItem.Name = "clearSelectedRowsToolStripMenuItem";
			resources.ApplyResources(this.clearSelectedRowsToolStripMenuItem, "clearSelectedRowsToolStripMenuItem");
			this.clearSelectedRowsToolStripMenuItem.Click += new System.EventHandler(this.ClearSelectedRowsToolStripMenuItem_Click);
			// 
			// removeSelectedRowsToolStripMenuItem
			// 
			this.removeSelectedRowsToolStripMenuItem.Name = "removeSelectedRowsToolStripMenuItem";
			resources.ApplyResources(this.removeSelectedRowsToolStripMenuItem, "removeSelectedRowsToolStripMenuItem");
			this.removeSelectedRowsToolStripMenuItem.Click += new System.EventHandler(this.RemoveSelectedRowsToolStripMenuItem_Click);
			// 
			// settingColumn
			// 
			resources.ApplyResources(this.settingColumn, "settingColumn");
			this.settingColumn.Name = "settingColumn";
			// 
			// valueColumn
			// 
			resources.ApplyResources(this.valueColumn, "valueColumn");
			this.valueColumn.Name = "valueColumn";
			// 
			// ConnectionSettingsControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.dataGridView);
			this.Name = "ConnectionSettingsControl";
			((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
			this.contextMenuStrip.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Handles the result of validating the user input.
		/// </summary>
		/// <param name="sender">The control that validated its input.</param>
		/// <param name="isValid">Whether the user input is valid.</param>
		public delegate void InputValidationEventHandler(ConnectionSettingsControl sender, bool isValid);

		/// <summary>
		/// Handles a change of a setting.
		/// </summary>
		/// <param name="sender">Object that sent the event.</param>
		/// <param name="oldValue">The previous setting name.</param>
		/// <param name="newValue">The new setting name.</param>
		public delegate void SettingChangedEventHandler(object sender, string oldValue, string newValue);

		/// <summary>
		/// Handles an event concerning a single setting.
		/// </summary>
		/// <param name="sender">Object that sent the event.</param>
		/// <param name="value">The setting name.</param>
		public delegate void SettingEventHandler(object sender, string value);

		/// <summary>
		/// Handles an event concerning several settings.
		/// </summary>
		/// <param name="sender">Object that sent the event.</param>
		/// <param name="settings">The setting names.</param>
		public delegate void SettingsEventHandler(object sender, IEnumerable<string> settings);
	}
}
