/*
 * Edits the columns of the data manager's tables in one modal dialog: a virtual-mode grid lists
 * the chosen table's visible columns, and tabs edit name, description, formatting, data
 * properties, geocoding and sort order for the selected rows. The grid holds no data itself. Row i
 * shows the column named at index i of a name cache that UpdatePropertiesGridView rebuilds from
 * the visibility map, the search pattern and the optional header sort. Each selection change
 * refreshes the selected-name cache first, then every tab. Edits join one aggregated transaction:
 * Apply and OK commit it, Cancel and closing roll it back, and a new transaction is begun after
 * each commit or rollback while the dialog stays open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.MapComponents;
using Elteno.Dxp.Application.Visuals.MapComponents.Geocoding;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Forms.Application;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Data.Formatter;
using Elteno.Dxp.Forms.Data.Ncfe;
using Elteno.Dxp.Forms.Data.Transformations.Common;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Exceptions;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;
using LicenseManager = Elteno.Dxp.Framework.License.LicenseManager;
using SortOrder = System.Windows.Forms.SortOrder;
using Elteno.Dxp.Forms.Menu;

namespace Elteno.Dxp.Forms.Data.DataProperties
{
	/// <summary>
	/// A control for managing the <see cref="DataTable"/> associated with a <see cref="DataManager"/>.
	/// Provides the ability to delete and insert columns and also set visualization properties for each
	/// <see cref="DataColumn"/>.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DataPropertiesDialog : Form
	{
		/// <summary>
		/// Column-name filter currently applied to the grid. It changes only through
		/// DoInteractiveSearch and is reset to empty when another table is chosen; an empty value
		/// with an unfocused box makes SetSearchText show the placeholder.
		/// </summary>
		private string searchPattern = string.Empty;
		/// <summary>
		/// Names of the selected rows that resolve to non-hierarchy columns of the selected table,
		/// rebuilt on every selection change. GetCurrentColumnTypesSelected compares its count with
		/// the selected row count to tell columns from hierarchies.
		/// </summary>
		private List<string> selectedColumnNamesCache = new List<string>();

		private readonly GlobalMethodRegistry methodRegistry;
		private readonly DataManager dataManager;

		/// <summary>
		/// Owns the subscription that rebuilds the grid whenever a column collection under the data
		/// manager's tables changes; it is disposed on closing, and Dispose checks for null before
		/// disposing it.
		/// </summary>
		private ExternalEventManager eventManager;
		/// <summary>
		/// Collects every edit made in the dialog. Apply and OK commit it, Cancel and closing roll
		/// it back, and after a commit or rollback while the dialog stays open a fresh one is begun
		/// so later edits still have a transaction to join.
		/// </summary>
		private AggregatedTransactionHandle aggregatedTransaction;

		/// <summary>
		/// Maps each user-visible column-level data property to whether it is shown as a grid
		/// column. Its enumeration order sets the order of the grid columns and of the visibility
		/// menu entries.
		/// </summary>
		private Dictionary<string, bool> propertyNameToVisibility;
		/// <summary>
		/// True when the search box holds typed text rather than the placeholder, so the
		/// placeholder is never used as a search pattern.
		/// </summary>
		private bool textSearchBoxContainsUserData;
		/// <summary>
		/// Maps grid row index to column name. The grid runs in virtual mode, so cell values,
		/// selection, deletion and preselection all find their column through this array, and any
		/// rename has to update the matching entry.
		/// </summary>
		private string[] propertyGridViewDataColumnCache;

		/// <summary>
		/// Grid column whose formatted values order the rows, together with its direction; a null
		/// name or SortOrder.None keeps the order FindAll returns.
		/// </summary>
		private string propertyNameToSortOn;
		private SortOrder propertySortOrder;

		/// <summary>
		/// Set while UpdateSortOrderTab sets the radio buttons, so their CheckedChanged handlers do
		/// not take the programmatic change as a user choice and write a comparer.
		/// </summary>
		private bool updatingSortOrderTab;
		/// <summary>
		/// Set during selection changes so that refreshing the tabs, which can raise the name box's
		/// TextChanged, cannot switch the Apply button on or off.
		/// </summary>
		private bool freezeApplyButtonStatus;

		/// <summary>
		/// Access keys assigned on load, reused whenever a tab switch has to give that tab's
		/// controls keys that do not clash.
		/// </summary>
		private Set<char> accessKeys;

		/// <summary>
		/// Keeps the selected column's distinct keys subscribed while sample values load; it is
		/// disposed whenever the selection changes or the dialog closes.
		/// </summary>
		private VisibilityAwareStreamingSubscriptionHandle sampleValuesSubscription;
		/// <summary>
		/// Recomputes the selected column's distinct keys when its properties or distinct keys
		/// change and pushes each result into the sample list.
		/// </summary>
		private StreamingSnapshotComputer<DataColumn, DistinctKeys> sampleValueComputer;
		private readonly BusyIndicator sampleValueBusyIndicator;

		/// <summary>
		/// The handler currently attached to the geocoding clear-all button, kept so it can be
		/// detached before a handler for the newly selected column is attached.
		/// </summary>
		private EventHandler geocodeClearAllHandler;

		/// <summary>
		/// Creates a <see cref="DataPropertiesDialog"/> for the given <paramref name="dataManager"/>.
		/// </summary>
		/// <param name="dataManager">the associated data manager</param>
		public DataPropertiesDialog(DataManager dataManager)
			: this(dataManager, null, null)
		{
		}

		/// <summary>
		/// Creates a <see cref="DataPropertiesDialog"/> for the given <paramref name="dataManager"/>
		/// </summary>
		/// <param name="dataManager">the associated data manager</param>
		/// <param name="preSelectedDataTable">the table that will be preselected when the widget is created</param>
		/// <param name="preSelectedDataColumn">the column that will be preselected when the widget is created</param>
		public DataPropertiesDialog(DataManager dataManager, DataTable preSelectedDataTable, DataColumn preSelectedDataColumn)
			: this()
		{
			Robustness.ValidateArgumentNotNull("dataManager", dataManager);
			this.dataManager = dataManager;

			// The method registry is used later to format the sampled sort values.
			methodRegistry = dataManager.Context.GetService<GlobalMethodRegistry>();

			eventManager = new ExternalEventManager();
			// The first aggregated transaction starts before any control can raise an edit, so
			// every change the user makes has a transaction to join.
			aggregatedTransaction = dataManager.BeginAggregatedTransaction(Text);
			// Rebuilds the grid whenever an item of any column collection under the tables
			// changes, which covers columns added or removed outside the dialog.
			eventManager.AddEventHandler(UpdatePropertiesGridView, Trigger.CreateSubTreeTrigger(dataManager.Tables, typeof(DataColumnCollection), DataColumnCollection.PropertyNames.Items));

			// Shows the placeholder unless the search box already has focus.
			SetSearchText(searchTextBox.ContainsFocus);
			tableComboBox.Enabled = (dataManager.Tables.Count() > 1);

			// Without the advanced license the column-properties and sort-order tabs are removed
			// and the hierarchy insert item is hidden; UpdateGeneralTab also keeps edit and freeze
			// disabled in that case.
			if (!IsAdvancedDataPropertiesAvailable())
			{
				tabControl.Controls.Remove(columnPropertiesTabPage);
				tabControl.Controls.Remove(sortOrderTabPage);
				this.insertHierarchyDataProperties.Visible = false;
			}

			// The geocoding tab is dropped when the connectivity service reports serverless mode.
			if (dataManager.Context.GetService<ConnectivityService>().Serverless)
			{
				tabControl.Controls.Remove(geocodingTabPage);
			}

			// The formatting control starts on the active table and gets every table as a source
			// for copying formatting.
			formattingCtrl.DataTable = GetActiveTable();

			foreach (DataTable tbl in GetVisibleTables())
			{
				formattingCtrl.DataTables.Add(tbl);
			}

			tableSelector.Initialize(GetVisibleTables());
			// The table selector is hidden when there is only one table to choose from.
			tableSelector.Visible = GetVisibleTables().Count() > 1;

			// In virtual mode cell values are requested through CellValueNeeded and are not stored
			// in the grid.
			propertiesGridView.VirtualMode = true;
			propertiesGridView.CellValueNeeded += propertiesGridView_CellValueNeeded;
			propertiesGridView.SelectionChanged += propertiesGridView_SelectionChanged;
			propertiesGridView.ColumnHeaderMouseClick += propertiesGridView_ColumnHeaderMouseClick;

			// TryPreSelectDataColumn reads the row-name cache, which only UpdatePropertiesGridView
			// fills, so the grid must be built for the selected table before it runs.
			tableSelector.SelectedItem = preSelectedDataTable ?? GetActiveTable();
			TryPreSelectDataColumn(preSelectedDataColumn);
			UpdateButtonsEnabledState();

			// Routes value validation in the properties control to ContentTypeValidator.
			dataPropertiesControl1.ValidatePropertyValue += ContentTypeValidator.ValidateContentType;
			formattingCtrl.DatePartFormattingEnabled = true;
		}

		/// <summary>
		/// Every table of the data manager counts as visible; the method returns the data manager's
		/// table collection itself.
		/// </summary>
		private IEnumerable<DataTable> GetVisibleTables()
		{
			return this.dataManager.Tables;
		}

		/// <summary>
		/// Builds the designer controls and a busy indicator over the sample list with a 1000 ms
		/// delay. The indicator is added to components, so Dispose releases it together with the
		/// designer components.
		/// </summary>
		private DataPropertiesDialog()
		{
			InitializeComponent();
			sampleValueBusyIndicator = new BusyIndicator();
			sampleValueBusyIndicator.InternalInitialize(sampleListBox, null, null);
			sampleValueBusyIndicator.DelayMilliseconds = 1000;
			components.Add(sampleValueBusyIndicator);
		}

		#region Interactive Search

		/// <summary>
		/// Searches only when the box holds typed text, so the placeholder is never matched against
		/// column names.
		/// </summary>
		private void RetrieveSearchText()
		{
			if (textSearchBoxContainsUserData)
			{
				DoInteractiveSearch(searchTextBox.Text);
			}
		}

		/// <summary>
		/// Rebuilds the grid only when the pattern actually changes. The finally block restores the
		/// cursor even if the rebuild throws.
		/// </summary>
		private void DoInteractiveSearch(string pattern)
		{
			try
			{
				if (searchPattern != pattern)
				{
					Cursor.Current = Cursors.WaitCursor;
					searchPattern = pattern;
					UpdatePropertiesGridView();
				}
			}
			finally
			{
				Cursor.Current = this.Cursor;
			}
		}

		#endregion

		/// <summary>
		/// Selects the grid row whose cached name matches the column and makes it the current cell.
		/// A null column, or a name that is not in the filtered list, leaves the selection as it
		/// is.
		/// </summary>
		private void TryPreSelectDataColumn(DataColumn dataColumn)
		{
			if (dataColumn == null)
			{
				return;
			}

			string dataColumnName = dataColumn.Name;

			for (int i = 0; i < propertyGridViewDataColumnCache.Length; i++)
			{
				if (dataColumnName == propertyGridViewDataColumnCache[i])
				{
					propertiesGridView.ClearSelection();
					propertiesGridView.Rows[i].Selected = true;
					propertiesGridView.CurrentCell = propertiesGridView.Rows[i].Cells[0];
					break;
				}
			}
		}

		/// <summary>
		/// Insert is offered under either license. The calculated item also needs a table that
		/// supports calculated columns, and the binned item needs a non-external table. Example:
		/// insert licensed, external table that supports calculated columns gives calculated
		/// enabled and binned disabled.
		/// </summary>
		private void UpdateButtonsEnabledState()
		{
			bool isAdvancedAvailable = IsAdvancedDataPropertiesAvailable();
			bool isInsertAvailable = IsInsertNewColumnAvailable();

			bool isExternal = this.SelectedTable.IsExternal;
			bool supportsCalculatedColumns = this.SelectedTable.Capabilites.SupportsCalculatedColumns;

			insertColumnButton.Enabled = isAdvancedAvailable || isInsertAvailable;

			if (isInsertAvailable && supportsCalculatedColumns)
			{
				this.calculatedColumnToolStripMenuItem.Enabled = true;
				this.calculatedColumnToolStripMenuItem.ShowDropDown();
			}
			else
			{
				this.calculatedColumnToolStripMenuItem.Enabled = false;
				this.calculatedColumnToolStripMenuItem.HideDropDown();
			}

			if (isInsertAvailable && !isExternal)
			{
				this.binnedColumnToolStripMenuItem.Enabled = true;
				this.binnedColumnToolStripMenuItem.ShowDropDown();
			}
			else
			{
				this.binnedColumnToolStripMenuItem.Enabled = false;
				this.binnedColumnToolStripMenuItem.HideDropDown();
			}
		}

		/// <summary>
		/// Does nothing while freezeApplyButtonStatus is set, so refreshes driven by a selection
		/// change leave the Apply state alone.
		/// </summary>
		private void SetApplyButtonEnabled(bool enabled)
		{
			if (!this.freezeApplyButtonStatus)
				applyButton.Enabled = enabled;
		}

		/// <summary>
		/// Rebuilds the grid columns from visible properties and the rows from visible table
		/// columns that match the search expression, optionally sorted by one property's formatted
		/// values. It then restores the earlier selection and horizontal scroll.
		/// </summary>
		private void UpdatePropertiesGridView()
		{
			// Save the intersection of columns already selected and columns that are still
			// selected. Empty set if nothing selected.
			Set<string> currentlySelectedDataProperties = new Set<string>();

			// Selected names are read through the old cache before it is replaced, so they have to
			// be captured first.
			foreach (DataGridViewRow row in this.propertiesGridView.SelectedRows)
			{
				string datapropertyName = this.propertyGridViewDataColumnCache[row.Index];
				currentlySelectedDataProperties.Add(datapropertyName);
			}

			// The horizontal offset is saved so that rebuilding the columns does not leave the
			// view scrolled back to the left edge.
			int offset = this.propertiesGridView.HorizontalScrollingOffset;

			// Handlers are detached while rows and columns are cleared and re-added, so they never
			// fire against a half-built grid or a cache that no longer matches the rows; they are
			// reattached at the end.
			this.propertiesGridView.SelectionChanged -= this.propertiesGridView_SelectionChanged;
			this.propertiesGridView.CellValueNeeded -= this.propertiesGridView_CellValueNeeded;

			// Remember the Width of the column groups to restore them later
			System.Collections.Generic.Dictionary<string, int> gridColWidth = new System.Collections.Generic.Dictionary<string, int>();
			// Widths are keyed by column name, which is the property name, so a property that
			// stays visible keeps its width.
			foreach (DataGridViewColumn c in this.propertiesGridView.Columns)
			{
				gridColWidth.Add(c.Name, c.Width);
			}

			this.propertiesGridView.Rows.Clear();
			this.propertiesGridView.Columns.Clear();

			// propertiesGridView is populated by calling Add then setting the new object's
			// properties.

			foreach (KeyValuePair<string, bool> entry in this.propertyNameToVisibility)
			{
				string name = entry.Key;

				if (this.propertyNameToVisibility[name])
				{
					// Columns.Add returns the index of the new column, which is used to fetch it;
					// the property name is both the column name and the header text.
					int width = this.propertiesGridView.Columns.Add(name, name);
					DataGridViewColumn column = this.propertiesGridView.Columns[width];

					// Restore Width of the column group
					int formerWidth;
					if (gridColWidth.TryGetValue(column.Name, out formerWidth))
					{
						column.Width = formerWidth;
					}

					// Programmatic sort mode stops the grid from sorting itself. A header click
					// only reaches propertiesGridView_ColumnHeaderMouseClick, and the glyph set
					// here mirrors the stored sort state.
					column.SortMode = DataGridViewColumnSortMode.Programmatic;
					if (name == this.propertyNameToSortOn)
					{
						column.HeaderCell.SortGlyphDirection = this.propertySortOrder;
					}
					else
					{
						column.HeaderCell.SortGlyphDirection = SortOrder.None;
					}
				}
			}

			// The first column stays frozen so it remains in view while scrolling horizontally.
			if (this.propertiesGridView.Columns.Count > 0)
				this.propertiesGridView.Columns[0].Frozen = true;

			DataTable dataTable = this.SelectedTable;
			// The search text becomes an expression for FindAll; invisible columns are skipped
			// even when they match.
			String expression = ExpressionParser.FixColumnSearchExpression(this.searchPattern);

			List<string> filteredColumnNames = new List<string>();
			foreach (DataColumn column in dataTable.Columns.FindAll(expression))
			{
				if (column.Visible)
				{
					filteredColumnNames.Add(column.Name);
				}
			}

			// From here on, grid row i shows the column named by entry i.
			this.propertyGridViewDataColumnCache = filteredColumnNames.ToArray();
			int numPropertyNames = this.propertyGridViewDataColumnCache.Length;

			if (numPropertyNames > 0)
			{
				// Rows.Add(n) creates n empty rows whose content is pulled through
				// CellValueNeeded.
				this.propertiesGridView.Rows.Add(numPropertyNames);
				this.propertiesGridView.ClearSelection();

				// Sorts only when the sort property is set, still in the map, currently shown, and
				// has a direction; a hidden sort property leaves the rows unsorted.
				if (!String.IsNullOrEmpty(this.propertyNameToSortOn) && this.propertyNameToVisibility.ContainsKey(this.propertyNameToSortOn) && this.propertyNameToVisibility[this.propertyNameToSortOn] && this.propertySortOrder != SortOrder.None)
				{
					// Create cache of the property values to avoid formatting them during the sort.
					string[] formattedPropertyValues = new string[numPropertyNames];

					// Each column's value for the sort property is formatted once into a parallel
					// array, and Array.Sort reorders the name cache along with it. Example: names
					// [B, A] with values [x, w], ascending, become values [w, x] and names [A, B].
					for (int i = 0; i < numPropertyNames; i++)
					{
						formattedPropertyValues[i] = FormatPropertyValue(this.propertyNameToSortOn, dataTable.Columns[this.propertyGridViewDataColumnCache[i]]);
					}

					// Sort cache and column names matching formatted values
					Array.Sort(formattedPropertyValues, this.propertyGridViewDataColumnCache, new StringSortOrderComparer(this.propertySortOrder));
				}
			}

			// Restore selection

			int selectedItemCount = currentlySelectedDataProperties.Count;

			// Nothing was previously selected
			if ((selectedItemCount == 0) && (numPropertyNames > 0))
			{
				// With no earlier selection, the first row is selected.
				this.propertiesGridView.Rows[0].Selected = true;
			}

			// The selection from before can still be used
			else if (selectedItemCount > 0)
			{
				// Rows whose names were selected before are selected again, and the view scrolls
				// to the first of them. Each found name leaves the set so the loop stops once all
				// are matched; names that dropped out of the filter stay unmatched.
				bool haveMadeRowVisible = false;

				for (int i = 0; i < numPropertyNames; i++)
				{
					string propertyName = this.propertyGridViewDataColumnCache[i];

					if (currentlySelectedDataProperties.Contains(propertyName))
					{
						this.propertiesGridView.Rows[i].Selected = true;

						if (!haveMadeRowVisible)
						{
							this.propertiesGridView.FirstDisplayedScrollingRowIndex = i;
							haveMadeRowVisible = true;
						}

						currentlySelectedDataProperties.Remove(propertyName);
					}

					// Short circuit the loop if we have found all the previously selected properties
					if (currentlySelectedDataProperties.Count == 0)
						break;
				}
			}

			if (offset > 0)
			{
				this.propertiesGridView.HorizontalScrollingOffset = offset;
			}

			// The selection handler is called directly after reattaching because the selection
			// changed while it was detached, and the tabs must reflect the restored selection.
			this.propertiesGridView.CellValueNeeded += this.propertiesGridView_CellValueNeeded;
			this.propertiesGridView.SelectionChanged += this.propertiesGridView_SelectionChanged;
			this.propertiesGridView_SelectionChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Redraws every cell of the selected rows so the grid fetches fresh values through
		/// CellValueNeeded after a property of those columns changed.
		/// </summary>
		private void UpdateSelectedRowsInGridView()
		{
			// Update the selected row content
			foreach (DataGridViewRow row in this.propertiesGridView.SelectedRows)
			{
				for (int i = 0; i < this.propertiesGridView.Columns.Count; i++)
				{
					this.propertiesGridView.UpdateCellValue(i, row.Index);
				}
			}
		}

		#region Control Events

		/// <summary>
		/// Each click moves the header through None, Ascending, Descending and back to None. Going
		/// to None clears the sort property so the rebuild keeps FindAll's order; the glyph read
		/// here is the one UpdatePropertiesGridView set from the stored state.
		/// </summary>
		private void propertiesGridView_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
		{
			DataGridViewColumn column = this.propertiesGridView.Columns[e.ColumnIndex];
			DataGridViewColumnHeaderCell cell = column.HeaderCell;

			// Switch sort orders
			SortOrder orders = SortOrder.None;

			switch (cell.SortGlyphDirection)
			{
				case SortOrder.Ascending:
					orders = SortOrder.Descending;
					break;
				case SortOrder.Descending:
					orders = SortOrder.None;
					break;
				case SortOrder.None:
					orders = SortOrder.Ascending;
					break;
			}

			this.propertyNameToSortOn = (orders == SortOrder.None) ? null : column.Name;
			propertySortOrder = orders;
			this.UpdatePropertiesGridView();
		}

		/// <summary>
		/// Looks up the column named by the row's cache entry and formats its value for the
		/// property named by the grid column. A column no longer in the selected table yields an
		/// empty cell.
		/// </summary>
		private void propertiesGridView_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
		{
			string propertyName = this.propertyGridViewDataColumnCache[e.RowIndex];

			DataColumn dataColumn;
			if (this.SelectedTable.Columns.TryGetValue(propertyName, out dataColumn))
			{
				string formattedDataPropertyName = propertiesGridView.Columns[e.ColumnIndex].Name;
				e.Value = FormatPropertyValue(formattedDataPropertyName, dataColumn);
			}
			else
			{
				e.Value = string.Empty;
			}
		}

		/// <summary>
		/// Enables delete when any rows are selected, and for external tables only when every
		/// selected column is also deletable. The selected-name cache is rebuilt before the tabs
		/// refresh because the tabs read it through GetCurrentColumnTypesSelected.
		/// </summary>
		private void propertiesGridView_SelectionChanged(object sender, EventArgs e)
		{
			this.freezeApplyButtonStatus = true;
			bool hasSelection = this.propertiesGridView.SelectedRows.Count > 0;
			if (SelectedTable.IsExternal && hasSelection)
			{
				foreach (DataGridViewRow row in this.propertiesGridView.SelectedRows)
				{
					string propertyName = this.propertyGridViewDataColumnCache[row.Index];
					hasSelection = hasSelection && this.SelectedTable.Columns[propertyName].IsDeletable;
				}
			}

			this.deleteButton.Enabled = hasSelection;

			UpdateSelectedColumnNamesCache();
			UpdateAllTabs();
			this.freezeApplyButtonStatus = false;
		}

		/// <summary>
		/// Assigns access keys once the controls exist and keeps the result so that tab switches
		/// can reuse it.
		/// </summary>
		private void DataPropertiesDialog_Load(object sender, EventArgs e)
		{
			this.accessKeys = AccessKeyHelper.HandleDuplicateAndMissingAccessKeysExceptSpecified(this);
			AccessKeyHelper.HandleDuplicateAndMissingAccessKeysForTabControl(this, accessKeys, tabControl);
		}

		/// <summary>
		/// Detaches the grid handlers and releases the formatting control, the event subscription
		/// and the sample-value streaming objects. It then rolls back whatever edits the aggregated
		/// transaction still holds.
		/// </summary>
		private void DataPropertiesDialog_FormClosing(object sender, FormClosingEventArgs e)
		{
			propertiesGridView.CellValueNeeded -= this.propertiesGridView_CellValueNeeded;
			propertiesGridView.ColumnHeaderMouseClick -= this.propertiesGridView_ColumnHeaderMouseClick;
			propertiesGridView.SelectionChanged -= this.propertiesGridView_SelectionChanged;
			this.formattingCtrl.CleanUp();

			if (eventManager != null)
			{
				eventManager.Dispose();
				eventManager = null;
			}

			if (sampleValueComputer != null)
			{
				sampleValueComputer.Dispose();
				sampleValueComputer = null;
			}

			if (sampleValuesSubscription != null)
			{
				this.sampleValuesSubscription.Dispose();
				this.sampleValuesSubscription = null;
			}

			this.aggregatedTransaction.OldRollback();
		}

		/// <summary>
		/// Flips the clicked item's check mark and its property's visibility, keyed by the item
		/// text, then rebuilds the grid so the column appears or disappears.
		/// </summary>
		private void visibilityItem_Click(object sender, EventArgs e)
		{
			ToolStripMenuItem mi = sender as ToolStripMenuItem;
			if (mi != null)
			{
				mi.Checked = !mi.Checked;
				this.propertyNameToVisibility[mi.Text] = mi.Checked;
				UpdatePropertiesGridView();
			}
		}

		/// <summary>
		/// With pending changes (Apply enabled), asks before switching tables: Yes commits, No
		/// rolls back, Cancel vetoes the switch. Yes and No both begin a new aggregated
		/// transaction. A change that is the selector reverting a cancelled switch is ignored.
		/// </summary>
		private void tableSelector_SelectedIndexChanging(object sender, CancelEventArgs e)
		{
			if (this.tableSelector.HasValueBeenRevertedByCancelation)
			{
				return;
			}

			if (applyButton.Enabled)
			{
				DialogResult result = MessageBox.Show(Localization.Format(Resources.DataPropertiesDialog_ChangeTableWarning), this.Text, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxUtilities.GetMessageBoxOptions(this));

				if (result == DialogResult.Cancel)
				{
					e.Cancel = true;
					return;
				}

				if (result == DialogResult.Yes)
				{
					this.aggregatedTransaction.OldCommit();
					this.SetApplyButtonEnabled(false);
					this.aggregatedTransaction = this.dataManager.BeginAggregatedTransaction(this.Text);
					e.Cancel = false;
				}
				else if (result == DialogResult.No)
				{
					this.aggregatedTransaction.OldRollback();
					this.SetApplyButtonEnabled(false);
					this.aggregatedTransaction = this.dataManager.BeginAggregatedTransaction(this.Text);
					e.Cancel = false;
				}
			}
		}

		/// <summary>
		/// Resets the search, then rebuilds the visibility map and menu before the grid, because
		/// the grid's columns come from that map; buttons and tabs follow for the new table.
		/// </summary>
		private void tableSelector_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (this.tableSelector.HasValueBeenRevertedByCancelation)
			{
				return;
			}

			this.searchPattern = string.Empty;
			this.SetSearchText(false);
			this.UpdateVisibleDataProperties();
			this.UpdateVisibilityMenu();
			this.UpdatePropertiesGridView();
			UpdateButtonsEnabledState();
			UpdateAllTabs();
		}

		/// <summary>
		/// Entering the box swaps the placeholder for the current pattern.
		/// </summary>
		private void searchTextBox_Enter(object sender, EventArgs e)
		{
			this.SetSearchText(true);
		}

		/// <summary>
		/// Leaving the box applies any typed text at once, then shows the placeholder again if the
		/// pattern is empty.
		/// </summary>
		private void searchTextBox_Leave(object sender, EventArgs e)
		{
			RetrieveSearchText();
			this.SetSearchText(false);
		}

		/// <summary>
		/// Each keystroke restarts the timer, so the search runs only once typing pauses for the
		/// timer's interval.
		/// </summary>
		private void searchTextBox_TextChanged(object sender, EventArgs e)
		{
			this.searchTimer.Stop();
			this.searchTimer.Start();
			this.searchTimer.Enabled = true;
		}

		/// <summary>
		/// If a calculated column depends on any selected column, the user may cancel, only hide
		/// them, or go on to delete; otherwise a plain confirmation is required. The deletion then
		/// runs with progress inside the aggregated transaction.
		/// </summary>
		private void deleteButton_Click(object sender, EventArgs e)
		{
			List<DataColumn> columnsToRemove = new List<DataColumn>();
			foreach (DataGridViewRow row in this.propertiesGridView.SelectedRows)
			{
				string propertyName = this.propertyGridViewDataColumnCache[row.Index];
				columnsToRemove.Add(this.SelectedTable.Columns[propertyName]);
			}

			// The table is captured now so the deferred delete targets the table the columns came
			// from.
			DataTable localSelectedDataTable = this.SelectedTable;

			if (this.SelectedTable.Columns.IsAnyCalculatedColumnDependentOnColumns(columnsToRemove))
			{
				using (HideDataColumnDialog dlg = new HideDataColumnDialog())
				{
					if (dlg.ShowDialog(this) == DialogResult.Cancel)
					{
						return;
					}

					// Hiding keeps the columns so dependent calculated columns still resolve; any
					// other dialog result falls through to deletion.
					if (dlg.Result == HideDataColumnDialog.HideResult.Hide)
					{
						IncludeTransaction(delegate
						{
							foreach (DataColumn dataColumn in columnsToRemove)
							{
								dataColumn.Visible = false;
							}
						});
						return;
					}
				}
			}
			else if (MessageBox.Show(Localization.Format(Resources.DataPropertiesDialog_DeleteColumnsWarning), Resources.DataProperties_DeleteCaption, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxUtilities.GetMessageBoxOptions(this)) != DialogResult.OK)
			{
				return;
			}

			IncludeTransactionWithProgress(Resources.DeletingColumnProgressTitle, Resources.DeletingColumnProgressDescription, delegate
			{
				localSelectedDataTable.Columns.Remove(columnsToRemove);
			});
		}

		/// <summary>
		/// Opens the insert menu just below the button.
		/// </summary>
		private void insertColumnButton_Click(object sender, EventArgs e)
		{
			this.insertColumnContextMenu.Show(this.insertColumnButton, 0, this.insertColumnButton.Size.Height);
			this.insertColumnContextMenu.Focus();
		}

		/// <summary>
		/// Saves the visibility preferences, commits the edits so far and starts a new aggregated
		/// transaction for later edits, while the dialog stays open.
		/// </summary>
		private void applyButton_Click(object sender, EventArgs e)
		{
			SaveVisibilityPreferences();
			aggregatedTransaction.OldCommit();
			SetApplyButtonEnabled(false);
			aggregatedTransaction = dataManager.BeginAggregatedTransaction(Text);
		}

		private void cancelButton_Click(object sender, EventArgs e)
		{
			this.aggregatedTransaction.OldRollback();
		}

		/// <summary>
		/// Applies the name and description text, which a Leave event may not have committed yet,
		/// and passes the name returned by SetName, which may be uniquified, to SetDescription. It
		/// then saves and commits; the button's DialogResult closes the dialog.
		/// </summary>
		private void okButton_Click(object sender, EventArgs e)
		{
			string columnName = this.SetName(this.nameTextBox.Text.Trim(), false);
			this.SetDescription(columnName, false);
			this.SaveVisibilityPreferences();
			this.aggregatedTransaction.OldCommit();
			this.SetApplyButtonEnabled(false);
		}

		private void helpButton_Click(object sender, EventArgs e)
		{
			string helpKeyWord = GetCurrentTabHelpKeyWord();
			Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpKeyWord);
		}

		/// <summary>
		/// Asks before freezing a column of a linked or external table. A cancelled progress makes
		/// IncludeTransactionWithProgress return true, which skips the refresh; after a completed
		/// freeze the row is redrawn and edit and freeze are disabled.
		/// </summary>
		private void freezeColumnButton_Click(object sender, EventArgs e)
		{
			DataTable localSelectedDataTable = this.SelectedTable;
			DataColumn localSelectedColumn = localSelectedDataTable.Columns[this.SelectedColumnName];
			bool isOkToFreeze = true;

			//Ask before freezing a column in a linked or external table.
			if (localSelectedDataTable.CanUseLinkedData || (localSelectedDataTable.TableType == DataTableType.External))
			{
				isOkToFreeze = MessageBoxUtilities.ShowLocalizedQuestionOkCancel(this, Resources.DataPropertiesDialog_FreezeColumnInLinkedTableWarning, localSelectedColumn.Name, localSelectedDataTable.Name) == DialogResult.OK;
			}

			if (isOkToFreeze && !IncludeTransactionWithProgress(Resources.ProgressTitle_FreezeColumn, Resources.ProgressDescription_FreezingColumn, delegate
			{
				localSelectedDataTable.Freeze(localSelectedColumn);
			}))
			{
				this.UpdateSelectedRowsInGridView();

				//The column is no longer editable or can't be frozen.
				this.editButton.Enabled = false;
				this.freezeColumnButton.Enabled = false;
			}
		}

		/// <summary>
		/// Reads the hierarchy expression, new name and old name from a JSON bundle, with null for
		/// a missing key. It finds the hierarchy column by its old name, applies the new definition
		/// and name in one progress step, rebuilds the grid and selects the renamed column again.
		/// </summary>
		public void SaveExpression(string args)
		{
			JsonBundle bundle = JsonBundle.Deserialize(args);
			string hierarchyExpression = bundle.GetString("HierarchyExpression", null);
			string newHierarchyName = bundle.GetString("NewHierarchyName", null);
			string selectedHierarchyColumnName = bundle.GetString("OldHierarchyName", null);

			DataColumn selectedTableColumn = this.SelectedTable.Columns[selectedHierarchyColumnName];
			HierarchyColumn hierarchyColumn = selectedTableColumn.As<HierarchyColumn>();

			IncludeTransactionWithProgress(Resources.CreateHierarchyProgressTitle, Resources.CreateHierarchyProgressDescription, delegate
			{
				hierarchyColumn.HierarchyDefinition = new HierarchyDefinition(hierarchyExpression);
				selectedTableColumn.Name = newHierarchyName;
			});

			this.UpdatePropertiesGridView();
			this.TryPreSelectDataColumn(selectedTableColumn);
		}

		/// <summary>
		/// Opens the editor that matches the selected column's type; nothing happens when no column
		/// or hierarchy is selected.
		/// </summary>
		private void editButton_Click(object sender, EventArgs e)
		{
			if (this.GetCurrentColumnTypesSelected() != ColumnTypesSelected.None)
			{
				DataColumnProperties properties = this.SelectedTable.Columns[this.SelectedColumnName].Properties;

				if (properties.ColumnType == DataColumnType.Binned)
				{
					// Binned columns that bin by specific values without preprocessor entities
					// open the value-binning dialog, with unescaped string literals, and are
					// written back as a regenerated expression. Other binned columns open the
					// calculated column editor.
					ColumnExpressionParsed currentExpression = ColumnExpressionParsed.Create(properties.Expression, this.SelectedTable);
					ColumnExpressionParsed fixedBinExpression;
					Dictionary<string, List<string>> binValues;
					string nullBinName;
					//Edit bin-by-values binning in its own dialog, unless preprocessor entities are used.
					if (!currentExpression.IsPreprocessorEntitiesUsed && currentExpression.TryGetBinByValuesParameters(out fixedBinExpression, out binValues, out nullBinName))
					{
						//Unescape the string literals of the bins for the edit dialog
						Dictionary<string, List<string>> binByEditValues = binValues.ToDictionary(kvp => ExpressionUtilities.UnescapeStringLiteral(kvp.Key), kvp => kvp.Value.Select(ExpressionUtilities.UnescapeStringLiteral).ToList());
						using (EditCherryBinningDialog editCherry = new EditCherryBinningDialog(binByEditValues, this.SelectedTable, fixedBinExpression.FirstColumnName, string.IsNullOrEmpty(nullBinName) ? null : ExpressionUtilities.UnescapeStringLiteral(nullBinName)))
						{
							if (editCherry.ShowDialog(this) == DialogResult.OK)
							{
								SetApplyButtonEnabled(true);
								this.SelectedTable.Columns[this.SelectedColumnName].As<CalculatedColumn>().Expression = GroupMarkedModel.CreateBinBySpecificValuesExpression(editCherry.NullCategory, fixedBinExpression.FirstColumnName, binByEditValues, true);
							}
						}
					}
					else
					{
						CalculatedColumnModel model = new CalculatedColumnModel(this.SelectedTable, this.SelectedColumnName);
						if (model.ShowDialog(this.dataManager, this))
						{
							SetApplyButtonEnabled(true);
						}
					}
				}
				if (properties.ColumnType == DataColumnType.Calculated)
				{
					CalculatedColumnModel model = new CalculatedColumnModel(this.SelectedTable, this.SelectedColumnName);
					if (model.ShowDialog(this.dataManager, this))
					{
						SetApplyButtonEnabled(true);
					}
				}
				else if (properties.ColumnType == DataColumnType.Hierarchy)
				{
					DataColumn selectedTableColumn = this.SelectedTable.Columns[this.SelectedColumnName];
					HierarchyColumn hierarchyColumn = selectedTableColumn.As<HierarchyColumn>();
					string hierarchyExpression = hierarchyColumn.HierarchyDefinition.GetHierarchyExpression(selectedTableColumn.Name);

					using (HierarchyDialog hierarchyDialog = new HierarchyDialog(this.dataManager, this.SelectedTable, false, false, hierarchyExpression))
					{
						// The hierarchy dialog is shown again after a failed save so the user can
						// correct the expression or the name; a successful save or a cancel ends
						// the loop.
						while (hierarchyDialog.ShowDialog(this) == DialogResult.OK)
						{
							// Try to set the new definition
							try
							{
								string newHierarchyExpression = hierarchyDialog.Expression;
								IncludeTransactionWithProgress(Resources.CreateHierarchyProgressTitle, Resources.CreateHierarchyProgressDescription, delegate
								{
									hierarchyColumn.HierarchyDefinition = new HierarchyDefinition(newHierarchyExpression);
									selectedTableColumn.Name = hierarchyDialog.HierarchyName;
								});

								SetApplyButtonEnabled(true);
								break;
							}
							catch (ExpressionException expressionException)
							{
								// A generic message is used when the exception carries no user
								// message.
								string userMessage = ExceptionHelper.GetUserMessage(expressionException);
								if (String.IsNullOrEmpty(userMessage))
								{
									userMessage = Resources.HierarchyIsNotValid;
								}

								MessageBoxUtilities.ShowLocalizedError(hierarchyDialog, userMessage);
							}
							catch (NameArgumentException nameException)
							{
								string userMessage = ExceptionHelper.GetUserMessage(nameException);
								if (String.IsNullOrEmpty(userMessage))
								{
									userMessage = Resources.NameIsNotUnique;
								}

								MessageBoxUtilities.ShowLocalizedError(hierarchyDialog, userMessage);
							}
						}
					}
				}

				// Rebuilds the grid so that renames and changed values show.
				this.UpdatePropertiesGridView();
			}
		}

		/// <summary>
		/// Commits the description when focus leaves the box.
		/// </summary>
		private void descriptionTextBox_Leave(object sender, EventArgs e)
		{
			this.SetDescription(this.SelectedColumnName, true);
		}

		/// <summary>
		/// A read-only name box, meaning no single column or hierarchy is selected, never blocks
		/// OK. Otherwise an empty trimmed name disables OK and a non-empty one is applied as a
		/// rename.
		/// </summary>
		private void nameTextBox_Leave(object sender, EventArgs e)
		{
			if (this.nameTextBox.ReadOnly)
			{
				this.okButton.Enabled = true;
			}
			else
			{
				if (string.IsNullOrEmpty(this.nameTextBox.Text.Trim()))
				{
					this.okButton.Enabled = false;
				}
				else
				{
					this.okButton.Enabled = true;
					this.SetName(this.nameTextBox.Text.Trim(), true);
				}
			}
		}

		/// <summary>
		/// Keeps OK and Apply in step with whether the typed name is empty after trimming; Apply is
		/// left alone while a selection change is refreshing the tabs.
		/// </summary>
		private void nameTextBox_TextChanged(object sender, EventArgs e)
		{
			if (this.nameTextBox.ReadOnly)
			{
				this.okButton.Enabled = true;
			}
			else
			{
				if (string.IsNullOrEmpty(this.nameTextBox.Text.Trim()))
				{
					this.okButton.Enabled = false;
					SetApplyButtonEnabled(false);
				}
				else
				{
					this.okButton.Enabled = true;
					SetApplyButtonEnabled(true);
				}
			}
		}

		/// <summary>
		/// Tag columns edit their tag values without the empty tag. Other columns need their
		/// distinct keys: when these are unavailable a subscription is started, and a column that
		/// does not allow a custom sort order shows an error instead of the editor.
		/// </summary>
		private void sortOrderConfigureButton_Click(object sender, EventArgs e)
		{
			DataColumn column = this.SelectedTable.Columns[this.SelectedColumnName];
			bool isTagColumn = column.Properties.ColumnType == DataColumnType.Tags;

			CustomSortOrderDialog sortOrderDialog;
			if (isTagColumn)
			{
				TagsColumn tagsColumn = column.As<TagsColumn>();
				List<string> nonBlankTagValues = tagsColumn.TagValues.ToList();
				nonBlankTagValues.Remove(String.Empty);
				sortOrderDialog = new CustomSortOrderDialog(this.SelectedColumnName, nonBlankTagValues, DataType.String.DefaultComparer);
			}
			else
			{
				DataColumnValues dataColumnValues = column.Values;

				if (!HasSortValues(dataColumnValues))
				{
					if (this.sampleValuesSubscription == null)
					{
						this.sampleValuesSubscription = new VisibilityAwareStreamingSubscriptionHandle(() => column.Values.SubscribeToDistinctKeys(), DocumentView.Current);
					}

					if (!column.AllowCustomSortOrder)
					{
						UpdateSortOrderTab();
						string message = Localization.Format(Resources.DataPropertiesDialog_CustomSortOrderTooManyValues, column.Name);

						ErrorDialog.ShowDialog(this, Text, message, null);
						return;
					}
				}

				// The starting order is the distinct keys in the order the column currently
				// returns them.
				List<string> currentSortOrder = dataColumnValues.DistinctKeys2.GetKeys(null).Cast<String>().ToList();
				sortOrderDialog = new CustomSortOrderDialog(this.SelectedColumnName, currentSortOrder, DataType.String.DefaultComparer);
			}

			using (sortOrderDialog)
			{
				if (sortOrderDialog.ShowDialog(this) == DialogResult.OK)
				{
					if (isTagColumn)
					{
						// The empty tag is appended again so it stays last.
						IList<string> newTagValues = sortOrderDialog.SortOrder;
						newTagValues.Add(String.Empty);
						IncludeTransaction(delegate
						{
							column.As<TagsColumn>().TagValues = newTagValues;
						});
					}
					else
					{
						IncludeTransaction(delegate
						{
							column.Properties.SetCustomSortOrder(sortOrderDialog.SortOrder);
						});
					}
					UpdateSortOrderTab();
				}
			}
		}

		/// <summary>
		/// Sets the string default comparer on the selected column; ignored while the tab is being
		/// filled or when nothing is selected.
		/// </summary>
		private void standardSortRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			ColumnTypesSelected selected = this.GetCurrentColumnTypesSelected();

			if (!this.updatingSortOrderTab)
			{
				if (this.standardSortRadioButton.Checked && selected != ColumnTypesSelected.None)
				{
					IncludeTransaction(delegate
					{
						this.SelectedTable.Columns[this.SelectedColumnName].Properties.Comparer = DataType.String.DefaultComparer;
					});

					this.UpdateSortOrderTab();
				}
			}
		}

		/// <summary>
		/// Natural sort uses a comparer for the current thread's culture; ignored while the tab is
		/// being filled or when nothing is selected.
		/// </summary>
		private void naturalSortRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			ColumnTypesSelected selected = this.GetCurrentColumnTypesSelected();

			if (!this.updatingSortOrderTab)
			{
				if (this.naturalSortRadioButton.Checked && selected != ColumnTypesSelected.None)
				{
					IncludeTransaction(delegate
					{
						this.SelectedTable.Columns[this.SelectedColumnName].Properties.Comparer = new NaturalStringComparer(System.Threading.Thread.CurrentThread.CurrentCulture);
					});

					this.UpdateSortOrderTab();
				}
			}
		}

		/// <summary>
		/// Copies the comparer of the column chosen in the combo box onto the selected column, so
		/// both sort the same way.
		/// </summary>
		private void applySortOrderButton_Click(object sender, EventArgs e)
		{
			DataColumn sourceColumn = (DataColumn)this.sortOrderComboBox.SelectedColumn;
			IComparer comparer = sourceColumn.Properties.Comparer;

			IncludeTransaction(delegate
			{
				this.SelectedTable.Columns[this.SelectedColumnName].Properties.Comparer = comparer;
			});

			this.UpdateSortOrderTab();
		}

		/// <summary>
		/// Changing the source table refills the list of source columns.
		/// </summary>
		private void tableComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.PopulateSortOrderColumns();
		}

		/// <summary>
		/// Choosing custom sort enables configure only when the column's values are at hand;
		/// otherwise loading starts, and PopulateSampleListBox enables configure once values
		/// arrive.
		/// </summary>
		private void customSortRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			if (!updatingSortOrderTab)
			{
				if (customSortRadioButton.Checked)
				{
					DataColumn dataColumn = SelectedTable.Columns[SelectedColumnName];
					if (HasSortValues(dataColumn.Values))
					{
						sortOrderConfigureButton.Enabled = true;
					}
					else
					{
						sortOrderConfigureButton.Enabled = false;
						StartLoadingValues(dataColumn);
					}
				}
				else
				{
					sortOrderConfigureButton.Enabled = false;
				}
			}
		}

		/// <summary>
		/// Writes the new formatter to each selected non-hierarchy column whose formatter differs,
		/// all in one internal transaction on the table, then marks Apply and redraws the selected
		/// rows.
		/// </summary>
		private void formattingCtrl_FormatterChanged(object sender, EventArgs e)
		{
			IDataFormatter newFormat = this.formattingCtrl.Formatter;
			if (newFormat != null)
			{
				this.SelectedTable.InternalTransaction(delegate
				{
					foreach (string name in this.SelectedColumnNames)
					{
						DataColumn column;
						if (this.SelectedTable.Columns.TryGetValue(name, out column))
						{
							if (!column.Properties.Formatter.Equals(newFormat))
							{
								column.Properties.Formatter = newFormat;
							}
						}
					}
				}, true);
			}

			this.SetApplyButtonEnabled(true);
			UpdateSelectedRowsInGridView();
		}

		private void tabControl_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Update the help keyword to match the new tab
			this.helpProvider.SetHelpKeyword(this, GetCurrentTabHelpKeyWord());
			// The column-properties control is refreshed when its tab becomes visible, and access
			// keys are reassigned for the newly shown tab.
			if (this.tabControl.SelectedTab == this.columnPropertiesTabPage)
			{
				UpdateColumnPropertiesTab();
			}

			AccessKeyHelper.HandleDuplicateAndMissingAccessKeysForTabControl(this, accessKeys, tabControl);
		}

		/// <summary>
		/// Starts the interactive search
		/// </summary>
		private void searchTimer_Tick(object sender, EventArgs e)
		{
			// Stopping first makes the timer fire once per pause in typing.
			searchTimer.Stop();
			searchTimer.Enabled = false;

			RetrieveSearchText();
		}

		private void calculatedColumnToolStripMenuItem_Click(object sender, EventArgs e)
		{
			CalculatedColumnModel model = new CalculatedColumnModel(this.SelectedTable, false);
			model.ShowDialog(this.dataManager, this);
		}

		private void binnedColumnToolStripMenuItem_Click(object sender, EventArgs e)
		{
			BinningBuilder.BuildBinning(this.SelectedTable, false);
		}

		private void insertHierarchyDataProperties_Click(object sender, EventArgs e)
		{
			HierarchyDialogUserAction.ShowInsertHierarchyDialog(this.SelectedTable, false);
		}

		private void sortOrderComboBox_SelectedColumnChanged(object sender, EventArgs e)
		{
			this.UpdateApplySortOrderButton();
		}

		/// <summary>
		/// Keeps the dialog in step with edits made in the properties control. New properties
		/// become visible grid columns, deleted ones leave the map and menu, and a renamed column's
		/// new name goes into the row cache so CellValueNeeded still finds it. Every change marks
		/// Apply.
		/// </summary>
		private void dataPropertiesControl1_PropertyChanged(object sender, DataPropertyChangedEventArgs e)
		{
			switch (e.Type)
			{
				case DataPropertyChangedEventArgs.DataPropertyChangedEventType.Added:
					this.propertyNameToVisibility.Add(e.Name, true);
					this.UpdateVisibilityMenu();
					this.UpdatePropertiesGridView();
					break;
				case DataPropertyChangedEventArgs.DataPropertyChangedEventType.EditedValue:
					if (e.Name == "Name" && this.propertiesGridView.SelectedRows.Count > 0)
					{
						this.propertyGridViewDataColumnCache[this.propertiesGridView.SelectedRows[0].Index] = (string)e.Value;
					}

					this.UpdateSelectedRowsInGridView();

					if (e.Name == "Name" || e.Name == "Description")
					{
						this.UpdateGeneralTab();
					}
					break;
				case DataPropertyChangedEventArgs.DataPropertyChangedEventType.EditedDefaultValue:
					this.UpdatePropertiesGridView();
					break;
				case DataPropertyChangedEventArgs.DataPropertyChangedEventType.Deleted:
					this.propertyNameToVisibility.Remove(e.Name);
					this.UpdateVisibilityMenu();
					this.UpdatePropertiesGridView();
					break;
			}

			SetApplyButtonEnabled(true);
		}

		/// <summary>
		/// The visibility map is replaced by the dialog's result only on OK.
		/// </summary>
		private void moreToolStripMenuItem_Click(object sender, EventArgs e)
		{
			VisiblePropertiesDialog visiblePropertiesDialog = new VisiblePropertiesDialog(this.propertyNameToVisibility, this.dataManager);
			visiblePropertiesDialog.ShowDialog(this);

			if (visiblePropertiesDialog.DialogResult == DialogResult.OK)
			{
				this.propertyNameToVisibility = visiblePropertiesDialog.VisibleProperties;
				this.UpdatePropertiesGridView();
				this.UpdateVisibilityMenu();
			}
		}

		/// <summary>
		/// Ctrl+A selects all text and suppresses the key so it adds no character.
		/// </summary>
		private void descriptionTextBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Control && e.KeyCode == Keys.A)
			{
				this.descriptionTextBox.SelectAll();
				e.Handled = true;
				e.SuppressKeyPress = true;
			}
		}

		#endregion Control Events

		/// <summary>
		/// Name of the first selected row, read from the grid's Name column through
		/// CellValueNeeded, or an empty string when nothing is selected. With several rows
		/// selected, only the first counts.
		/// </summary>
		private string SelectedColumnName
		{
			get
			{
				if (this.propertiesGridView.SelectedRows.Count > 0)
					return (string)this.propertiesGridView.SelectedRows[0].Cells["Name"].Value;
				else
					return string.Empty;
			}
		}

		/// <summary>
		/// Cast of the table selector's item; every table lookup in the dialog goes through it.
		/// </summary>
		private DataTable SelectedTable
		{
			get
			{
				return (DataTable)this.tableSelector.SelectedItem;
			}
		}

		private List<string> SelectedColumnNames
		{
			get
			{
				return this.selectedColumnNamesCache;
			}
		}

		/// <summary>
		/// Rebuilds the selected-name list from the selected rows, leaving out hierarchy columns
		/// and names that are not found in the table.
		/// </summary>
		private void UpdateSelectedColumnNamesCache()
		{
			this.selectedColumnNamesCache.Clear();

			foreach (DataGridViewRow row in this.propertiesGridView.SelectedRows)
			{
				string propertyName = row.Cells["Name"].Value.ToString();
				DataColumn column;
				if (this.SelectedTable.Columns.TryGetValue(propertyName, out column) && !column.IsHierarchyColumn)
				{
					this.selectedColumnNamesCache.Add(propertyName);
				}
			}
		}

		/// <summary>
		/// Selection shape computed by GetCurrentColumnTypesSelected; the tabs compare against
		/// these members to enable their editors.
		/// </summary>
		private enum ColumnTypesSelected
		{
			None = 0x0,
			Column = 0x1,
			Columns = 0x2,
			Hierarchy = 0x3,
			Hierarchies = 0x4,
			ColumnsAndHierarchies = 0x5
		}

		/// <summary>
		/// Applies user preferences for column visibility.
		/// </summary>
		private void ApplyVisibilityPreferences()
		{
			// Marks each property hidden in the user's preference as not visible; hidden names
			// that are not column properties here are ignored.
			DataPropertiesVisibilityPreference vp = this.dataManager.Context.GetService<PreferenceManager>().GetPreference<DataPropertiesVisibilityPreference>();
			foreach (string name in vp.HiddenProperties)
			{
				if (this.propertyNameToVisibility.ContainsKey(name))
				{
					this.propertyNameToVisibility[name] = false;
				}
			}
		}

		/// <summary>
		/// Saves column visibility in current user preferences.
		/// </summary>
		private void SaveVisibilityPreferences()
		{
			// Stores every property mapped to false as the hidden list, replacing the previous
			// list, and saves the preference.
			DataPropertiesVisibilityPreference vp = this.dataManager.Context.GetService<PreferenceManager>().GetPreference<DataPropertiesVisibilityPreference>();
			List<string> hiddenProps = new List<string>();

			foreach (KeyValuePair<string, bool> pair in this.propertyNameToVisibility)
			{
				if (pair.Value == false)
				{
					hiddenProps.Add(pair.Key);
				}
			}

			vp.HiddenProperties = hiddenProps;
			vp.Save();
		}

		private bool IsInsertNewColumnAvailable()
		{
			return this.dataManager.Context.GetService<LicenseManager>().IsEnabled(LicensedFeatures.InsertNewColumn);
		}

		private bool IsAdvancedDataPropertiesAvailable()
		{
			return this.dataManager.Context.GetService<LicenseManager>().IsEnabled(LicensedFeatures.AdvancedDataProperties);
		}

		/// <summary>
		/// Uses the page manager's active table, falling back to the default table when there is
		/// none.
		/// </summary>
		private DataTable GetActiveTable()
		{
			DataTable activeTable = this.dataManager.Context.GetService<Document>().PageManager.ActiveTable;
			if (activeTable == null)
			{
				activeTable = this.dataManager.Tables.DefaultTableReference;
			}
			return activeTable;
		}

		/// <summary>
		/// Rebuilds the map from the user-visible column-class properties, all shown, and then
		/// hides those the preferences list.
		/// </summary>
		private void UpdateVisibleDataProperties()
		{
			if (this.propertyNameToVisibility == null)
			{
				this.propertyNameToVisibility = new Dictionary<string, bool>();
			}
			this.propertyNameToVisibility.Clear();
			foreach (DataProperty property in this.dataManager.Properties.GetProperties(DataPropertyClass.Column))
			{
				if (property.IsUserVisible)
				{
					this.propertyNameToVisibility.Add(property.Name, true);
				}
			}

			this.ApplyVisibilityPreferences();
		}

		/// <summary>
		/// Keeps the first item and adds one checkable item per property except Name, then re-adds
		/// the last two original items in their original order. The counter is tested after each
		/// add, so the twelfth property item triggers the break; all properties stay reachable
		/// through the dialog opened by the more item.
		/// </summary>
		private void UpdateVisibilityMenu()
		{
			ToolStripItem nameItem = this.visibilityMenu.Items[0];
			ToolStripItem moreItem = this.visibilityMenu.Items[this.visibilityMenu.Items.Count - 2];
			ToolStripItem seperatorItem = this.visibilityMenu.Items[this.visibilityMenu.Items.Count - 1];

			this.visibilityMenu.Items.Clear();
			this.visibilityMenu.Items.Add(nameItem);

			int c = 0;
			foreach (KeyValuePair<string, bool> entry in this.propertyNameToVisibility)
			{
				if (entry.Key != "Name")
				{
					ToolStripMenuItem mi = new ToolStripMenuItem();
					mi.Text = entry.Key;
					mi.Checked = entry.Value;
					mi.Click += visibilityItem_Click;
					this.visibilityMenu.Items.Add(mi);

					if (c++ > 10)
					{
						break;
					}
				}
			}

			this.visibilityMenu.Items.Add(moreItem);
			this.visibilityMenu.Items.Add(seperatorItem);
		}

		/// <summary>
		/// Counts hierarchies as selected rows minus cached non-hierarchy names. Example: three
		/// selected rows with two names in the cache give one hierarchy and two columns, so
		/// ColumnsAndHierarchies; a single selected row that is a hierarchy gives Hierarchy.
		/// </summary>
		private ColumnTypesSelected GetCurrentColumnTypesSelected()
		{
			ColumnTypesSelected selected = ColumnTypesSelected.None;
			int hierarchiesSelected = this.propertiesGridView.SelectedRows.Count - this.SelectedColumnNames.Count;
			int columnsSelected = this.SelectedColumnNames.Count;
			int numberWithDataPropertiesSelected = hierarchiesSelected + columnsSelected;

			if (numberWithDataPropertiesSelected > 0)
			{
				if (numberWithDataPropertiesSelected == 1)
				{
					if (hierarchiesSelected == 1)
					{
						selected = ColumnTypesSelected.Hierarchy;
					}
					else if (columnsSelected == 1)
					{
						selected = ColumnTypesSelected.Column;
					}
				}
				else if (numberWithDataPropertiesSelected > 1)
				{
					if (hierarchiesSelected > 0 && columnsSelected > 0)
					{
						selected = ColumnTypesSelected.ColumnsAndHierarchies;
					}
					else if (hierarchiesSelected > 0)
					{
						selected = ColumnTypesSelected.Hierarchies;
					}
					else if (columnsSelected > 0)
					{
						selected = ColumnTypesSelected.Columns;
					}
				}
			}

			return selected;
		}

		/// <summary>
		/// Drops the sample-value streaming tied to the previous selection before refreshing each
		/// tab, so results for an old column cannot fill the sample list.
		/// </summary>
		private void UpdateAllTabs()
		{
			if (this.sampleValuesSubscription != null)
			{
				this.sampleValuesSubscription.Dispose();
				this.sampleValuesSubscription = null;
			}

			if (this.sampleValueComputer != null)
			{
				this.sampleValueComputer.Dispose();
				this.sampleValueComputer = null;
			}

			UpdateColumnPropertiesTab();

			UpdateGeneralTab();
			UpdateFormattingTab();
			UpdateSortOrderTab();
			UpdateGeocodingTab();
		}

		/// <summary>
		/// Shows the geocoding settings of a single selected column or hierarchy. The clear-all
		/// handler is replaced each time so it clears the current column's settings and refreshes
		/// the tab.
		/// </summary>
		private void UpdateGeocodingTab()
		{
			ColumnTypesSelected selected = this.GetCurrentColumnTypesSelected();

			if (selected == ColumnTypesSelected.Column || selected == ColumnTypesSelected.Hierarchy)
			{
				DataColumn column;
				column = this.SelectedTable.Columns[this.SelectedColumnName];
				ColumnGeocodingSettings gcs = new ColumnGeocodingSettings(column);
				if (gcs.HasHierarchyName)
					geocodeHierarchyTextBox.Text = gcs.HierarchyName;
				else
					geocodeHierarchyTextBox.Clear();

				if (gcs.HasType)
					geocodeTypeTextBox.Text = gcs.Type;
				else
					geocodeTypeTextBox.Clear();

				if (gcs.HasRepresentation)
					geocodeRepresentationTextBox.Text = gcs.Representation;
				else
					geocodeRepresentationTextBox.Clear();

				geocodeClearAllButton.Enabled = gcs.HasHierarchyName || gcs.HasType || gcs.HasRepresentation;

				if (geocodeClearAllHandler != null)
					geocodeClearAllButton.Click -= geocodeClearAllHandler;
				geocodeClearAllHandler = (a, b) => { gcs.Clear(); UpdateGeocodingTab(); };
				geocodeClearAllButton.Click += geocodeClearAllHandler;

				selectGeocodingButton.Enabled = true;
			}
			else
			{
				geocodeHierarchyTextBox.Clear();
				geocodeTypeTextBox.Clear();
				geocodeRepresentationTextBox.Clear();
				geocodeClearAllButton.Enabled = false;
				selectGeocodingButton.Enabled = false;
			}
		}

		/// <summary>
		/// Editable only for one or more plain columns that share one data type, and the formatter
		/// shown is the first selected row's. Example: two integer columns are edited together,
		/// while an integer and a string column disable the control.
		/// </summary>
		private void UpdateFormattingTab()
		{
			ColumnTypesSelected selected = this.GetCurrentColumnTypesSelected();
			if (selected == ColumnTypesSelected.Column || selected == ColumnTypesSelected.Columns)
			{
				this.formattingCtrl.DataTable = this.SelectedTable;

				DataType dataType = null;
				bool containsMoreThanOneDataType = false;
				foreach (string columnName in this.SelectedColumnNames)
				{
					DataColumn column = this.SelectedTable.Columns[columnName];
					if (dataType == null)
					{
						dataType = column.Properties.DataType;
					}
					else
					{
						if (dataType != column.Properties.DataType)
						{
							containsMoreThanOneDataType = true;
							break;
						}
					}
				}

				if (containsMoreThanOneDataType)
				{
					this.formattingCtrl.DisableControl();
				}
				else
				{
					this.formattingCtrl.UpdateControl(this.SelectedTable.Columns[this.SelectedColumnName].Properties.Formatter, dataType);
				}
			}
			else
			{
				this.formattingCtrl.DataTable = null;
				this.formattingCtrl.DisableControl();
			}
		}

		/// <summary>
		/// Fills the sort-order tab for exactly one selected column whose order is not set by an
		/// external system; in any other case everything is disabled and standard sort is checked.
		/// </summary>
		private void UpdateSortOrderTab()
		{
			updatingSortOrderTab = true;
			bool visible = (GetCurrentColumnTypesSelected() == ColumnTypesSelected.Column);
			DataColumn dataColumn = visible ? SelectedTable.Columns[SelectedColumnName] : null;

			if (visible && !dataColumn.Values.UseSortOrderDefinedByExternalSystem)
			{
				bool enableCustomSortOrder = IsCustomSortOrderPossible();

				tableComboBox.Items.Clear();
				foreach (DataTable table in GetVisibleTables())
				{
					tableComboBox.Items.Add(table);
					tableComboBox.DisplayMember = "Name";
				}

				tableComboBox.SelectedItem = GetActiveTable();
				tableComboBox.Enabled = enableCustomSortOrder;

				DataColumnProperties columnProperties = dataColumn.Properties;
				// Standard sort needs a simple data type and excludes tag, mask and hierarchy
				// columns; natural sort also needs a string column.
				bool enableStandardSort = ((columnProperties.ColumnType != DataColumnType.Tags) &&
					(columnProperties.ColumnType != DataColumnType.Mask) &&
					(columnProperties.ColumnType != DataColumnType.Hierarchy) &&
					columnProperties.DataType.IsSimple);

				standardSortRadioButton.Enabled = enableStandardSort;
				customSortRadioButton.Enabled = enableCustomSortOrder;
				naturalSortRadioButton.Enabled = enableStandardSort && dataColumn.Properties.DataType.Equals(DataType.String);
				this.UpdateApplySortOrderButton();

				// A column without its own comparer is treated as using its data type's default,
				// which selects standard sort below.
				IComparer activeComparer = columnProperties.Comparer;

				DataType dataType = columnProperties.DataType;
				if (activeComparer == null)
				{
					activeComparer = dataType.DefaultComparer;
				}

				this.PopulateSortOrderColumns();

				// The radio buttons are set from the comparer's type, with standard as the
				// fallback; updatingSortOrderTab keeps these assignments from writing comparers
				// back.
				this.customSortRadioButton.Checked = (activeComparer is ListComparer<string>) && (columnProperties.ColumnType != DataColumnType.Mask) && (columnProperties.ColumnType != DataColumnType.Hierarchy);
				this.naturalSortRadioButton.Checked = (activeComparer is NaturalStringComparer) && (columnProperties.ColumnType != DataColumnType.Mask) && (columnProperties.ColumnType != DataColumnType.Hierarchy);
				this.standardSortRadioButton.Checked = !this.customSortRadioButton.Checked && !this.naturalSortRadioButton.Checked;

				if (this.customSortRadioButton.Checked)
				{
					if (HasSortValues(dataColumn.Values))
					{
						sortOrderConfigureButton.Enabled = true;
					}
					else
					{
						sortOrderConfigureButton.Enabled = false;
						StartLoadingValues(dataColumn);
					}
				}
				else
				{
					sortOrderConfigureButton.Enabled = false;
				}

				UpdateSortOrderSample(dataColumn.Values);
			}
			else
			{
				loadSortValuesButton.Visible = false;
				loadSampleInfoLabel.Visible = false;

				standardSortRadioButton.Enabled = false;
				standardSortRadioButton.Checked = true;
				customSortRadioButton.Enabled = false;
				naturalSortRadioButton.Enabled = false;
				tableComboBox.Enabled = false;

				sortOrderConfigureButton.Enabled = false;
				this.sampleLabel.Visible = false;
				this.sampleListBox.Items.Clear();
				this.sampleListBox.Visible = false;
				this.sampleValueBusyIndicator.Busy = false;

				sortOrderComboBox.DataTable = null;
				applySortOrderButton.Enabled = false;
			}
			updatingSortOrderTab = false;
		}

		/// <summary>
		/// Starts with all sample controls hidden. The sample list appears only for string columns
		/// that can take a sort order; the list is filled when the values are available, and
		/// otherwise the load button and its note are shown.
		/// </summary>
		private void UpdateSortOrderSample(DataColumnValues dataColumnValues)
		{
			sampleLabel.Visible = false;
			sampleListBox.Visible = false;
			sampleValueBusyIndicator.Busy = false;
			loadSortValuesButton.Visible = false;
			loadSampleInfoLabel.Visible = false;

			if (!this.CanChangeSortOrder())
				return;

			if (HasSortValues(dataColumnValues) && dataColumnValues.SupportsDistinctValues)
			{
				this.PopulateSampleListBox(dataColumnValues.DistinctKeys2);
			}
			else
			{
				loadSortValuesButton.Visible = true;
				loadSampleInfoLabel.Visible = true;
			}
		}

		private void LoadSortValuesButtonClick(object sender, EventArgs e)
		{
			DataColumn dataColumn = SelectedTable.Columns[SelectedColumnName];
			StartLoadingValues(dataColumn);
		}

		/// <summary>
		/// PopulateSampleListBox(null) shows the busy state. The subscription and the computer are
		/// created once and then reused until UpdateAllTabs or closing disposes them.
		/// </summary>
		private void StartLoadingValues(DataColumn dataColumn)
		{
			PopulateSampleListBox(null);
			if (this.sampleValuesSubscription == null)
			{
				this.sampleValuesSubscription = new VisibilityAwareStreamingSubscriptionHandle(() => dataColumn.Values.SubscribeToDistinctKeys(), DocumentView.Current);
			}
			if (this.sampleValueComputer == null)
			{
				this.sampleValueComputer = StreamingSnapshotComputer<DataColumn, DistinctKeys>.Create(dataColumn.Context.GetService<ApplicationThread>(), dataColumn, Trigger.CreatePropertyTrigger(dataColumn, DataColumn.PropertyNames.Properties, DataColumn.PropertyNames.DistinctKeys2), col => col.Values.DistinctKeys2,
						result =>
						{
							// Each result is disposed once its values are copied into the list.
							using (result)
							{
								PopulateSampleListBox(result.Value);
							}
						},
						() =>
						{
						});
			}
		}

		/// <summary>
		/// Local columns always have their values; external ones have them only once their distinct
		/// keys are materialized.
		/// </summary>
		private static bool HasSortValues(DataColumnValues dataColumnValues)
		{
			return !dataColumnValues.IsExternal || dataColumnValues.IsDistinctKeysMaterialized;
		}

		/// <summary>
		/// A null argument means values are still loading: the list is emptied and marked busy.
		/// Otherwise up to 100 sampled, formatted values are shown, and configure is enabled only
		/// while custom sort is chosen.
		/// </summary>
		private void PopulateSampleListBox(DistinctKeys distinctKeys)
		{
			loadSortValuesButton.Visible = false;
			loadSampleInfoLabel.Visible = false;
			sampleLabel.Visible = true;

			sampleListBox.BeginUpdate();
			sampleListBox.Items.Clear();
			if (distinctKeys != null)
			{
				sampleValueBusyIndicator.Busy = false;
				sampleListBox.Items.AddRange(distinctKeys.SampleAndFormatNValues(this.methodRegistry, 100).ToArray());
				sortOrderConfigureButton.Enabled = customSortRadioButton.Checked;
			}
			else
			{
				sampleValueBusyIndicator.Busy = true;
				sortOrderConfigureButton.Enabled = false;
			}
			sampleListBox.EndUpdate();

			sampleListBox.Visible = true;
		}

		/// <summary>
		/// Fills the general tab for a single column or hierarchy. The column type sets the info
		/// text and whether edit and freeze apply, and with any other selection the fields are
		/// cleared and made read-only.
		/// </summary>
		private void UpdateGeneralTab()
		{
			ColumnTypesSelected selected = this.GetCurrentColumnTypesSelected();

			if (selected == ColumnTypesSelected.Column)
			{
				DataColumn column;
				column = this.SelectedTable.Columns[this.SelectedColumnName];
				this.nameTextBox.Text = this.SelectedColumnName;
				this.nameTextBox.ReadOnly = false;
				this.descriptionTextBox.Text = column.Properties.Description;
				this.descriptionTextBox.ReadOnly = false;
				this.dataTypeTextBox.Text = column.Properties.DataType.Name;
				this.infoTextBox.Text = column.Properties.Expression;

				if (column.Properties.ColumnType == DataColumnType.Calculated)
				{
					this.infoLabel.Text = Resources.DataPropertiesDialog_NcfeCreated;
					this.editButton.Enabled = this.IsInsertNewColumnAvailable();
					this.freezeColumnButton.Enabled = true;
				}
				else if (column.Properties.ColumnType == DataColumnType.Binned)
				{
					this.infoLabel.Text = Resources.DataPropertiesDialog_BinningCreated;
					this.editButton.Enabled = this.IsInsertNewColumnAvailable();
					this.freezeColumnButton.Enabled = true;
				}
				else if (column.Properties.ColumnType == DataColumnType.Tags)
				{
					this.infoLabel.Text = Resources.DataPropertiesDialog_TagPanelCreated;
					this.editButton.Enabled = false;
					this.freezeColumnButton.Enabled = true;
				}
				else if (column.Properties.ColumnType == DataColumnType.Mask)
				{
					this.infoLabel.Text = Resources.DataPropertiesDialog_MarkedCreated;
					this.editButton.Enabled = false;
					this.freezeColumnButton.Enabled = true;
				}
				else if (column.Properties.ColumnType == DataColumnType.Result)
				{
					this.infoLabel.Text = Resources.DataPropertiesDialog_ResultColumn;
					this.editButton.Enabled = false;
					this.freezeColumnButton.Enabled = !column.Source.Producer.IsTableProducer;
				}
				else
				{
					this.infoLabel.Text = Resources.DataPropertiesDialog_ColumnInfoLabel;
					this.editButton.Enabled = false;
					this.freezeColumnButton.Enabled = false;
				}
			}
			else if (selected == ColumnTypesSelected.Hierarchy)
			{
				DataColumn column = this.SelectedTable.Columns[this.SelectedColumnName];

				this.nameTextBox.Text = this.SelectedColumnName;
				this.nameTextBox.ReadOnly = false;
				this.descriptionTextBox.Text = column.Properties.Description;
				this.descriptionTextBox.ReadOnly = false;
				this.dataTypeTextBox.Text = Resources.DataPropertiesDialog_HierarchyDisplayName;
				this.infoLabel.Text = Resources.DataPropertiesDialog_HierarchyInfoLabel;
				this.editButton.Enabled = !column.Values.IsCubeHierarchy;
				this.freezeColumnButton.Enabled = false;

				this.infoTextBox.Text = column.As<HierarchyColumn>().HierarchyDefinition.GetHierarchyExpression(column.Name);
			}
			else
			{
				this.nameTextBox.ReadOnly = true;
				this.descriptionTextBox.ReadOnly = true;
				this.editButton.Enabled = false;
				this.freezeColumnButton.Enabled = false;

				this.nameTextBox.Text = null;
				this.descriptionTextBox.Text = null;
				this.dataTypeTextBox.Text = null;
				this.infoTextBox.Text = null;
				this.infoTextBox.Text = null;
			}

			// Both buttons are further limited by the advanced license, and freeze also needs a
			// non-external table.
			bool isAdvancedDataPropertiesAvailable = IsAdvancedDataPropertiesAvailable();
			this.editButton.Enabled &= isAdvancedDataPropertiesAvailable;
			this.freezeColumnButton.Enabled &= isAdvancedDataPropertiesAvailable && !SelectedTable.IsExternal;
		}

		/// <summary>
		/// The properties control edits one column at a time, so it is enabled only when exactly
		/// one row is selected.
		/// </summary>
		private void UpdateColumnPropertiesTab()
		{
			if (this.propertiesGridView.SelectedRows.Count == 1)
			{
				this.dataPropertiesControl1.Enabled = true;
				this.dataPropertiesControl1.Init(this.dataManager.Context.GetAncestor<Document>(), SelectedTable.Columns[SelectedColumnName]);
			}
			else
			{
				this.dataPropertiesControl1.Enabled = false;
				this.dataPropertiesControl1.Disable();
			}
		}

		/// <summary>
		/// Chooses the selected tab's help keyword by comparing tab names and falls back to the
		/// form's own keyword.
		/// </summary>
		private string GetCurrentTabHelpKeyWord()
		{
			string helpKeyWord;
			if (this.tabControl.SelectedTab.Name == this.generalTabPage.Name)
			{
				helpKeyWord = "205001";
			}
			else if (this.tabControl.SelectedTab.Name == this.formattingTabPage.Name)
			{
				helpKeyWord = "205002";
			}
			else if (this.tabControl.SelectedTab.Name == this.columnPropertiesTabPage.Name)
			{
				helpKeyWord = "205003";
			}
			else if (this.tabControl.SelectedTab.Name == this.sortOrderTabPage.Name)
			{
				helpKeyWord = "205004";
			}
			else if (this.tabControl.SelectedTab.Name == this.geocodingTabPage.Name)
			{
				helpKeyWord = "205032";
			}
			else
			{
				helpKeyWord = this.helpProvider.GetHelpKeyword(this);
			}

			return helpKeyWord;
		}

		/// <summary>
		/// Apply copies a comparer, so it needs a chosen source column and a selection that allows
		/// a custom order.
		/// </summary>
		private void UpdateApplySortOrderButton()
		{
			this.applySortOrderButton.Enabled = this.IsCustomSortOrderPossible() && (this.sortOrderComboBox.SelectedColumn != null);
		}

		/// <summary>
		/// Source columns come from the table chosen in tableComboBox and are limited to the
		/// selected column's data type.
		/// </summary>
		private void PopulateSortOrderColumns()
		{
			if (this.IsCustomSortOrderPossible())
			{
				this.sortOrderComboBox.Enabled = true;
				this.sortOrderComboBox.DataTable = (DataTable)tableComboBox.SelectedItem;
				DataType dataType = this.SelectedTable.Columns[this.SelectedColumnName].Properties.DataType;
				this.sortOrderComboBox.ColumnIncludePredicate = (column => column.Properties.DataType == dataType);
			}
			else
			{
				this.sortOrderComboBox.Enabled = false;
			}
		}

		/// <summary>
		/// A sort order can be edited only for a selected string column that is neither a hierarchy
		/// nor a mask column.
		/// </summary>
		private bool CanChangeSortOrder()
		{
			if (String.IsNullOrEmpty(this.SelectedColumnName))
				return false;

			DataColumn dataColumn = this.SelectedTable.Columns[this.SelectedColumnName];
			// Sort-order only makes sense for string columns
			if (dataColumn.Properties.DataType != DataType.String)
				return false;

			// Hierarchies and marking columns don't get their sort-order from a dialog
			if (dataColumn.Properties.ColumnType == DataColumnType.Hierarchy
				|| dataColumn.Properties.ColumnType == DataColumnType.Mask)
				return false;

			return true;
		}

		/// <summary>
		/// When the column's values are not yet known, the answer is yes; otherwise
		/// AllowCustomSortOrder decides.
		/// </summary>
		private bool IsCustomSortOrderPossible()
		{
			if (!CanChangeSortOrder())
				return false;

			DataColumn dataColumn = this.SelectedTable.Columns[this.SelectedColumnName];

			if (!HasSortValues(dataColumn.Values))
			{
				//We dont know if the actual custom sort order would be available
				return true;
			}

			return dataColumn.AllowCustomSortOrder;
		}

		/// <summary>
		/// Runs the change inside the aggregated transaction and marks Apply.
		/// </summary>
		private void IncludeTransaction(Executor executor)
		{
			this.aggregatedTransaction.IncludeTransaction(executor);
			this.SetApplyButtonEnabled(true);
		}

		/// <summary>
		/// Runs the change inside the aggregated transaction behind a progress display. Returns
		/// true when the user cancelled, leaving Apply alone, and false when it completed and Apply
		/// was marked.
		/// </summary>
		private bool IncludeTransactionWithProgress(string title, string description, Executor executor)
		{
			ProgressService progressService = this.dataManager.Context.GetService<ProgressService>();
			try
			{
				progressService.ExecuteWithProgress(title, description, delegate()
				{
					this.aggregatedTransaction.IncludeTransaction(executor);
				});
			}
			catch (CanceledException)
			{
				return true;
			}
			this.SetApplyButtonEnabled(true);
			return false;
		}

		/// <summary>
		/// Formats a column's value for one property through the data manager's property
		/// definitions; used for grid cells and for sorting.
		/// </summary>
		private string FormatPropertyValue(string propertyName, DataColumn column)
		{
			return DataPropertyUtility.FormatExistingPropertyValue(propertyName, column.Properties.GetProperty(propertyName), DataPropertyClass.Column, column, this.dataManager.Properties);
		}

		/// <summary>
		/// Renames the single selected column or hierarchy and returns the name actually applied,
		/// or an empty string when the selection is not a single item or its column is missing. An
		/// unchanged name returns at once.
		/// </summary>
		private string SetName(string newColumnName, Boolean updateGridView)
		{
			ColumnTypesSelected selected = GetCurrentColumnTypesSelected();

			if (selected == ColumnTypesSelected.Column || selected == ColumnTypesSelected.Hierarchy)
			{
				if (!SelectedTable.Columns.Contains(SelectedColumnName))
				{
					return string.Empty;
				}

				if (newColumnName == SelectedColumnName)
					return newColumnName;

				// A name already in use gets a unique variant from CreateUniqueName; a change of
				// case only, such as Sales to sales, keeps the typed name exactly.
				string uniqueName = SelectedTable.Columns.CreateUniqueName(newColumnName);
				if (newColumnName.Equals(SelectedColumnName, StringComparison.OrdinalIgnoreCase))
				{
					//don't make a non-unique name unique if we are only renaming the collumn with different case.
					uniqueName = newColumnName;
				}

				SelectedTable.Columns[SelectedColumnName].Name = uniqueName;
				// The cache entry is renamed so the row still resolves to its column, and the row
				// is selected again.
				if (this.propertiesGridView.SelectedRows.Count == 1)
				{
					int rowIndex = this.propertiesGridView.SelectedRows[0].Index;
					this.propertyGridViewDataColumnCache[rowIndex] = uniqueName;
					this.propertiesGridView.ClearSelection();

					if (rowIndex < this.propertiesGridView.Rows.Count)
					{
						this.propertiesGridView.Rows[rowIndex].Selected = true;
					}
				}

				if (updateGridView)
				{
					this.UpdateSelectedRowsInGridView();
					SetApplyButtonEnabled(true);
				}

				return uniqueName;
			}
			return string.Empty;
		}

		/// <summary>
		/// Writes the description box text to the named single column or hierarchy only when it
		/// differs, inside the transaction; rebuilding the grid is optional.
		/// </summary>
		private void SetDescription(string columnName, Boolean updateGridView)
		{
			DataColumn dc;
			ColumnTypesSelected selected = GetCurrentColumnTypesSelected();

			if (!String.IsNullOrEmpty(columnName) && (selected == ColumnTypesSelected.Column || selected == ColumnTypesSelected.Hierarchy))
			{
				dc = SelectedTable.Columns[columnName];
				string currentDescription = dc.Properties.Description;
				if (descriptionTextBox.Text != currentDescription)
				{
					this.IncludeTransaction(delegate
					{
						dc.Properties.Description = descriptionTextBox.Text;
					});
				}

				if (updateGridView)
				{
					UpdatePropertiesGridView();
				}
			}
		}

		/// <summary>
		/// With an empty pattern and no focus, the box shows the grey placeholder and is flagged as
		/// holding no user text; otherwise it shows the pattern in black.
		/// </summary>
		private void SetSearchText(bool hasFocus)
		{
			if (this.searchPattern.Length == 0 && !hasFocus)
			{
				this.textSearchBoxContainsUserData = false;
				this.searchTextBox.Text = Resources.TypeToSearch;
				this.searchTextBox.ForeColor = GlobalColors.Frame.ToColor();
			}
			else
			{
				this.textSearchBoxContainsUserData = true;
				this.searchTextBox.Text = this.searchPattern;
				this.searchTextBox.ForeColor = Color.Black;
			}
		}

		/// <summary>
		/// Creates and populates a context menu when user presses the geocoding button.
		/// </summary>
		private void SelectGeocodingButtonClick(object sender, EventArgs e)
		{
			ColumnTypesSelected selected = this.GetCurrentColumnTypesSelected();

			if (selected == ColumnTypesSelected.Column || selected == ColumnTypesSelected.Hierarchy)
			{
				DataColumn column;
				column = this.SelectedTable.Columns[this.SelectedColumnName];
				ColumnGeocodingSettings gcs = new ColumnGeocodingSettings(column);

				ContextMenuStrip contextMenu = new ContextMenuStrip();
				GeocodingLibraryEntryCacheService cacheService = dataManager.Context.GetService<GeocodingLibraryEntryCacheService>();
				// The callback it receives clears the menu items and refreshes the geocoding tab.
				GeocodingHierarchyMenu.AddGeocodingHierarchyMenuItems(contextMenu.Items, gcs, this, cacheService, delegate { contextMenu.Items.Clear(); UpdateGeocodingTab(); });

				contextMenu.Show(this.selectGeocodingButton, 0, this.selectGeocodingButton.Size.Height);
			}
		}

		/// <summary>
		/// The event manager may already have been released on closing; the null check keeps it
		/// from being disposed twice.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			if (disposing && eventManager != null)
			{
				eventManager.Dispose();
				eventManager = null;
			}

			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Owns the designer components and the sample busy indicator, all released in Dispose.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button helpButton;
		private System.Windows.Forms.ErrorProvider errorProvider;
		private System.Windows.Forms.Button applyButton;
		private System.Windows.Forms.Label columnsAndHierarchiesLabel;
		private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.TabPage generalTabPage;
		private System.Windows.Forms.TabPage columnPropertiesTabPage;
		private System.Windows.Forms.TabPage sortOrderTabPage;
		private System.Windows.Forms.Button deleteButton;
		private System.Windows.Forms.Button insertColumnButton;
		private System.Windows.Forms.DataGridView propertiesGridView;
		private System.Windows.Forms.TextBox searchTextBox;
		private System.Windows.Forms.Label infoLabel;
		private System.Windows.Forms.TextBox dataTypeTextBox;
		private System.Windows.Forms.Label dataTypeLabel;
		private System.Windows.Forms.Label descriptionLabel;
		private System.Windows.Forms.TextBox nameTextBox;
		private System.Windows.Forms.Label nameLlabel;
		private System.Windows.Forms.Button freezeColumnButton;
		private System.Windows.Forms.Button editButton;
		private System.Windows.Forms.ContextMenuStrip insertColumnContextMenu;
		private System.Windows.Forms.ToolStripMenuItem calculatedColumnToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem binnedColumnToolStripMenuItem;
		private System.Windows.Forms.Button applySortOrderButton;
		private System.Windows.Forms.RadioButton customSortRadioButton;
		private System.Windows.Forms.RadioButton standardSortRadioButton;
		private System.Windows.Forms.Label sortColumnsLabel;
		private System.Windows.Forms.Button sortOrderConfigureButton;
		private ToolTipListBox sampleListBox;
		private System.Windows.Forms.Label sampleLabel;
		private System.Windows.Forms.ToolStripMenuItem insertHierarchyDataProperties;
		private System.Windows.Forms.Timer searchTimer;
		private System.Windows.Forms.TabPage formattingTabPage;
		private FormattingControl formattingCtrl;
		private LabelWithDivider dividerLabel;
		private TableSelector tableSelector;
		private ColumnSelectorComboBox sortOrderComboBox;
		private System.Windows.Forms.ComboBox tableComboBox;
		private System.Windows.Forms.Label tableLabel;
		private System.Windows.Forms.Label columnLabel;
		private System.Windows.Forms.Panel panel1;
		private DataPropertiesControl dataPropertiesControl1;
		private System.Windows.Forms.ContextMenuStrip visibilityMenu;
		private System.Windows.Forms.ToolStripMenuItem nameToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem moreToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.Label availablePropertiesLabel;
		private System.Windows.Forms.RadioButton naturalSortRadioButton;
		private DxpHelpProvider helpProvider;
		private System.Windows.Forms.TabPage geocodingTabPage;
		private System.Windows.Forms.Button selectGeocodingButton;
		private System.Windows.Forms.TextBox geocodeRepresentationTextBox;
		private System.Windows.Forms.Label geocodeRepresentationLabel;
		private System.Windows.Forms.TextBox geocodeTypeTextBox;
		private System.Windows.Forms.Label geocodeTypeLabel;
		private System.Windows.Forms.TextBox geocodeHierarchyTextBox;
		private System.Windows.Forms.Label geocodeHierarchyLabel;
		private MultilineTextbox infoTextBox;
		private MultilineTextbox descriptionTextBox;
		private System.Windows.Forms.Button geocodeClearAllButton;
		private System.Windows.Forms.Button loadSortValuesButton;
		private System.Windows.Forms.Label loadSampleInfoLabel;

		/// <summary>
		/// Designer layout: builds the controls, applies the localized resources and wires the
		/// control event handlers used above.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DataPropertiesDialog));
			this.cancelButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.helpButton = new System.Windows.Forms.Button();
			this.applyButton = new System.Windows.Forms.Button();
			this.applySortOrderButton = new System.Windows.Forms.Button();
			this.insertColumnButton = new System.Windows.Forms.Button();
			this.generalTabPage = new System.Windows.Forms.TabPage();
			this.freezeColumnButton = new System.Windows.Forms.Button();
			this.editButton = new System.Windows.Forms.Button();
			this.infoTextBox = new MultilineTextbox();
			this.infoLabel = new System.Windows.Forms.Label();
			this.dataTypeTextBox = new System.Windows.Forms.TextBox();
			this.dataTypeLabel = new System.Windows.Forms.Label();
			this.descriptionTextBox = new MultilineTextbox();
			this.descriptionLabel = new System.Windows.Forms.Label();
			this.nameTextBox = new System.Windows.Forms.TextBox();
			this.nameLlabel = new System.Windows.Forms.Label();
			this.columnPropertiesTabPage = new System.Windows.Forms.TabPage();
			this.availablePropertiesLabel = new System.Windows.Forms.Label();
			this.dataPropertiesControl1 = new DataPropertiesControl();
			this.tabControl = new System.Windows.Forms.TabControl();
			this.formattingTabPage = new System.Windows.Forms.TabPage();
			this.formattingCtrl = new FormattingControl();
			this.geocodingTabPage = new System.Windows.Forms.TabPage();
			this.geocodeClearAllButton = new System.Windows.Forms.Button();
			this.selectGeocodingButton = new System.Windows.Forms.Button();
			this.geocodeRepresentationTextBox = new System.Windows.Forms.TextBox();
			this.geocodeRepresentationLabel = new System.Windows.Forms.Label();
			this.geocodeTypeTextBox = new System.Windows.Forms.TextBox();
			this.geocodeTypeLabel = new System.Windows.Forms.Label();
			this.geocodeHierarchyTextBox = new System.Windows.Forms.TextBox();
			this.geocodeHierarchyLabel = new System.Windows.Forms.Label();
			this.sortOrderTabPage = new System.Windows.Forms.TabPage();
			this.loadSampleInfoLabel = new System.Windows.Forms.Label();
			this.loadSortValuesButton = new System.Windows.Forms.Button();
			this.naturalSortRadioButton = new System.Windows.Forms.RadioButton();
			this.tableComboBox = new System.Windows.Forms.ComboBox();
			this.tableLabel = new System.Windows.Forms.Label();
			this.columnLabel = new System.Windows.Forms.Label();
			this.sortOrderComboBox = new ColumnSelectorComboBox();
			this.dividerLabel = new LabelWithDivider();
			this.sampleListBox = new ToolTipListBox();
			this.sampleLabel = new System.Windows.Forms.Label();
			this.sortOrderConfigureButton = new System.Windows.Forms.Button();
			this.customSortRadioButton = new System.Windows.Forms.RadioButton();
			this.standardSortRadioButton = new System.Windows.Forms.RadioButton();
			this.sortColumnsLabel = new System.Windows.Forms.Label();
			this.columnsAndHierarchiesLabel = new System.Windows.Forms.Label();
			this.searchTextBox = new System.Windows.Forms.TextBox();
			this.propertiesGridView = new System.Windows.Forms.DataGridView();
			this.visibilityMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.nameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.moreToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.deleteButton = new System.Windows.Forms.Button();
			this.insertColumnContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.calculatedColumnToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.binnedColumnToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.insertHierarchyDataProperties = new System.Windows.Forms.ToolStripMenuItem();
			this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.searchTimer = new System.Windows.Forms.Timer(this.components);
			this.panel1 = new System.Windows.Forms.Panel();
			this.tableSelector = new TableSelector();
			this.helpProvider = new DxpHelpProvider();
			this.generalTabPage.SuspendLayout();
			this.columnPropertiesTabPage.SuspendLayout();
			this.tabControl.SuspendLayout();
			this.formattingTabPage.SuspendLayout();
			this.geocodingTabPage.SuspendLayout();
			this.sortOrderTabPage.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.propertiesGridView)).BeginInit();
			this.visibilityMenu.SuspendLayout();
			this.insertColumnContextMenu.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.helpProvider.SetShowHelp(this.cancelButton, ((bool)(resources.GetObject("cancelButton.ShowHelp"))));
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Name = "okButton";
			this.helpProvider.SetShowHelp(this.okButton, ((bool)(resources.GetObject("okButton.ShowHelp"))));
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpProvider.SetShowHelp(this.helpButton, ((bool)(resources.GetObject("helpButton.ShowHelp"))));
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
			// 
			// applyButton
			// 
			resources.ApplyResources(this.applyButton, "applyButton");
			this.applyButton.Name = "applyButton";
			this.helpProvider.SetShowHelp(this.applyButton, ((bool)(resources.GetObject("applyButton.ShowHelp"))));
			this.applyButton.UseVisualStyleBackColor = true;
			this.applyButton.Click += new System.EventHandler(this.applyButton_Click);
			// 
			// applySortOrderButton
			// 
			resources.ApplyResources(this.applySortOrderButton, "applySortOrderButton");
			this.applySortOrderButton.Name = "applySortOrderButton";
			this.helpProvider.SetShowHelp(this.applySortOrderButton, ((bool)(resources.GetObject("applySortOrderButton.ShowHelp"))));
			this.applySortOrderButton.UseVisualStyleBackColor = true;
			this.applySortOrderButton.Click += new System.EventHandler(this.applySortOrderButton_Click);
			// 
			// insertColumnButton
			// 
			resources.ApplyResources(this.insertColumnButton, "insertColumnButton");
			this.insertColumnButton.Image = global::Elteno.Dxp.Forms.Properties.Resources.ArrowDown;
			this.insertColumnButton.Name = "insertColumnButton";
			this.helpProvider.SetShowHelp(this.insertColumnButton, ((bool)(resources.GetObject("insertColumnButton.ShowHelp"))));
			this.insertColumnButton.UseVisualStyleBackColor = true;
			this.insertColumnButton.Click += new System.EventHandler(this.insertColumnButton_Click);
			// 
			// generalTabPage
			// 
			this.generalTabPage.Controls.Add(this.freezeColumnButton);
			this.generalTabPage.Controls.Add(this.editButton);
			this.generalTabPage.Controls.Add(this.infoTextBox);
			this.generalTabPage.Controls.Add(this.infoLabel);
			this.generalTabPage.Controls.Add(this.dataTypeTextBox);
			this.generalTabPage.Controls.Add(this.dataTypeLabel);
			this.generalTabPage.Controls.Add(this.descriptionTextBox);
			this.generalTabPage.Controls.Add(this.descriptionLabel);
			this.generalTabPage.Controls.Add(this.nameTextBox);
			this.generalTabPage.Controls.Add(this.nameLlabel);
			resources.ApplyResources(this.generalTabPage, "generalTabPage");
			this.generalTabPage.Name = "generalTabPage";
			this.helpProvider.SetShowHelp(this.generalTabPage, ((bool)(resources.GetObject("generalTabPage.ShowHelp"))));
			this.generalTabPage.UseVisualStyleBackColor = true;
			// 
			// freezeColumnButton
			// 
			resources.ApplyResources(this.freezeColumnButton, "freezeColumnButton");
			this.freezeColumnButton.Name = "freezeColumnButton";
			this.helpProvider.SetShowHelp(this.freezeColumnButton, ((bool)(resources.GetObject("freezeColumnButton.ShowHelp"))));
			this.freezeColumnButton.UseVisualStyleBackColor = true;
			this.freezeColumnButton.Click += new System.EventHandler(this.freezeColumnButton_Click);
			// 
			// editButton
			// 
			resources.ApplyResources(this.editButton, "editButton");
			this.editButton.Name = "editButton";
			this.helpProvider.SetShowHelp(this.editButton, ((bool)(resources.GetObject("editButton.ShowHelp"))));
			this.editButton.UseVisualStyleBackColor = true;
			this.editButton.Click += new System.EventHandler(this.editButton_Click);
			// 
			// infoTextBox
			// 
			this.infoTextBox.AcceptsReturn = true;
			resources.ApplyResources(this.infoTextBox, "infoTextBox");
			this.infoTextBox.Name = "infoTextBox";
			this.infoTextBox.ReadOnly = true;
			this.helpProvider.SetShowHelp(this.infoTextBox, ((bool)(resources.GetObject("infoTextBox.ShowHelp"))));
			// 
			// infoLabel
			// 
			resources.ApplyResources(this.infoLabel, "infoLabel");
			this.infoLabel.Name = "infoLabel";
			this.helpProvider.SetShowHelp(this.infoLabel, ((bool)(resources.GetObject("infoLabel.ShowHelp"))));
			// 
			// dataTypeTextBox
			// 
			resources.ApplyResources(this.dataTypeTextBox, "dataTypeTextBox");
			this.dataTypeTextBox.Name = "dataTypeTextBox";
			this.dataTypeTextBox.ReadOnly = true;
			this.helpProvider.SetShowHelp(this.dataTypeTextBox, ((bool)(resources.GetObject("dataTypeTextBox.ShowHelp"))));
			// 
			// dataTypeLabel
			// 
			resources.ApplyResources(this.dataTypeLabel, "dataTypeLabel");
			this.dataTypeLabel.Name = "dataTypeLabel";
			this.helpProvider.SetShowHelp(this.dataTypeLabel, ((bool)(resources.GetObject("dataTypeLabel.ShowHelp"))));
			// 
			// descriptionTextBox
			// 
			this.descriptionTextBox.AcceptsReturn = true;
			resources.ApplyResources(this.descriptionTextBox, "descriptionTextBox");
			this.descriptionTextBox.Name = "descriptionTextBox";
			this.descriptionTextBox.ReadOnly = true;
			this.helpProvider.SetShowHelp(this.descriptionTextBox, ((bool)(resources.GetObject("descriptionTextBox.ShowHelp"))));
			this.descriptionTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.descriptionTextBox_KeyDown);
			this.descriptionTextBox.Leave += new System.EventHandler(this.descriptionTextBox_Leave);
			// 
			// descriptionLabel
			// 
			resources.ApplyResources(this.descriptionLabel, "descriptionLabel");
			this.descriptionLabel.Name = "descriptionLabel";
			this.helpProvider.SetShowHelp(this.descriptionLabel, ((bool)(resources.GetObject("descriptionLabel.ShowHelp"))));
			// 
			// nameTextBox
			// 
			resources.ApplyResources(this.nameTextBox, "nameTextBox");
			this.nameTextBox.Name = "nameTextBox";
			this.nameTextBox.ReadOnly = true;
			this.helpProvider.SetShowHelp(this.nameTextBox, ((bool)(resources.GetObject("nameTextBox.ShowHelp"))));
			this.nameTextBox.TextChanged += new System.EventHandler(this.nameTextBox_TextChanged);
			this.nameTextBox.Leave += new System.EventHandler(this.nameTextBox_Leave);
			// 
			// nameLlabel
			// 
			resources.ApplyResources(this.nameLlabel, "nameLlabel");
			this.nameLlabel.Name = "nameLlabel";
			this.helpProvider.SetShowHelp(this.nameLlabel, ((bool)(resources.GetObject("nameLlabel.ShowHelp"))));
			// 
			// columnPropertiesTabPage
			// 
			this.columnPropertiesTabPage.Controls.Add(this.availablePropertiesLabel);
			this.columnPropertiesTabPage.Controls.Add(this.dataPropertiesControl1);
			resources.ApplyResources(this.columnPropertiesTabPage, "columnPropertiesTabPage");
			this.columnPropertiesTabPage.Name = "columnPropertiesTabPage";
			this.helpProvider.SetShowHelp(this.columnPropertiesTabPage, ((bool)(resources.GetObject("columnPropertiesTabPage.ShowHelp"))));
			this.columnPropertiesTabPage.UseVisualStyleBackColor = true;
			// 
			// availablePropertiesLabel
			// 
			resources.ApplyResources(this.availablePropertiesLabel, "availablePropertiesLabel");
			this.availablePropertiesLabel.Name = "availablePropertiesLabel";
			this.helpProvider.SetShowHelp(this.availablePropertiesLabel, ((bool)(resources.GetObject("availablePropertiesLabel.ShowHelp"))));
			// 
			// dataPropertiesControl1
			// 
			resources.ApplyResources(this.dataPropertiesControl1, "dataPropertiesControl1");
			this.dataPropertiesControl1.DataPropertyClass = DataPropertyClass.Column;
			this.dataPropertiesControl1.Name = "dataPropertiesControl1";
			this.helpProvider.SetShowHelp(this.dataPropertiesControl1, ((bool)(resources.GetObject("dataPropertiesControl1.ShowHelp"))));
			this.dataPropertiesControl1.DataPropertyChanged += new DataPropertiesControl.DataPropertyChangedEventHandler(this.dataPropertiesControl1_PropertyChanged);
			// 
			// tabControl
			// 
			resources.ApplyResources(this.tabControl, "tabControl");
			this.tabControl.Controls.Add(this.generalTabPage);
			this.tabControl.Controls.Add(this.formattingTabPage);
			this.tabControl.Controls.Add(this.columnPropertiesTabPage);
			this.tabControl.Controls.Add(this.geocodingTabPage);
			this.tabControl.Controls.Add(this.sortOrderTabPage);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.helpProvider.SetShowHelp(this.tabControl, ((bool)(resources.GetObject("tabControl.ShowHelp"))));
			this.tabControl.SelectedIndexChanged += new System.EventHandler(this.tabControl_SelectedIndexChanged);
			// 
			// formattingTabPage
			// 
			this.formattingTabPage.Controls.Add(this.formattingCtrl);
			resources.ApplyResources(this.formattingTabPage, "formattingTabPage");
			this.formattingTabPage.Name = "formattingTabPage";
			this.helpProvider.SetShowHelp(this.formattingTabPage, ((bool)(resources.GetObject("formattingTabPage.ShowHelp"))));
			this.formattingTabPage.UseVisualStyleBackColor = true;
			// 
			// formattingCtrl
			// 
			this.formattingCtrl.DatePartFormattingEnabled = false;
			resources.ApplyResources(this.formattingCtrl, "formattingCtrl");
			this.formattingCtrl.Name = "formattingCtrl";
			this.formattingCtrl.ShowApplyFormattingFromColumn = true;
			this.helpProvider.SetShowHelp(this.formattingCtrl, ((bool)(resources.GetObject("formattingCtrl.ShowHelp"))));
			this.formattingCtrl.FormatterChanged += new System.EventHandler<System.EventArgs>(this.formattingCtrl_FormatterChanged);
			// 
			// geocodingTabPage
			// 
			this.geocodingTabPage.Controls.Add(this.geocodeClearAllButton);
			this.geocodingTabPage.Controls.Add(this.selectGeocodingButton);
			this.geocodingTabPage.Controls.Add(this.geocodeRepresentationTextBox);
			this.geocodingTabPage.Controls.Add(this.geocodeRepresentationLabel);
			this.geocodingTabPage.Controls.Add(this.geocodeTypeTextBox);
			this.geocodingTabPage.Controls.Add(this.geocodeTypeLabel);
			this.geocodingTabPage.Controls.Add(this.geocodeHierarchyTextBox);
			this.geocodingTabPage.Controls.Add(this.geocodeHierarchyLabel);
			resources.ApplyResources(this.geocodingTabPage, "geocodingTabPage");
			this.geocodingTabPage.Name = "geocodingTabPage";
			this.geocodingTabPage.UseVisualStyleBackColor = true;
			// 
			// geocodeClearAllButton
			// 
			resources.ApplyResources(this.geocodeClearAllButton, "geocodeClearAllButton");
			this.geocodeClearAllButton.Name = "geocodeClearAllButton";
			this.geocodeClearAllButton.UseVisualStyleBackColor = true;
			// 
			// selectGeocodingButton
			// 
			resources.ApplyResources(this.selectGeocodingButton, "selectGeocodingButton");
			this.selectGeocodingButton.Image = global::Elteno.Dxp.Forms.Properties.Resources.ArrowDown;
			this.selectGeocodingButton.Name = "selectGeocodingButton";
			this.selectGeocodingButton.UseVisualStyleBackColor = true;
			this.selectGeocodingButton.Click += new System.EventHandler(this.SelectGeocodingButtonClick);
			// 
			// geocodeRepresentationTextBox
			// 
			resources.ApplyResources(this.geocodeRepresentationTextBox, "geocodeRepresentationTextBox");
			this.geocodeRepresentationTextBox.Name = "geocodeRepresentationTextBox";
			this.geocodeRepresentationTextBox.ReadOnly = true;
			this.geocodeRepresentationTextBox.TabStop = false;
			// 
			// geocodeRepresentationLabel
			// 
			resources.ApplyResources(this.geocodeRepresentationLabel, "geocodeRepresentationLabel");
			this.geocodeRepresentationLabel.Name = "geocodeRepresentationLabel";
			// 
			// geocodeTypeTextBox
			// 
			resources.ApplyResources(this.geocodeTypeTextBox, "geocodeTypeTextBox");
			this.geocodeTypeTextBox.Name = "geocodeTypeTextBox";
			this.geocodeTypeTextBox.ReadOnly = true;
			this.geocodeTypeTextBox.TabStop = false;
			// 
			// geocodeTypeLabel
			// 
			resources.ApplyResources(this.geocodeTypeLabel, "geocodeTypeLabel");
			this.geocodeTypeLabel.Name = "geocodeTypeLabel";
			// 
			// geocodeHierarchyTextBox
			// 
			resources.ApplyResources(this.geocodeHierarchyTextBox, "geocodeHierarchyTextBox");
			this.geocodeHierarchyTextBox.Name = "geocodeHierarchyTextBox";
			this.geocodeHierarchyTextBox.ReadOnly = true;
			this.geocodeHierarchyTextBox.TabStop = false;
			// 
			// geocodeHierarchyLabel
			// 
			resources.ApplyResources(this.geocodeHierarchyLabel, "geocodeHierarchyLabel");
			this.geocodeHierarchyLabel.Name = "geocodeHierarchyLabel";
			// 
			// sortOrderTabPage
			// 
			this.sortOrderTabPage.Controls.Add(this.loadSampleInfoLabel);
			this.sortOrderTabPage.Controls.Add(this.loadSortValuesButton);
			this.sortOrderTabPage.Controls.Add(this.naturalSortRadioButton);
			this.sortOrderTabPage.Controls.Add(this.tableComboBox);
			this.sortOrderTabPage.Controls.Add(this.tableLabel);
			this.sortOrderTabPage.Controls.Add(this.columnLabel);
			this.sortOrderTabPage.Controls.Add(this.sortOrderComboBox);
			this.sortOrderTabPage.Controls.Add(this.dividerLabel);
			this.sortOrderTabPage.Controls.Add(this.sampleListBox);
			this.sortOrderTabPage.Controls.Add(this.sampleLabel);
			this.sortOrderTabPage.Controls.Add(this.sortOrderConfigureButton);
			this.sortOrderTabPage.Controls.Add(this.customSortRadioButton);
			this.sortOrderTabPage.Controls.Add(this.standardSortRadioButton);
			this.sortOrderTabPage.Controls.Add(this.sortColumnsLabel);
			this.sortOrderTabPage.Controls.Add(this.applySortOrderButton);
			resources.ApplyResources(this.sortOrderTabPage, "sortOrderTabPage");
			this.sortOrderTabPage.Name = "sortOrderTabPage";
			this.helpProvider.SetShowHelp(this.sortOrderTabPage, ((bool)(resources.GetObject("sortOrderTabPage.ShowHelp"))));
			this.sortOrderTabPage.UseVisualStyleBackColor = true;
			// 
			// loadSampleInfoLabel
			// 
			resources.ApplyResources(this.loadSampleInfoLabel, "loadSampleInfoLabel");
			this.loadSampleInfoLabel.Name = "loadSampleInfoLabel";
			// 
			// loadSortValuesButton
			// 
			resources.ApplyResources(this.loadSortValuesButton, "loadSortValuesButton");
			this.loadSortValuesButton.Name = "loadSortValuesButton";
			this.loadSortValuesButton.UseVisualStyleBackColor = true;
			this.loadSortValuesButton.Click += new System.EventHandler(this.LoadSortValuesButtonClick);
			// 
			// naturalSortRadioButton
			// 
			resources.ApplyResources(this.naturalSortRadioButton, "naturalSortRadioButton");
			this.naturalSortRadioButton.Name = "naturalSortRadioButton";
			this.helpProvider.SetShowHelp(this.naturalSortRadioButton, ((bool)(resources.GetObject("naturalSortRadioButton.ShowHelp"))));
			this.naturalSortRadioButton.UseVisualStyleBackColor = true;
			this.naturalSortRadioButton.CheckedChanged += new System.EventHandler(this.naturalSortRadioButton_CheckedChanged);
			// 
			// tableComboBox
			// 
			this.tableComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.tableComboBox.FormattingEnabled = true;
			resources.ApplyResources(this.tableComboBox, "tableComboBox");
			this.tableComboBox.Name = "tableComboBox";
			this.helpProvider.SetShowHelp(this.tableComboBox, ((bool)(resources.GetObject("tableComboBox.ShowHelp"))));
			this.tableComboBox.SelectedIndexChanged += new System.EventHandler(this.tableComboBox_SelectedIndexChanged);
			// 
			// tableLabel
			// 
			resources.ApplyResources(this.tableLabel, "tableLabel");
			this.tableLabel.Name = "tableLabel";
			this.helpProvider.SetShowHelp(this.tableLabel, ((bool)(resources.GetObject("tableLabel.ShowHelp"))));
			// 
			// columnLabel
			// 
			resources.ApplyResources(this.columnLabel, "columnLabel");
			this.columnLabel.Name = "columnLabel";
			this.helpProvider.SetShowHelp(this.columnLabel, ((bool)(resources.GetObject("columnLabel.ShowHelp"))));
			// 
			// sortOrderComboBox
			// 
			this.sortOrderComboBox.AllowExpression = false;
			this.sortOrderComboBox.AllowNoneSelection = false;
			this.sortOrderComboBox.ColumnIncludePredicate = null;
			this.sortOrderComboBox.Expression = null;
			resources.ApplyResources(this.sortOrderComboBox, "sortOrderComboBox");
			this.sortOrderComboBox.Name = "sortOrderComboBox";
			this.sortOrderComboBox.SelectedColumnSelectorItem = null;
			this.helpProvider.SetShowHelp(this.sortOrderComboBox, ((bool)(resources.GetObject("sortOrderComboBox.ShowHelp"))));
			this.sortOrderComboBox.SelectedColumnChanged += new System.EventHandler(this.sortOrderComboBox_SelectedColumnChanged);
			// 
			// dividerLabel
			// 
			resources.ApplyResources(this.dividerLabel, "dividerLabel");
			this.dividerLabel.Name = "dividerLabel";
			this.helpProvider.SetShowHelp(this.dividerLabel, ((bool)(resources.GetObject("dividerLabel.ShowHelp"))));
			// 
			// sampleListBox
			// 
			this.sampleListBox.FormattingEnabled = true;
			resources.ApplyResources(this.sampleListBox, "sampleListBox");
			this.sampleListBox.Name = "sampleListBox";
			this.sampleListBox.SelectionMode = System.Windows.Forms.SelectionMode.None;
			this.helpProvider.SetShowHelp(this.sampleListBox, ((bool)(resources.GetObject("sampleListBox.ShowHelp"))));
			this.sampleListBox.TabStop = false;
			this.sampleListBox.UseTabStops = false;
			// 
			// sampleLabel
			// 
			resources.ApplyResources(this.sampleLabel, "sampleLabel");
			this.sampleLabel.Name = "sampleLabel";
			this.helpProvider.SetShowHelp(this.sampleLabel, ((bool)(resources.GetObject("sampleLabel.ShowHelp"))));
			// 
			// sortOrderConfigureButton
			// 
			resources.ApplyResources(this.sortOrderConfigureButton, "sortOrderConfigureButton");
			this.sortOrderConfigureButton.Name = "sortOrderConfigureButton";
			this.helpProvider.SetShowHelp(this.sortOrderConfigureButton, ((bool)(resources.GetObject("sortOrderConfigureButton.ShowHelp"))));
			this.sortOrderConfigureButton.UseVisualStyleBackColor = true;
			this.sortOrderConfigureButton.Click += new System.EventHandler(this.sortOrderConfigureButton_Click);
			// 
			// customSortRadioButton
			// 
			resources.ApplyResources(this.customSortRadioButton, "customSortRadioButton");
			this.customSortRadioButton.Name = "customSortRadioButton";
			this.helpProvider.SetShowHelp(this.customSortRadioButton, ((bool)(resources.GetObject("customSortRadioButton.ShowHelp"))));
			this.customSortRadioButton.UseVisualStyleBackColor = true;
			this.customSortRadioButton.CheckedChanged += new System.EventHandler(this.customSortRadioButton_CheckedChanged);
			// 
			// standardSortRadioButton
			// 
			resources.ApplyResources(this.standardSortRadioButton, "standardSortRadioButton");
			this.standardSortRadioButton.Checked = true;
			this.standardSortRadioButton.Name = "standardSortRadioButton";
			this.helpProvider.SetShowHelp(this.standardSortRadioButton, ((bool)(resources.GetObject("standardSortRadioButton.ShowHelp"))));
			this.standardSortRadioButton.TabStop = true;
			this.standardSortRadioButton.UseVisualStyleBackColor = true;
			this.standardSortRadioButton.CheckedChanged += new System.EventHandler(this.standardSortRadioButton_CheckedChanged);
			// 
			// sortColumnsLabel
			// 
			resources.ApplyResources(this.sortColumnsLabel, "sortColumnsLabel");
			this.sortColumnsLabel.Name = "sortColumnsLabel";
			this.helpProvider.SetShowHelp(this.sortColumnsLabel, ((bool)(resources.GetObject("sortColumnsLabel.ShowHelp"))));
			// 
			// columnsAndHierarchiesLabel
			// 
			resources.ApplyResources(this.columnsAndHierarchiesLabel, "columnsAndHierarchiesLabel");
			this.columnsAndHierarchiesLabel.Name = "columnsAndHierarchiesLabel";
			this.helpProvider.SetShowHelp(this.columnsAndHierarchiesLabel, ((bool)(resources.GetObject("columnsAndHierarchiesLabel.ShowHelp"))));
			// 
			// searchTextBox
			// 
			resources.ApplyResources(this.searchTextBox, "searchTextBox");
			this.searchTextBox.Name = "searchTextBox";
			this.helpProvider.SetShowHelp(this.searchTextBox, ((bool)(resources.GetObject("searchTextBox.ShowHelp"))));
			this.searchTextBox.TextChanged += new System.EventHandler(this.searchTextBox_TextChanged);
			this.searchTextBox.Enter += new System.EventHandler(this.searchTextBox_Enter);
			this.searchTextBox.Leave += new System.EventHandler(this.searchTextBox_Leave);
			// 
			// propertiesGridView
			// 
			this.propertiesGridView.AllowUserToAddRows = false;
			this.propertiesGridView.AllowUserToDeleteRows = false;
			this.propertiesGridView.AllowUserToResizeRows = false;
			resources.ApplyResources(this.propertiesGridView, "propertiesGridView");
			this.propertiesGridView.BackgroundColor = System.Drawing.SystemColors.Window;
			this.propertiesGridView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.propertiesGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.propertiesGridView.ContextMenuStrip = this.visibilityMenu;
			this.propertiesGridView.Name = "propertiesGridView";
			this.propertiesGridView.ReadOnly = true;
			this.propertiesGridView.RowHeadersVisible = false;
			this.propertiesGridView.RowTemplate.Height = 18;
			this.propertiesGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.propertiesGridView.ShowEditingIcon = false;
			this.helpProvider.SetShowHelp(this.propertiesGridView, ((bool)(resources.GetObject("propertiesGridView.ShowHelp"))));
			this.propertiesGridView.StandardTab = true;
			// 
			// visibilityMenu
			// 
			this.visibilityMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.nameToolStripMenuItem,
			this.toolStripSeparator1,
			this.moreToolStripMenuItem});
			this.visibilityMenu.Name = "visibilityMenu";
			this.visibilityMenu.ShowCheckMargin = true;
			this.helpProvider.SetShowHelp(this.visibilityMenu, ((bool)(resources.GetObject("visibilityMenu.ShowHelp"))));
			this.visibilityMenu.ShowImageMargin = false;
			resources.ApplyResources(this.visibilityMenu, "visibilityMenu");
			// 
			// nameToolStripMenuItem
			// 
			this.nameToolStripMenuItem.Checked = true;
			this.nameToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
			resources.ApplyResources(this.nameToolStripMenuItem, "nameToolStripMenuItem");
			this.nameToolStripMenuItem.Name = "nameToolStripMenuItem";
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
			// 
			// moreToolStripMenuItem
			// 
			this.moreToolStripMenuItem.Name = "moreToolStripMenuItem";
			resources.ApplyResources(this.moreToolStripMenuItem, "moreToolStripMenuItem");
			this.moreToolStripMenuItem.Click += new System.EventHandler(this.moreToolStripMenuItem_Click);
			// 
			// deleteButton
			// 
			resources.ApplyResources(this.deleteButton, "deleteButton");
			this.deleteButton.Name = "deleteButton";
			this.helpProvider.SetShowHelp(this.deleteButton, ((bool)(resources.GetObject("deleteButton.ShowHelp"))));
			this.deleteButton.UseVisualStyleBackColor = true;
			this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
			// 
			// insertColumnContextMenu
			// 
			this.insertColumnContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.calculatedColumnToolStripMenuItem,
			this.binnedColumnToolStripMenuItem,
			this.insertHierarchyDataProperties});
			this.insertColumnContextMenu.Name = "insertColumnContextMenu";
			this.helpProvider.SetShowHelp(this.insertColumnContextMenu, ((bool)(resources.GetObject("insertColumnContextMenu.ShowHelp"))));
			resources.ApplyResources(this.insertColumnContextMenu, "insertColumnContextMenu");
			// 
			// calculatedColumnToolStripMenuItem
			// 
			this.calculatedColumnToolStripMenuItem.Name = "calculatedColumnToolStripMenuItem";
			resources.ApplyResources(this.calculatedColumnToolStripMenuItem, "calculatedColumnToolStripMenuItem");
			this.calculatedColumnToolStripMenuItem.Tag = "insertCalculatedColumn";
			this.calculatedColumnToolStripMenuItem.Click += new System.EventHandler(this.calculatedColumnToolStripMenuItem_Click);
			// 
			// binnedColumnToolStripMenuItem
			// 
			this.binnedColumnToolStripMenuItem.Name = "binnedColumnToolStripMenuItem";
			resources.ApplyResources(this.binnedColumnToolStripMenuItem, "binnedColumnToolStripMenuItem");
			this.binnedColumnToolStripMenuItem.Tag = "insertBinnedColumn";
			this.binnedColumnToolStripMenuItem.Click += new System.EventHandler(this.binnedColumnToolStripMenuItem_Click);
			// 
			// insertHierarchyDataProperties
			// 
			this.insertHierarchyDataProperties.Name = "insertHierarchyDataProperties";
			resources.ApplyResources(this.insertHierarchyDataProperties, "insertHierarchyDataProperties");
			this.insertHierarchyDataProperties.Tag = "!NoHandler";
			this.insertHierarchyDataProperties.Click += new System.EventHandler(this.insertHierarchyDataProperties_Click);
			// 
			// errorProvider
			// 
			this.errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
			this.errorProvider.ContainerControl = this;
			// 
			// searchTimer
			// 
			this.searchTimer.Tick += new System.EventHandler(this.searchTimer_Tick);
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.propertiesGridView);
			this.panel1.Controls.Add(this.searchTextBox);
			this.panel1.Controls.Add(this.deleteButton);
			this.panel1.Controls.Add(this.insertColumnButton);
			this.panel1.Controls.Add(this.columnsAndHierarchiesLabel);
			this.panel1.Controls.Add(this.tabControl);
			this.panel1.Controls.Add(this.applyButton);
			this.panel1.Controls.Add(this.helpButton);
			this.panel1.Controls.Add(this.okButton);
			this.panel1.Controls.Add(this.cancelButton);
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Name = "panel1";
			this.helpProvider.SetShowHelp(this.panel1, ((bool)(resources.GetObject("panel1.ShowHelp"))));
			// 
			// tableSelector
			// 
			resources.ApplyResources(this.tableSelector, "tableSelector");
			this.tableSelector.BackColor = System.Drawing.SystemColors.ControlDark;
			this.tableSelector.Name = "tableSelector";
			this.tableSelector.SelectedItem = null;
			this.helpProvider.SetShowHelp(this.tableSelector, ((bool)(resources.GetObject("tableSelector.ShowHelp"))));
			this.tableSelector.SelectedIndexChanged += new System.EventHandler<System.EventArgs>(this.tableSelector_SelectedIndexChanged);
			this.tableSelector.SelectedIndexChanging += new System.ComponentModel.CancelEventHandler(this.tableSelector_SelectedIndexChanging);
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// DataPropertiesDialog
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.tableSelector);
			this.Controls.Add(this.panel1);
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DataPropertiesDialog";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DataPropertiesDialog_FormClosing);
			this.Load += new System.EventHandler(this.DataPropertiesDialog_Load);
			this.generalTabPage.ResumeLayout(false);
			this.generalTabPage.PerformLayout();
			this.columnPropertiesTabPage.ResumeLayout(false);
			this.columnPropertiesTabPage.PerformLayout();
			this.tabControl.ResumeLayout(false);
			this.formattingTabPage.ResumeLayout(false);
			this.geocodingTabPage.ResumeLayout(false);
			this.geocodingTabPage.PerformLayout();
			this.sortOrderTabPage.ResumeLayout(false);
			this.sortOrderTabPage.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.propertiesGridView)).EndInit();
			this.visibilityMenu.ResumeLayout(false);
			this.insertColumnContextMenu.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.ResumeLayout(false);
		}

		#endregion

		/// <summary>
		/// A <see cref="StringSortOrderComparer"/> implements the <see cref="IComparer"/> interface with a given
		/// sort order.
		/// </summary>
		private class StringSortOrderComparer : IComparer
		{
			/// <summary>
			/// 1 for ascending and -1 for descending; this file builds the comparer only with one
			/// of those two orders.
			/// </summary>
			int sortModifier;
			readonly private IComparer<string> comparer;

			public StringSortOrderComparer(SortOrder sortOrder)
			{
				if (sortOrder == SortOrder.Ascending)
				{
					sortModifier = 1;
				}
				else if (sortOrder == SortOrder.Descending)
				{
					sortModifier = -1;
				}
				// Compares case-insensitively in the current culture through
				// NaturalStringNonDataComparer.
				this.comparer = new NaturalStringNonDataComparer(StringComparer.CurrentCultureIgnoreCase);
			}

			/// <summary>
			/// Multiplies the comparison by the modifier. Example: comparing a with b gives a
			/// negative result, which turns positive when descending, so b sorts first.
			/// </summary>
			public int Compare(object x, object y)
			{
				return (this.comparer.Compare((string)x, (string)y)) * this.sortModifier;
			}
		}
	}
}
