using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Application.Visuals.SelectColumns;
using Elteno.Dxp.Data.VirtualColumns;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Framework.Utilities;

namespace Elteno.Dxp.Forms.Visuals
{
	/// <summary>
	/// A control for displaying and selecting columns from a <see cref="IDataTable"/>.
	/// </summary>
	[DoNotUseOutsideAssembly]
	sealed internal class DataViewColumnSelector : UserControl
	{
		/// <summary>
		/// This event is invoked when a the user double clicks on the control.
		/// </summary>
		public event EventHandler<EventArgs> ColumnSelectionDoubleClick;

		/// <summary>
		/// Invokes <see cref="ColumnSelectionDoubleClick"/>.
		/// </summary>
		/// <param name="e"></param>
		private void OnColumnSelectionDoubleClick(MouseEventArgs e)
		{
			// Copying the delegate to a local first means a handler unsubscribing on another
			// thread between the null check and the call cannot cause a null reference.
			EventHandler<EventArgs> temp = ColumnSelectionDoubleClick;
			if (temp != null)
			{
				temp(this, e);
			}
		}

		/// <summary>
		/// This event is invoked when the column selection changes.
		/// </summary>
		public event EventHandler<EventArgs> ColumnSelectionChanged;

		/// <summary>
		/// This event is invoked when the user performs left click.
		/// </summary>
		public event EventHandler<EventArgs> ColumnSelectionClick;

		/// <summary>
		/// Invokes <see cref="ColumnSelectionClick"/>.
		/// </summary>
		/// <param name="e"></param>
		private void OnColumnSelectionClick(MouseEventArgs e)
		{
			EventHandler<EventArgs> temp = ColumnSelectionClick;
			if (temp != null)
			{
				temp(this, e);
			}
		}

		/// <summary>
		/// Invokes <see cref="ColumnSelectionChanged"/>.
		/// </summary>
		/// <param name="e"></param>
		private void OnColumnSelectionChanged(EventArgs e)
		{
			EventHandler<EventArgs> temp = ColumnSelectionChanged;
			if( temp != null)
			{
				temp(this, e);
			}
		}

		/// <summary>
		/// This event is invoked when the user performs enter/return key action.
		/// </summary>
		public event EventHandler<EventArgs> DataGridViewReturnPressed;

		/// <summary>
		/// Invokes <see cref="DataGridViewReturnPressed"/>.
		/// </summary>
		/// <param name="e"></param>
		private void OnDataGridViewReturnPressed( EventArgs e )
		{
			EventHandler<EventArgs> temp = DataGridViewReturnPressed;
			if (temp != null)
			{
				temp(this, e);
			}
		}
		/// <summary>
		/// True when the search box holds text the user typed; false while it shows the "Type to
		/// search" hint, which must never be used as a search pattern.
		/// </summary>
		bool textSearchBoxContainsUserData;
		/// <summary>
		/// Items listed here are hidden from the view only; the underlying table is untouched.
		/// </summary>
		readonly Elteno.Dxp.Internal.Utilities.Collections.Set<DataTableItem> excludedItems = new Elteno.Dxp.Internal.Utilities.Collections.Set<DataTableItem>();
		readonly System.Collections.Generic.List<DataTableItem> additionalItemsBefore = new System.Collections.Generic.List<DataTableItem>();
		readonly System.Collections.Generic.List<DataTableItem> additionalItemsAfter = new System.Collections.Generic.List<DataTableItem>();
		string searchPattern = "";
		IDataTable dataTable;
		System.Predicate<IDataColumn> columnIncludePredicate = null;
		bool autoSelect = true;
		bool comboBoxMode;
		bool showDateParts;
		bool showHierarchies;
		bool showVirtualColumns;
		/// <summary>
		/// While true, setters store their values but skip RefreshColumnList; EndUpdate,
		/// GetSelectedItems and GetItems clear it and rebuild once.
		/// </summary>
		bool updating = false;
		/// <summary>
		/// Starts true and becomes false for good once the user resizes a column by hand, so a
		/// manual width is not overwritten on later resizes. Setting ColumnIncludePredicate turns
		/// it back on.
		/// </summary>
		bool allowAutoSizeColumns = false;
		/// <summary>
		/// Set while this control itself switches the grid to Fill mode, so the width-change events
		/// that causes are not taken as a manual resize.
		/// </summary>
		bool isAutoSizing = false;

		IEnumerable<VirtualColumn> virtualColumns;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
		private System.Windows.Forms.DataGridView dataGridView;
		private System.Windows.Forms.TextBox searchTextBox;
		private System.Windows.Forms.Timer searchTimer;
		private System.Windows.Forms.DataGridViewTextBoxColumn name;

		/// <summary>
		/// Creates a new <see cref="DataViewColumnSelector"/> instance.
		/// </summary>
		public DataViewColumnSelector()
		{
			InitializeComponent();

			VisibleChanged += OnDataGridViewResize;

			dataGridView.SelectionChanged += dataGridView_SelectedIndexChanged;

			// Row height follows the current font scaling. For example, an auto-scale height of 13
			// gives ceiling(13 * 1.23) = ceiling(15.99) = 16 pixels.
			dataGridView.RowTemplate.Height = (int)(Math.Ceiling(CurrentAutoScaleDimensions.Height * 1.23));
			
			// The search debounce delay uses the system menu delay but never goes below 100 ms, so
			// a refresh does not run on every keystroke.
			searchTimer.Interval = Math.Max(100, System.Windows.Forms.SystemInformation.MenuShowDelay);

			// Shows the hint text at startup unless the search box already has focus.
			SetSearchText(searchTextBox.ContainsFocus);

			dataGridView.ShowCellToolTips = true;
			Dictionary<string, string> properties = new Dictionary<string, string>(1);
			properties.Add("Name", "Column Names");
			// Must be set before SetColumnProperties, because the refresh it triggers is what
			// sizes the initial column to fill the width.
			allowAutoSizeColumns = true;
			SetColumnProperties(properties);
		}

		/// <summary>
		/// Gets or sets the value if this control should not display selection, as its main use is to select from a combo box.
		/// </summary>
		/// <remarks>
		/// If control is in comboBoxMode it does not display selection but gives back the correct selection through
		/// <see cref="GetColumnSelection"/>.
		/// </remarks>
		public bool ComboBoxMode
		{
			get { return comboBoxMode; }
			set { comboBoxMode = value; }
		}
        
		/// <summary>
		/// Gets or sets the datatable from which the columns will be read.
		/// </summary>
		public IDataTable DataTable
		{
			get { return dataTable; }

			set
			{
				// Assigning the same table again does not rebuild the list.
				if (dataTable == value) return;
				dataTable = value;
                
				// Assigning null leaves the existing rows in place until the next refresh.
				if (dataTable != null && !updating)
				{
					RefreshColumnList();					
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to show the search box or not.
		/// </summary>
		public bool ShowSearchBox
		{
			get
			{
				return searchTextBox.Visible;
			}
			set
			{
				searchTextBox.Visible = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to show Date Parts columns or not.
		/// </summary>
		public bool ShowDateParts
		{
			get
			{
				return showDateParts;
			}

			set
			{
				showDateParts = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to show Time Hierarchy columns or not.
		/// </summary>
		public bool ShowHierarchies
		{
			get
			{
				return showHierarchies;
			}

			set
			{
				showHierarchies = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to show virtual columns or not.
		/// </summary>
		internal bool ShowVirtualColumns
		{
			get
			{
				return this.showVirtualColumns;
			}
			set
			{
				this.showVirtualColumns = value;
			}
		}

		/// <summary>
		/// Gets or sets a list of available virtual columns.
		/// </summary>
		internal IEnumerable<VirtualColumn> VirtualColumns
		{
			get
			{
				return this.virtualColumns;
			}
			set
			{
				this.virtualColumns = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to show the columns names header or not.
		/// </summary>
		public bool ShowHeader
		{
			get
			{
				return dataGridView.ColumnHeadersVisible;
			}
			set
			{
				dataGridView.ColumnHeadersVisible = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating wheter multiple selection is enabled or not.
		/// </summary>
		public bool MultipleSelection
		{
			get
			{
				return dataGridView.MultiSelect;
			}
			set
			{
				dataGridView.MultiSelect = value;
			}
		}

		/// <summary>
		/// Gets a value indicating whether a column has been selected.
		/// </summary>
		public bool HasSelection
		{
			get
			{
				foreach (DataGridViewRow row in dataGridView.Rows)
				{
					if (row.Selected && row.Tag != null)
						return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Gets or sets the text autocomplete box text.
		/// </summary>
		public string SearchPattern
		{
			get
			{
				return this.searchPattern;
			}
			set
			{
				// While the search box is hidden, assignments are ignored. The stored pattern
				// changes only when the search timer or leaving the box reads the text back.
				if (ShowSearchBox)
				{
					textSearchBoxContainsUserData = true;
					this.searchTextBox.ForeColor = Color.Black;
					this.searchTextBox.Text = value;
				}
			}
		}

		/// <summary>
		/// Clears the current search string.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal void ResetSearchPattern()
		{
			searchPattern = "";
			SetSearchText(false);
			dataGridView.Select();
		}

		/// <summary>
		/// Gets or sets the predicate used to include or exclude columns. If not set no filtering will be done. Provide null reference to turn filtering off.
		/// </summary>
		public System.Predicate<IDataColumn> ColumnIncludePredicate
		{
			get
			{
				return columnIncludePredicate;
			}
			set
			{
				columnIncludePredicate = value;
				if (!updating)
				{
					allowAutoSizeColumns = true;
					RefreshColumnList();
				}
			}
		}

		/// <summary>
		/// Enable automatic selection of columns for example when they are clicked.
		/// </summary>
		public bool AutoSelect
		{
			get
			{
				return autoSelect;
			}
			set
			{
				autoSelect = value;
			}
		}

		/// <summary>
		/// Starts batch update mode.
		/// </summary>
		public void BeginUpdate()
		{
			this.updating = true;
		}

		/// <summary>
		/// Ends batch update mode.
		/// </summary>
		public void EndUpdate()
		{
			this.updating = false;
			RefreshColumnList();
		}

		/// <summary>
		/// Sets the filter for list of items
		/// (this will only filter out columns in the view, and will not affect the 
		/// underlying table).
		/// </summary>
		/// <param name="filterItems">The list of columns to filter out. If this list is empty
		/// no filtering will be performed.</param>
		public void SetFilter(System.Collections.Generic.IList<DataTableItem> filterItems)
		{
			// An empty list is a no-op when nothing is excluded yet. If items are currently
			// excluded, an empty list clears them.
			if (filterItems.Count > 0 || excludedItems.Count > 0)
			{
				excludedItems.Clear();
				excludedItems.AddRange(filterItems);
				if (!updating)
					RefreshColumnList();
			}
		}

		/// <summary>
		/// Clears the filters for this control (see also <see cref="SetFilter"/>).
		/// </summary>
		public void ClearFilter()
		{
			if (excludedItems.Count > 0)
			{
				excludedItems.Clear();
				if (!updating)
					RefreshColumnList();
			}
		}

		/// <summary>
		/// Sets an additional list of items to be shown before the normal data table columns.
		/// </summary>
		/// <param name="items"></param>
		public void SetAdditionalItemsBefore(System.Collections.Generic.IList<DataTableItem> items)
		{
			additionalItemsBefore.Clear();
			additionalItemsBefore.AddRange(items);
			if (!updating)
				RefreshColumnList();
		}

		/// <summary>
		/// Sets an additional list of items to be shown after the normal data table columns.
		/// </summary>
		/// <param name="items"></param>
		public void SetAdditionalItemsAfter(System.Collections.Generic.IList<DataTableItem> items)
		{
			additionalItemsAfter.Clear();
			additionalItemsAfter.AddRange(items);
			if (!updating)
				RefreshColumnList();
		}

		/// <summary>
		/// Get the current column selection
		/// </summary>
		/// <returns>Returns a list of strings representing the selected columns.</returns>
		/// <remarks>
		/// The strings returned may contain quoted names, if the name of the selected column requires quotes when used in
		/// expressions.
		/// </remarks>
		public System.Collections.Generic.IList<string> GetColumnSelection()
		{
			System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
			foreach (DataGridViewRow row in dataGridView.Rows)
			{
				if(row.Selected)
				{
					DataTableItem item = row.Tag as DataTableItem;
					if(item != null)
					{
						list.Add(item.ToString(true));
					}
				}
			}
			return list.AsReadOnly();
		}

		/// <summary>
		/// Get a list of the currently selected columns.
		/// </summary>
		/// <returns>Returns a list of the currently selected columns.</returns>
		public System.Collections.Generic.IList<DataTableItem> GetSelectedItems()
		{
			// Pending batch changes are applied first so the selection reflects the current
			// settings. This also ends update mode without a matching EndUpdate call.
			if(updating)
			{
				updating = false;
				RefreshColumnList();
			}
			System.Collections.Generic.List<DataTableItem> res = new System.Collections.Generic.List<DataTableItem>();
			foreach(DataGridViewRow row in dataGridView.Rows)
			{
				if(row.Selected)
				{
					// Rows without a DataTableItem tag add null entries, unlike
					// GetColumnSelection, which skips them.
					res.Add(row.Tag as DataTableItem);
				}
			}
			return res.AsReadOnly();
		}
		
		/// <summary>
		/// Gets the current list of items.
		/// </summary>
		/// <returns>Returns a list of the currently visible items.</returns>
		public System.Collections.Generic.IList<DataTableItem> GetItems()
		{
			if(updating)
			{
				updating = false;
				RefreshColumnList();
			}
			System.Collections.Generic.List<DataTableItem> res = new System.Collections.Generic.List<DataTableItem>();
			foreach(DataGridViewRow row in dataGridView.Rows)
			{
				res.Add(row.Tag as DataTableItem);
			}
			return res.AsReadOnly();
		}

		/// <summary>
		/// Gets the number of rows in dataview.
		/// </summary>
		public int ColumnCount
		{
			get
			{
				return dataGridView.RowCount;
			}
		}

		/// <summary>
		/// Clears the current selection.
		/// </summary>
		public void ClearSelection()
		{
			dataGridView.ClearSelection();
		}

		/// <summary>
		/// Selects the column with the provided index.
		/// </summary>
		/// <param name="index"></param>
		public void Select(int index)
		{
			// Only the upper bound is checked; a negative index throws.
			if (index < ColumnCount)
			{
				dataGridView.Rows[index].Selected = true;
			}
		}

		/// <summary>
		/// Selects the columns at the provided indices.
		/// </summary>
		/// <param name="indeces"></param>
		public void Select(System.Collections.Generic.IList<int> indeces)
		{
			if (MultipleSelection)
			{
				foreach (int index in indeces)
				{
					Select(index);
				}
			}
			else
			{
				// In single-select mode only the first index is used. An empty list throws.
				Select(indeces[0]);
			}
		}

		/// <summary>
		/// Selects the column with the given name.
		/// </summary>
		/// <param name="columnName"></param>
		public void Select(string columnName)
		{
			foreach (DataGridViewRow row in dataGridView.Rows)
			{
				// Compares against the displayed text. Time hierarchy rows carry leading spaces,
				// and quoted names include their quotes, so the name must match that text exactly.
				if (row.Cells[0].Value.ToString() == columnName)
				{
					row.Selected = true;
					break;
				}
			}
		}

		/// <summary>
		/// Provides function to override 
		/// </summary>
		/// <param name="propertyDictionary"></param>
		public void SetColumnProperties(Dictionary<string, string> propertyDictionary)
		{
			// Replaces every grid column; the dictionary keys become the column names used to look
			// up column metadata properties, and the values become the header texts.
			dataGridView.Columns.Clear();
			foreach(string name in propertyDictionary.Keys)
			{
				dataGridView.Columns.Add(name, propertyDictionary[name]);
			}
			if (!updating)
				RefreshColumnList();
		}

		/// <summary>
		/// Performs search.
		/// </summary>
		/// <param name="pattern">Pattern to be searched.</param>
		void DoInteractiveSearch(string pattern)
		{
			try
			{
				// Running the same pattern again is skipped, so repeated timer ticks with
				// unchanged text cost nothing.
				if (searchPattern != pattern)
				{
					Cursor.Current = Cursors.WaitCursor;
					searchPattern = pattern;					
					if (!updating)
					{
						RefreshColumnList();
						// After a search the first match is selected if nothing is, so Enter and
						// the selection events have a row to act on.
						if (dataGridView.Rows.Count > 0 && dataGridView.SelectedRows.Count == 0)
							dataGridView.Rows[0].Selected = true;
					}
				}
			}
			finally
			{
				// Restores the cursor to this control's own cursor rather than to the previous
				// Cursor.Current value.
				Cursor.Current = Cursor;
			}
		}

		void SetSearchText(bool hasFocus)
		{
			// Handles the "Type to search" text
			if (searchPattern.Length == 0 && !hasFocus)
			{
				textSearchBoxContainsUserData = false;
				searchTextBox.Text = Elteno.Dxp.Forms.Properties.Resources.TypeToSearch;
				searchTextBox.ForeColor = GlobalColors.Frame.ToColor();
			}
			else
			{
				textSearchBoxContainsUserData = true;
				searchTextBox.Text = searchPattern;
				searchTextBox.ForeColor = Color.Black;
			}          
		}

		void RetrieveSearchText()
		{
			if (textSearchBoxContainsUserData)
			{
				DoInteractiveSearch(searchTextBox.Text);
			}
		}

		bool dataInDataView()
		{
			if (dataTable == null)
			{
				return false;
			}
			if (dataTable.ColumnCount < 1)
			{
				return false;
			}
			return true;
		}

		bool dataInGridView()
		{
			if (dataGridView.Columns.Count < 1)
			{
				return false;
			}
			if (dataGridView.Rows.Count < 1)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// This refreshes the listbox with new data.
		/// </summary>
		void RefreshColumnList()
		{
			// Detached while rows are rebuilt so that clearing and filling the grid does not raise
			// ColumnSelectionChanged once per row; it is reattached at the end.
			dataGridView.SelectionChanged -= dataGridView_SelectedIndexChanged;

			List<DataTableItem> items = new List<DataTableItem>();
			try
			{
				if (dataTable != null)
				{
					items = new System.Collections.Generic.List<DataTableItem>(SelectColumnsAdapter.GetAvailableColumns(searchPattern, dataTable,
						columnIncludePredicate, additionalItemsBefore, additionalItemsAfter,
						excludedItems, this.virtualColumns, this.showVirtualColumns, showDateParts, showHierarchies ));
				}
			}
			catch (ArgumentException)
			{ //search pattern throws, this is not an error.
			  // UI should be updated such that no error is caused if a user types something into control.
			}

			using (Timing.BeginBlock("RefreshColumnList"))
			{
				// When the table is null or has no columns, the grid is emptied even if additional
				// before or after items exist.
				if (dataInDataView())
				{ //handle enough data
					// The first visible cell is saved and restored after the rebuild, so
					// refreshing does not scroll the list back to the top.
					int oldTopRow = 0;
					int oldLeftMostColumn = 0;
					bool hasOldLocation = false;
					using (Timing.BeginBlock("Clear selection"))
					{
						if (dataInGridView())
						{
							DataGridViewCell firstCell = dataGridView.FirstDisplayedCell;
							if (firstCell != null)
							{
								oldTopRow = firstCell.RowIndex;
								oldLeftMostColumn = firstCell.ColumnIndex;
								hasOldLocation = true;
							}
							dataGridView.ClearSelection();
						}
					}
					dataGridView.Rows.Clear();
					dataGridView.SuspendLayout();
					// Rows are created in one step by setting the count, then filled in by index.
					dataGridView.RowCount = items.Count;
					try
					{
						int itemsIndex = -1;
						foreach(DataTableItem item in items)
						{
							itemsIndex++;
							TimeHierarchyDataViewItem thItem = item as TimeHierarchyDataViewItem;
							string cellText; //value for the first cell (being the visible one)
							if (thItem != null)
							{
								// Time hierarchy entries are indented with six spaces and shown
								// unquoted, so they appear nested under their parent.
								cellText = "      " + thItem.ToString(false);
							}
							else
							{
								cellText = item.ToString(true);
							}
							dataGridView.Rows[itemsIndex].Cells[0].Value = cellText;
							dataGridView.Rows[itemsIndex].Cells[0].ToolTipText = cellText;
							dataGridView.Rows[itemsIndex].Tag = item;

							// Metadata cells are filled only for real table columns; other items
							// show just the first cell and leave the remaining cells empty.
							DataColumnDataTableItem column = item as DataColumnDataTableItem;
							if (column != null)
							{
								IDataColumn dataColumn = column.Column;
								//we need to set all other columns
								for (int i = 1; i < dataGridView.Rows[itemsIndex].Cells.Count; i++)
								{
									DataGridViewCell cell = dataGridView.Rows[itemsIndex].Cells[i];
									cell.Value = GetMetaDataValue(dataColumn, dataGridView.Columns[cell.ColumnIndex].Name);
								}
							}
						}
					}
					catch (ArgumentException)
					{
						// This can happen if the search string is altered; the fix is to watch the search string,
						// and clear the entire grid, on modification start.
					}
					if (dataGridView.RowCount > 0)
					{
						if (hasOldLocation)
						{
							// The saved position can lie past the end of the new, shorter list; in
							// that case it is dropped.
							if (oldLeftMostColumn < dataGridView.ColumnCount && oldTopRow < dataGridView.RowCount)
							{
								dataGridView.FirstDisplayedCell = dataGridView[oldLeftMostColumn, oldTopRow];
							}
						}
					}
					using (Timing.BeginBlock("Resume and perform layout"))
					{
						if (allowAutoSizeColumns)
						{
							isAutoSizing = true;
							dataGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
						}
						dataGridView.ResumeLayout();
						dataGridView.PerformLayout();
                        
						// Fill mode is applied for one layout pass only. Switching back to None
						// keeps the computed widths but lets the user resize columns freely
						// afterwards.
						dataGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
						isAutoSizing = false;

						// Raises ColumnSelectionChanged once for the whole rebuild, standing in
						// for the per-row events suppressed above.
						dataGridView_Click(this, EventArgs.Empty);
					}
				}
				else
				{
					dataGridView.Rows.Clear();
					dataGridView.RowCount = 0;
				}
			}

			dataGridView.SelectionChanged += dataGridView_SelectedIndexChanged;
		}

		void dataGridView_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
		{
			// In combo box mode the row under the mouse follows hover, like an open drop-down
			// list.
			if (!MultipleSelection && comboBoxMode && autoSelect)
			{
				int row = e.RowIndex;
				if (row >= 0)
				{
					dataGridView.Rows[row].Selected = true;
				}
			}
		}

		void searchTextBox_Enter(object sender, EventArgs e)
		{
			SetSearchText(true);
		}

		/// <summary>
		/// Any pending search text is applied before the hint is shown again, so an edit is not
		/// lost when focus leaves before the timer fires.
		/// </summary>
		void searchTextBox_Leave(object sender, EventArgs e)
		{
			RetrieveSearchText();
			SetSearchText(false);
		}

		void searchTextBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape)
			{
				DoInteractiveSearch(string.Empty);
				SetSearchText(searchTextBox.ContainsFocus);
				e.Handled = true;
				e.SuppressKeyPress = true;
			}

			if (e.KeyCode == Keys.Down)
			{
				if (searchTextBox.Focused)
				{
					dataGridView.Focus();
				}
			}
		}

		void searchTextBox_TextChanged(object sender, EventArgs e)
		{
			// Restarting the timer on every change debounces typing: the search runs one interval
			// after the last keystroke.
			searchTimer.Stop();
			searchTimer.Start();
			searchTimer.Enabled = true;
		}
		
		void searchTimer_Tick(object sender, EventArgs e)
		{
			searchTimer.Stop();
			searchTimer.Enabled = false;
			RetrieveSearchText();
		}

		void dataGridView_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			OnColumnSelectionDoubleClick(e);
		}

		void dataGridView_MouseClick(object sender, MouseEventArgs e)
		{
			OnColumnSelectionClick(e);
		}

		static string GetMetaDataValue(IDataColumn column, string propertyKey)
		{
			System.Text.StringBuilder value = new System.Text.StringBuilder();
			if (column.Properties.PropertyExists(propertyKey) && column.Properties.HasPropertyValue(propertyKey))
			{
				object o = column.Properties.GetProperty(propertyKey);
				System.Collections.Generic.IList<object> list = o as System.Collections.Generic.IList<object>;
				if (list != null)
				{
					bool first = true;
					int i = 0;
					foreach (object o2 in list)
					{
						if (!first)
						{
							value.Append(", ");
						}
						else
						{
							first = false;
						}
						value.Append(o2.ToString());
						i++;
						// At most four list values are shown, followed by ",..." when the list is
						// cut short. For example, [a,b,c,d,e] gives "a, b, c, d,..." (the marker
						// is added after the fourth value even if no more values follow).
						if (i > 3)
						{
							value.Append(",...");
							break;
						}
					}
				}
				else
				{
					value.Append(o.ToString());
				}
			}
			return value.ToString();
		}

		void dataGridView_SelectedIndexChanged(object sender, EventArgs e)
		{
			OnColumnSelectionChanged(e);
		}

		void dataGridView_Click(object sender, EventArgs e)
		{
			OnColumnSelectionChanged(e);
		}

		void dataGridView_KeyDown(object sender, KeyEventArgs e)
		{
			if (comboBoxMode)
			{
				if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Return)
				{
					OnDataGridViewReturnPressed(e);
					e.Handled = true;
				}
			}
			// Focus moves to the user control after every key press.
			this.Focus();
		}

		void dataGridView_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Printable keys typed in the grid are sent to the search box, so users can type to
			// search without clicking into it first. The first key replaces the hint text.
			if (!Char.IsControl(e.KeyChar))
			{
				if (textSearchBoxContainsUserData)
				{
					searchTextBox.Text += e.KeyChar.ToString();
				}
				else
				{
					textSearchBoxContainsUserData = true;
					searchTextBox.ForeColor = Color.Black;
					searchTextBox.Text = new string(e.KeyChar, 1);
				}
			}
			
			// 0x8 is Backspace: it removes the last character of the search text, but only when
			// that text is user input rather than the hint.
			if (e.KeyChar == 0x8 && textSearchBoxContainsUserData)
			{
				if (!String.IsNullOrEmpty(searchTextBox.Text))
				{
					searchTextBox.Text = searchTextBox.Text.Substring(0, searchTextBox.Text.Length - 1);
				}				
			}
			
			if (e.KeyChar == '\r' && comboBoxMode)
			{
				EventHandler<EventArgs> temp = ColumnSelectionClick;
				if (temp != null)
				{
					temp(this, EventArgs.Empty);
				}
			}
		}

		void searchTextBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r' && comboBoxMode)
			{
				EventHandler<EventArgs> temp = ColumnSelectionClick;
				if (temp != null)
				{
					temp(this, EventArgs.Empty);
				}
			}
		}

		void OnDataGridViewResize(object sender, EventArgs e)
		{
			// Resizing refits the columns only until the user sets a width by hand.
			if (allowAutoSizeColumns)
			{
				isAutoSizing = true;
				dataGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
				dataGridView.PerformLayout();
				dataGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
				isAutoSizing = false;
			}
		}

		void OnDataGridViewColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
		{
			if (!isAutoSizing)
			{
				allowAutoSizeColumns = false;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DataViewColumnSelector));
			this.searchTextBox = new System.Windows.Forms.TextBox();
			this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.dataGridView = new System.Windows.Forms.DataGridView();
			this.name = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.searchTimer = new System.Windows.Forms.Timer(this.components);
			this.tableLayoutPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();
			this.SuspendLayout();
			// 
			// searchTextBox
			// 
			resources.ApplyResources(this.searchTextBox, "searchTextBox");
			this.searchTextBox.Name = "searchTextBox";
			this.searchTextBox.TextChanged += new System.EventHandler(this.searchTextBox_TextChanged);
			this.searchTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.searchTextBox_KeyDown);
			this.searchTextBox.Leave += new System.EventHandler(this.searchTextBox_Leave);
			this.searchTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.searchTextBox_KeyPress);
			this.searchTextBox.Enter += new System.EventHandler(this.searchTextBox_Enter);
			// 
			// tableLayoutPanel
			// 
			resources.ApplyResources(this.tableLayoutPanel, "tableLayoutPanel");
			this.tableLayoutPanel.Controls.Add(this.searchTextBox, 0, 0);
			this.tableLayoutPanel.Controls.Add(this.dataGridView, 0, 1);
			this.tableLayoutPanel.Name = "tableLayoutPanel";
			// 
			// dataGridView
			// 
			this.dataGridView.AllowUserToAddRows = false;
			this.dataGridView.AllowUserToDeleteRows = false;
			this.dataGridView.AllowUserToResizeRows = false;
			resources.ApplyResources(this.dataGridView, "dataGridView");
			this.dataGridView.BackgroundColor = System.Drawing.SystemColors.Window;
			this.dataGridView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.dataGridView.CausesValidation = false;
			this.dataGridView.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
			this.dataGridView.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
			this.dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dataGridView.ColumnHeadersVisible = false;
			this.dataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
			this.name});
			this.dataGridView.Name = "dataGridView";
			this.dataGridView.ReadOnly = true;
			this.dataGridView.RowHeadersVisible = false;
			this.dataGridView.RowTemplate.Height = 16;
			this.dataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.dataGridView.StandardTab = true;
			this.dataGridView.MouseClick += new System.Windows.Forms.MouseEventHandler(this.dataGridView_MouseClick);
			this.dataGridView.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.dataGridView_MouseDoubleClick);
			this.dataGridView.CellMouseEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView_CellMouseEnter);
			this.dataGridView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.dataGridView_KeyDown);
			this.dataGridView.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.dataGridView_KeyPress);
			this.dataGridView.Click += new System.EventHandler(this.dataGridView_Click);
			this.dataGridView.ColumnWidthChanged += new System.Windows.Forms.DataGridViewColumnEventHandler(this.OnDataGridViewColumnWidthChanged);
			this.dataGridView.Resize += new System.EventHandler(this.OnDataGridViewResize);
			// 
			// name
			// 
			resources.ApplyResources(this.name, "name");
			this.name.Name = "name";
			this.name.ReadOnly = true;
			// 
			// searchTimer
			// 
			this.searchTimer.Tick += new System.EventHandler(this.searchTimer_Tick);
			// 
			// DataViewColumnSelector
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tableLayoutPanel);
			this.MinimumSize = new System.Drawing.Size(110, 97);
			this.Name = "DataViewColumnSelector";
			this.tableLayoutPanel.ResumeLayout(false);
			this.tableLayoutPanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
			this.ResumeLayout(false);
		}
	}
}
