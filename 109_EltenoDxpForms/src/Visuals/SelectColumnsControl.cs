/*
 * Lets the user build an ordered list of data columns for a plot axis or table. Columns picked in
 * a searchable selector of the current data table are copied into an owner-drawn list box, where
 * they can be removed, reordered and given aggregation, binning or hierarchy-level settings. One
 * of the Init overloads must run first. Each builds an axis adapter describing what the target
 * supports, recreates the ListBoxHelper that wraps the list box, refreshes the data table combo
 * box and the available columns, then fills the list. Each edit raises its specific event when
 * that event has subscribers and otherwise raises ExpressionsChanged. Refreshes of buttons, filter
 * and settings panel requested between BeginUpdate and EndUpdate are queued and run once, when the
 * outermost block ends.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.SelectColumns;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Data.VirtualColumns;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Forms.Data.Transformations.Common;
using Timing=Elteno.Dxp.Internal.Utilities.Timing;

namespace Elteno.Dxp.Forms.Visuals {
	/// <summary>
	/// Control built up by an available DataColumns dataview and a listbox.
	/// The dataviews content can be moved to the listbox and back again.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class SelectColumnsControl : UserControl {
		/// <summary>
		/// An EventArgs for when expressions are to be updated.
		/// </summary>
		internal class ExpressionListEventArgs : EventArgs {
			private readonly PlotExpressionParsed expressions;

			/// <summary>
			/// Creates an instance of SelectColumnsControl.ExpressionListEventArgs.
			/// </summary>
			/// <param name="expressions">The expressions to update.</param>
			public ExpressionListEventArgs(PlotExpressionParsed expressions) {
				this.expressions = expressions;
			}

			/// <summary>
			/// The expressions to update.
			/// </summary>
			public PlotExpressionParsed Expressions {
				get { return expressions; }
			}
		}

		/// <summary>
		/// An EventArgs for when index lists are to be updated.
		/// </summary>
		internal class IndexListEventArgs : EventArgs {
			private readonly IList<int> indices;

			/// <summary>
			/// Creates an instance of SelectColumnsControl.IndexListEventArgs.
			/// </summary>
			/// <param name="indices">The indices to update.</param>
			public IndexListEventArgs(IList<int> indices) {
				this.indices = indices;
			}

			/// <summary>
			/// The indices to update.
			/// </summary>
			public IList<int> Indices {
				get { return indices; }
			}
		}

		/// <summary>
		/// An EventArgs for when expression should be recalculated.
		/// </summary>
		internal class UseHeuristicsEventArgs : EventArgs {
			private readonly bool useHeuristics;
			/// <summary>
			/// A value of -1 in either index means no range is given; AddToSelected passes the
			/// first and last list positions of the items it appended.
			/// </summary>
			private readonly int indexOfFirstAdded;
			private readonly int indexOfLastAdded;

			/// <summary>
			/// Creates an instance of SelectColumnsControl.UseHeuristicsEventArgs.
			/// </summary>
			/// <param name="useHeuristics">A flag indicating whether heuristics should be used.</param>
			/// <param name="indexOfFirstAdded">The index of the first added item, or -1.</param>
			/// <param name="indexOfLastAdded">The index of the last added item, or -1.</param>
			public UseHeuristicsEventArgs(bool useHeuristics, int indexOfFirstAdded = -1, int indexOfLastAdded = -1) {
				this.useHeuristics = useHeuristics;
				this.indexOfFirstAdded = indexOfFirstAdded;
				this.indexOfLastAdded = indexOfLastAdded;
			}

			/// <summary>
			/// A flag indicating whether heuristics should be used.
			/// </summary>
			public bool UseHeuristics {
				get { return useHeuristics; }
			}

			/// <summary>
			/// The index of the first added item, or -1.
			/// </summary>
			public int IndexOfFirstAdded {
				get { return indexOfFirstAdded; }
			}

			/// <summary>
			/// The index of the last added item, or -1.
			/// </summary>
			public int IndexOfLastAdded {
				get { return indexOfLastAdded; }
			}
		}

		/// <summary>
		/// An expressions list changed event handler.
		/// </summary>
		public event EventHandler<ExpressionListEventArgs> ExpressionsAdded;
		/// <summary>
		/// An expressions removed all event handler.
		/// </summary>
		public event EventHandler ExpressionsAllRemoved;
		/// <summary>
		/// An expressions list changed event handler.
		/// </summary>
		public event EventHandler<UseHeuristicsEventArgs> ExpressionsChanged;
		/// <summary>
		/// An expressions list changed event handler.
		/// </summary>
		public event EventHandler<IndexListEventArgs> ExpressionsMovedDown;
		/// <summary>
		/// An expressions list changed event handler.
		/// </summary>
		public event EventHandler<IndexListEventArgs> ExpressionsMovedUp;
		/// <summary>
		/// An expressions list changed event handler.
		/// </summary>
		public event EventHandler<IndexListEventArgs> ExpressionsRemoved;

		/// <summary>
		/// Items that SetColumnSelectorFilter always puts ahead of any other filter items; only
		/// SetPersistentFilter and ClearPersistentFilter change it.
		/// </summary>
		private readonly List<DataTableItem> persistentFilter = new List<DataTableItem>();

		/// <summary>
		/// Built anew by each Init overload; its flags decide which buttons show, whether adding
		/// replaces the list, and which implicit and aggregation options are offered.
		/// </summary>
		private SelectColumnsAdapter.AxisAdapter axis;
		/// <summary>
		/// The table whose columns the selector shows; it differs from mainDataTable only when
		/// secondary tables exist and another one is picked in the combo box.
		/// </summary>
		private DataTable currentDataTable;
		private IAdditionalColumnSettingsPanel customAdditionalSettingsPanel;

		/// <summary>
		/// Nesting depth of BeginUpdate blocks; updateDoneActions is a live list only while this is
		/// above zero.
		/// </summary>
		private int updatingCount;
		private List<Action> updateDoneActions;
		private DataTable mainDataTable;
		private IList<DataTable> secondaryDataTables;
		/// <summary>
		/// Recreated by each InternalInit, so it is null until the first Init call.
		/// </summary>
		private ListBoxHelper selectedColumns;
		/// <summary>
		/// When true, the items in the selected list are passed to the selector's filter after each
		/// add or remove; SetFilter turns it off.
		/// </summary>
		private bool useFilter;

		private IContainer components;
		private TableLayoutPanel tableLayoutPanel;
		private Label availableColumnsLabel;
		private Panel buttonPanel;
		private Button addButton;
		private Button removeButton;
		private Button removeAllButton;
		private Button moveDownButton;
		private Button moveUpButton;
		private Label selectedColumnsLabel;
		private Panel additionalSettingsPanel;
		private Label additionalSettingsLabel;
		private Panel aggregationAutoBinPanel;
		private ComboBox aggregationComboBox;
		private Label aggregationLabel;
		private NumericUpDown numberOfBinsSpinButton;
		private Label numberOfBinsLabel;
		private CheckBox autoBinCheckBox;
		private Panel hierarchyPanel;
		private Label hierarchyLevelLabel;
		private TrackBar hierarchyTrackBar;
		private ToolTipListBox selectedColumnsListBox;
		private DataViewColumnSelector availableColumnsSelector;
		private ToolTip tooltip;
		private ErrorProvider errorProvider;
		private Button setButton;
		private Panel dataTableSelectorPanel;
		private Label dataTableLabel;
		private ComboBox dataTableSelectorComboBox;

		/// <summary>
		/// Creates an instance of SelectColumnsControl.
		/// </summary>
		public SelectColumnsControl() {
			InitializeComponent();
			// InternalInit overwrites this from the axis flags; the empty secondary list set below
			// hides the data table row until tables are supplied.
			availableColumnsSelector.MultipleSelection = true;
			useFilter = true;
			SecondaryDataTables = new List<DataTable>();
		}

		/// <summary>
		/// The currently used column include predicate.
		/// </summary>
		public Predicate<IDataColumn> ColumnIncludePredicate {
			get { return availableColumnsSelector.ColumnIncludePredicate; }
			set { availableColumnsSelector.ColumnIncludePredicate = value; }
		}

		/// <summary>
		/// The expressions for the current selection state of the control.
		/// </summary>
		public PlotExpressionParsed Expressions {
			// Rebuilt from the list box items on each read; an empty list yields
			// PlotExpressionParsed.EmptyContinuous.
			get { return selectedColumns.GetExpressions(); }
		}

		/// <summary>
		/// Sets the DataTables that are to be available from the combobox view control.
		/// </summary>
		public IList<DataTable> SecondaryDataTables {
			get { return secondaryDataTables; }
			set {
				secondaryDataTables = value;
				// Row 0 holds the data table combo box; a height of 0 hides it when there is only
				// the main table to choose from.
				tableLayoutPanel.RowStyles[0].Height = secondaryDataTables.Count > 0 ? 44 : 0;
			}
		}

		/// <summary>
		/// Indicates if the available DataColumn list should show the DateParts.
		/// </summary>
		public bool ShowDateParts {
			get { return availableColumnsSelector.ShowDateParts; }
			set { availableColumnsSelector.ShowDateParts = value; }
		}

		/// <summary>
		/// Indicates if the available columns list should show hierarchies.
		/// </summary>
		public bool ShowHierarchies {
			get { return availableColumnsSelector.ShowHierarchies; }
			set { availableColumnsSelector.ShowHierarchies = value; }
		}

		/// <summary>
		/// Indicates if the move up/move down buttons should be visible.
		/// </summary>
		public bool ShowMoveUpDown {
			get { return moveDownButton.Visible || moveUpButton.Visible; }
			set {
				moveDownButton.Visible = value;
				moveUpButton.Visible = value;
			}
		}

		/// <summary>
		/// Indicates if the available DataColumn list should show the virtual columns.
		/// </summary>
		public bool ShowVirtualColumns {
			get { return availableColumnsSelector.ShowVirtualColumns; }
			set { availableColumnsSelector.ShowVirtualColumns = value; }
		}

		/// <summary>
		/// Indicates if the available DataColumn list should use selected columns as filter.
		/// </summary>
		public bool UseFilter {
			get { return useFilter; }
			set { useFilter = value; }
		}

		/// <summary>
		/// Clears any set DataType filter.
		/// </summary>
		public void ClearDataTypeFilter() {
			// A null predicate lets the selector include columns of every data type.
			availableColumnsSelector.ColumnIncludePredicate = null;
		}

		/// <summary>
		/// Clears the filter.
		/// </summary>
		public void ClearFilter() {
			availableColumnsSelector.ClearFilter();
		}

		/// <summary>
		/// Clears any set persistent filter.
		/// </summary>
		public void ClearPersistentFilter() {
			persistentFilter.Clear();
		}

		/// <summary>
		/// Initializes the control with the given DataTable, an axis and its expressions.
		/// </summary>
		/// <param name="dataTable">The DataTable to use.</param>
		/// <param name="axis">The axis to use.</param>
		/// <param name="expressions">The expressions to use for the listbox.</param>
		public void Init(DataTable dataTable, IDataAxis axis, PlotExpressionParsed expressions) {
			// The adapter wraps the caller's axis, so the capabilities come from that axis instead
			// of explicit flags.
			this.axis = new SelectColumnsAdapter.AxisAdapter(axis);
			InternalInit(dataTable, expressions);
		}

		/// <summary>
		/// Initializes the control with the given DataTable, its expressions and settings for
		/// implicit expressions and aggregation methods.
		/// </summary>
		/// <param name="dataTable">The DataTable to use.</param>
		/// <param name="expressions">The expressions to use for the listbox.</param>
		/// <param name="shouldIncludeColumnNamesExpression">
		/// A flag indicating whether to include an expression on column names.
		/// </param>
		/// <param name="supportsSplit">A flag indicating whether to support multiple expressions.</param>
		/// <param name="supportsAggregation">A flag indicating whether to support aggregation.</param>
		/// <param name="shouldIncludeRowNumberExpression">
		/// A flag indicating whether to include an expression on row number.
		/// </param>
		/// <param name="supportsMultipleExpressions">
		/// A flag indicating whether to include multiple expressions.
		/// </param>
		/// <param name="supportsNoExpressions">
		/// A flag indicating whether the control supports no expressions at all.
		/// </param>
		/// <param name="aggregationTypeSupport">
		/// Indicating the supported columns of aggregation.
		/// </param>
		/// <param name="supportsCategorical">
		/// A flag indicating if categorical expressions should be allowed.
		/// </param>
		public void Init(
				DataTable dataTable,
				PlotExpressionParsed expressions,
				bool shouldIncludeColumnNamesExpression,
				bool supportsSplit,
				bool supportsAggregation,
				bool shouldIncludeRowNumberExpression,
				bool supportsMultipleExpressions,
				bool supportsNoExpressions,
				SelectColumnsAdapter.AggregationTypeSupport aggregationTypeSupport,
				bool supportsCategorical) {
			axis = new SelectColumnsAdapter.AxisAdapter(
				shouldIncludeColumnNamesExpression,
				supportsSplit,
				supportsAggregation,
				shouldIncludeRowNumberExpression,
				supportsMultipleExpressions,
				supportsNoExpressions,
				aggregationTypeSupport,
				supportsCategorical);
			InternalInit(dataTable, expressions);
		}

		/// <summary>
		/// Initializes the control with the given DataTable and its expressions.
		/// </summary>
		/// <param name="dataTable">The DataTable to use.</param>
		/// <param name="expressions">The expressions to use for the listbox.</param>
		public void Init(DataTable dataTable, PlotExpressionParsed expressions) {
			// A hidden settings panel makes UpdateAdditionalSettingsStatus return at once, and the
			// selected list is stretched over the freed row.
			HideAdditionalSettings();

			axis = new SelectColumnsAdapter.AxisAdapter(
				false, // no implicit ColumnNames
				false, // no columns split,
				false, // no aggregation,
				false, // no implicit RowNumber
				true, // multiple columns
				true, // no expressions
				default(SelectColumnsAdapter.AggregationTypeSupport), // no type of columns to aggregate
				false); // no categorical
			InternalInit(dataTable, expressions);
		}

		/// <summary>
		/// Initializes the control with the given DataTable and its expressions, and a custom
		/// panel to display instead of the default additional settings panel.
		/// </summary>
		/// <param name="dataTable">The DataTable to use.</param>
		/// <param name="expressions">The expressions to use for the listbox.</param>
		/// <param name="additionalSettingsControl">A custom additional settings panel.</param>
		public void Init(DataTable dataTable, PlotExpressionParsed expressions, IAdditionalColumnSettingsPanel additionalSettingsControl) {
			// Storing a custom panel makes UpdateAdditionalSettingsStatus skip the built-in
			// aggregation, binning and hierarchy controls; selection changes are forwarded to it
			// by SelectedColumnsListBoxSelectedIndexChanged instead.
			customAdditionalSettingsPanel = additionalSettingsControl;

			axis = new SelectColumnsAdapter.AxisAdapter(
				false, // no implicit ColumnNames
				false, // no columns split,
				false, // no aggregation,
				false, // no implicit RowNumber
				true, // multiple columns
				true, // no expressions
				default(SelectColumnsAdapter.AggregationTypeSupport), // no type of columns to aggregate
				false); // no categorical

			InternalInit(dataTable, expressions);
			// Must follow the assignment above, since it reads customAdditionalSettingsPanel to
			// replace the children of the settings panel.
			SetupAdditionalSettingsPanel();
		}

		/// <summary>
		/// Initializes the control with the given table plot, and a custom panel to display
		/// instead of the default additional settings panel.
		/// </summary>
		/// <param name="tablePlot">The TablePlot to use.</param>
		/// <param name="additionalSettingsControl">A custom additional settings panel.</param>
		public void Init(TablePlotBase tablePlot, IAdditionalColumnSettingsPanel additionalSettingsControl) {
			customAdditionalSettingsPanel = additionalSettingsControl;

			axis = new SelectColumnsAdapter.AxisAdapter(
				false, // no implicit ColumnNames
				false, // no columns split,
				false, // no aggregation,
				false, // no implicit RowNumber
				true, // multiple columns
				true, // no expressions
				default(SelectColumnsAdapter.AggregationTypeSupport), // no type of columns to aggregate
				false); // no categorical

			// The plot's virtual columns go to the selector, and the list is filled from the
			// plot's table columns rather than from expressions; a table column with neither a
			// data column nor a virtual column is skipped.
			InternalInit(tablePlot.Data.DataTableReference, tablePlot.VirtualColumnProducers.GetVirtualColums(), delegate {
				using (Timing.BeginBlock("PopulateFromTableColumns")) {
					if (mainDataTable != null) {
						var items = new List<DataTableItem>();
						foreach (var tableColumn in tablePlot.TableColumns) {
							if (tableColumn.DataColumn != null) {
								items.Add(new DataColumnDataTableItem(mainDataTable, tableColumn.DataColumn, tableColumn.DataColumn.QualifiedName, null));
							}
							else if (tableColumn.VirtualColumn != null) {
								items.Add(new VirtualColumnDataTableItem(tableColumn.VirtualColumn));
							}
						}
						// Adding all items in one call leaves only the last one selected, which
						// InternalInit then replaces by the saved or first index.
						selectedColumns.Add(items);
					}
				}
			});

			SetupAdditionalSettingsPanel();
		}

		/// <summary>
		/// Sets the filter of available columns to use.
		/// </summary>
		/// <param name="dataTypes">The accepted data types for the filter.</param>
		public void SetDataTypeFilter(IList<DataType> dataTypes) {
			// The predicate keeps a reference to the list, so a null list excludes every column,
			// and later changes to the list affect filtering.
			availableColumnsSelector.ColumnIncludePredicate = delegate(IDataColumn column) {
				return dataTypes != null && dataTypes.Contains(column.Properties.DataType);
			};
		}

		/// <summary>
		/// Set an error message to display on the "Selected columns:" label.
		/// </summary>
		/// <param name="errorMessage">The error message to set.</param>
		public void SetErrorOnSelectedColumns(string errorMessage) {
			// An empty message clears the error icon, as ErrorProvider does for any control.
			errorProvider.SetError(selectedColumnsLabel, errorMessage);
		}

		/// <summary>
		/// Sets the filter for available columns manually. Overrides any default filter based
		/// on present selected columns.
		/// </summary>
		/// <param name="filterItems">The items to use for the filter.</param>
		public void SetFilter(IList<DataTableItem> filterItems) {
			// Setting a manual filter turns off filtering by selected columns.
			useFilter = false;
			// Persistent items are still prepended by SetColumnSelectorFilter.
			SetColumnSelectorFilter(filterItems);
		}

		/// <summary>
		/// Sets filter for available columns that are to remain active even after a default
		/// filter has been replaced by a manual one. Any persistent filter will always be used,
		/// regardless of other filter types.
		/// </summary>
		/// <param name="filterItems">The items to use for the filter.</param>
		public void SetPersistentFilter(IList<DataTableItem> filterItems) {
			persistentFilter.Clear();
			persistentFilter.AddRange(filterItems);
			// The selector filter is rebuilt from the new persistent items plus the current
			// selected list, whatever UseFilter is set to; Init must have run, since
			// selectedColumns is read.
			SetColumnSelectorFilter(selectedColumns.Items);
		}

		/// <summary>
		/// Selects certain indices in the selected columns based on the given criteria.
		/// </summary>
		/// <param name="selected">Criteria for which selected columns to select.</param>
		public void SetSelectedAxisExpression(Predicate<AxisExpressionParsed> selected) {
			// Positions in AxisExpressions are used directly as list indices, so matches map onto
			// list rows by order.
			PlotExpressionParsed expressions = selectedColumns.GetExpressions();

			var selectedIndices = new List<int>();
			int index = 0;
			foreach (AxisExpressionParsed ape in expressions.AxisExpressions) {
				if (selected(ape)) {
					selectedIndices.Add(index);
				}
				index++;
			}

			// A null handler leaves SelectedIndexChanged attached, so the selection change updates
			// button and settings status as a user click would.
			selectedColumns.SetSelection(selectedIndices, null);
		}

		private void AddButtonClick(object sender, EventArgs e) {
			AddToSelected();
		}

		private void AddToSelected() {
			try {
				BeginUpdate();
				// For single-expression axes the Set button replaces the current column, so
				// firstIndex below becomes 0.
				if (!axis.SupportsMultipleExpressions) {
					selectedColumns.RemoveAll();
				}
				var selectedItems = availableColumnsSelector.GetSelectedItems();
				// Example: with 2 items in the list and 3 added, firstIndex is 2 and lastIndex 4,
				// the range reported through ExpressionsChanged.
				int firstIndex = selectedColumns.Items.Count;
				selectedColumns.Add(selectedItems);
				int lastIndex = selectedColumns.Items.Count - 1;
				UpdateFilter();
				UpdateControlStatus();
				// ExpressionsAdded receives only the newly added items' expressions;
				// ExpressionsChanged is raised only when nobody handles ExpressionsAdded.
				if (ExpressionsAdded != null) {
					PlotExpressionParsed expressions = SelectColumnsAdapter.GetExpressionFromDataTableItems(selectedItems);
					ExpressionsAdded(this, new ExpressionListEventArgs(expressions));
				}
				else {
					RaiseExpressionsChanged(false, firstIndex, lastIndex);
				}
				// The selector is reset to its first column and focus moves to the Add button
				// after each add.
				if (availableColumnsSelector.ColumnCount > 0) {
					availableColumnsSelector.ClearSelection();
					availableColumnsSelector.Select(0);
				}
				addButton.Select();
			}
			finally {
				// EndUpdate runs the filter, button and settings refreshes queued above, once,
				// after the event handlers have run.
				EndUpdate();
			}
		}

		private void AggregationComboBoxSelectedIndexChanged(object sender, EventArgs e) {
			ChangeAggregation();
		}

		private void AutoBinCheckBoxCheckedChanged(object sender, EventArgs e) {
			ChangeAutoBinning();
		}

		private void AvailableColumnsSelectorColumnSelectionChanged(object sender, EventArgs e) {
			try {
				BeginUpdate();
				UpdateControlStatus();
			}
			finally {
				EndUpdate();
			}
		}

		private void AvailableColumnsSelectorColumnSelectionDoubleClick(object sender, EventArgs e) {
			AddToSelected();
		}

		private void ChangeAggregation() {
			try {
				BeginUpdate();
				var items = selectedColumns.SelectedItems;
				// Writes the chosen method's name onto each selected item, then re-inserts those
				// rows so the list shows their new text.
				var method = ((SelectColumnsAdapter.AggregationMethodWrapper) aggregationComboBox.SelectedItem).Name;
				foreach (var item in items) {
					((DataColumnDataTableItem) item).Aggregation = method;
				}
				// The handler is detached during the refresh so re-selecting rows does not
				// re-enter the selection logic.
				selectedColumns.ForceRefreshOfSelection(SelectedColumnsListBoxSelectedIndexChanged);
				UpdateControlStatus();
				RaiseExpressionsChanged(false);
			}
			finally {
				EndUpdate();
			}
		}

		private void ChangeAutoBinning() {
			try {
				BeginUpdate();
				// CheckBox.Checked is true for both Checked and Indeterminate, so only Unchecked
				// writes -1, which marks an item as not binned.
				foreach (DataColumnDataTableItem item in selectedColumns.SelectedItems) {
					if (autoBinCheckBox.Checked) {
						item.Bins = (int) numberOfBinsSpinButton.Value;
					}
					else {
						item.Bins = -1;
					}
				}
				selectedColumns.ForceRefreshOfSelection(SelectedColumnsListBoxSelectedIndexChanged);
				UpdateControlStatus();
				RaiseExpressionsChanged(false);
			}
			finally {
				EndUpdate();
			}
		}

		private void ChangeHierarchyLevel() {
			try {
				BeginUpdate();
				((HierarchyDataTableItem) selectedColumns.SelectedItems[0]).Level = hierarchyTrackBar.Value;
				selectedColumns.ForceRefreshOfSelection(SelectedColumnsListBoxSelectedIndexChanged);
				UpdateControlStatus();
				// Indices are captured before the event and restored after it, so the list ends
				// with the same rows selected whatever the handlers did to the selection.
				var selectedIndices = selectedColumns.SelectedIndices;
				RaiseExpressionsChanged(false);
				selectedColumns.SetSelection(selectedIndices, SelectedColumnsListBoxSelectedIndexChanged);
			}
			finally {
				EndUpdate();
			}
		}

		private void DataTableSelectorComboBoxSelectedIndexChanged(object sender, EventArgs e) {
			// Changing the table only refreshes the available columns; the selected list keeps its
			// items from whichever tables they came from.
			currentDataTable = (DataTable) dataTableSelectorComboBox.SelectedItem;
			UpdateAvailableColumns();
		}

		private void HideAdditionalSettings() {
			additionalSettingsPanel.Visible = false;
			// With the settings panel hidden, the selected list spans rows 2 and 3.
			tableLayoutPanel.SetRowSpan(selectedColumnsListBox, 2);
		}

		private void HierarchyTrackBarScroll(object sender, EventArgs e) {
			ChangeHierarchyLevel();
		}

		private void InternalInit(DataTable dataTable, PlotExpressionParsed expressions) {
			// The list is filled after InternalInit has assigned the selector's virtual columns,
			// which the expressions are resolved against; nothing is added when the table is null.
			InternalInit(dataTable, null, delegate {
				using (Timing.BeginBlock("PopulateFromExpressions")) {
					if (mainDataTable != null) {
						selectedColumns.Add(expressions, mainDataTable, availableColumnsSelector.VirtualColumns);
					}
				}
			});
		}

		private void InternalInit(DataTable dataTable, IEnumerable<VirtualColumn> virtualColumns, Action populateSelectedColumns) {
			using (Timing.BeginBlock("SelectColumnsControl.Init")) {

				// With secondary tables, an earlier choice in the combo box survives
				// re-initialisation; otherwise the selector shows the main table.
				mainDataTable = dataTable;
				if (secondaryDataTables != null && secondaryDataTables.Count > 0) {
					currentDataTable = currentDataTable ?? dataTable;
				}
				else {
					currentDataTable = dataTable;
				}

				availableColumnsSelector.MultipleSelection = axis.SupportsMultipleExpressions;
				var vcs = virtualColumns == null ? new List<VirtualColumn>() : virtualColumns.ToList();
				availableColumnsSelector.VirtualColumns = vcs;

				addButton.Visible = axis.SupportsMultipleExpressions;
				setButton.Visible = !axis.SupportsMultipleExpressions;

				moveUpButton.Visible = axis.SupportsMultipleExpressions;
				moveDownButton.Visible = axis.SupportsMultipleExpressions;

				selectedColumnsLabel.Text = axis.SupportsMultipleExpressions ? Properties.Resources.SelectedColumns : Properties.Resources.SelectedColumn;

				removeAllButton.Visible = axis.SupportsMultipleExpressions;
				removeButton.Visible = axis.SupportsNoExpressions;

				// The old helper's selection is read before the new helper clears the list box, so
				// a second Init restores the same row positions.
				IList<int> selectedIndices = null;
				if (selectedColumns != null) {
					selectedIndices = selectedColumns.SelectedIndices;
				}
				selectedColumns = new ListBoxHelper(selectedColumnsListBox);

				// Setting SelectedIndex in UpdateDataTableSelector can raise the combo box's
				// SelectedIndexChanged, which itself refreshes the available columns; the explicit
				// call below also covers the case with no secondary tables.
				UpdateDataTableSelector();
				UpdateAvailableColumns();

				populateSelectedColumns();

				// The filter is applied after populating so it reflects the items just added.
				if (useFilter) {
					SetColumnSelectorFilter(selectedColumns.Items);
				}

				if (selectedIndices != null) {
					selectedColumns.SetSelection(selectedIndices, null);
				}
				else if (selectedColumns.HasItems) {
					// new int[1] holds a single 0, so a freshly filled list starts with its first
					// item selected.
					selectedColumns.SetSelection(new int[1], null);
				}

				UpdateControlStatus();
			}
		}

		private void MoveDownButtonClick(object sender, EventArgs e) {
			MoveSelectedDown();
		}

		private void MoveSelectedDown() {
			var oldSelectedIndices = selectedColumns.SelectedIndices;
			// MoveSelectionDown detaches the handler while it rebuilds the list and returns the
			// new positions; oldSelectedIndices tells subscribers which rows moved.
			var selectedIndices = selectedColumns.MoveSelectionDown(SelectedColumnsListBoxSelectedIndexChanged);
			if (ExpressionsMovedDown != null) {
				ExpressionsMovedDown(this, new IndexListEventArgs(oldSelectedIndices));
			}
			else {
				RaiseExpressionsChanged(false);
			}
			// The moved rows are reselected with the handler detached, and UpdateButtonStatus then
			// runs directly, since no update block is open here.
			selectedColumns.SetSelection(selectedIndices, SelectedColumnsListBoxSelectedIndexChanged);
			UpdateButtonStatus();
		}

		private void MoveSelectedUp() {
			var oldSelectedIndices = selectedColumns.SelectedIndices;
			// Mirror of MoveSelectedDown, with ExpressionsMovedUp as the specific event.
			var selectedIndices = selectedColumns.MoveSelectionUp(SelectedColumnsListBoxSelectedIndexChanged);
			if (ExpressionsMovedUp != null) {
				ExpressionsMovedUp(this, new IndexListEventArgs(oldSelectedIndices));
			}
			else {
				RaiseExpressionsChanged(false);
			}
			selectedColumns.SetSelection(selectedIndices, SelectedColumnsListBoxSelectedIndexChanged);
			UpdateButtonStatus();
		}

		private void MoveUpButtonClick(object sender, EventArgs e) {
			MoveSelectedUp();
		}

		private void NumberOfBinsSpinButtonValueChanged(object sender, EventArgs e) {
			ChangeAutoBinning();
		}

		/// <summary>
		/// Raised only when there are subscribers; the -1 defaults mean no added range is reported.
		/// </summary>
		private void RaiseExpressionsChanged(bool useHeuristics, int indexOfFirstAdded = -1, int indexOfLastAdded = -1) {
			if (ExpressionsChanged != null) {
				ExpressionsChanged(this, new UseHeuristicsEventArgs(useHeuristics, indexOfFirstAdded, indexOfLastAdded));
			}
		}

		private void RemoveAllButtonClick(object sender, EventArgs e) {
			RemoveAllFromSelected();
		}

		private void RemoveAllFromSelected() {
			try {
				BeginUpdate();
				// The list is cleared, then the filter and status refreshes wait for EndUpdate;
				// subscribers to ExpressionsAllRemoved get no indices.
				selectedColumns.RemoveAll();
				UpdateFilter();
				UpdateControlStatus();
				if (ExpressionsAllRemoved != null) {
					ExpressionsAllRemoved(this, EventArgs.Empty);
				}
				else {
					RaiseExpressionsChanged(false);
				}
			}
			finally {
				EndUpdate();
			}
		}

		private void RemoveButtonClick(object sender, EventArgs e) {
			RemoveFromSelected();
		}

		private void RemoveFromSelected() {
			try {
				BeginUpdate();
				// SelectedIndices is a read-only copy, so it still holds the removed positions
				// after RemoveSelection.
				var selectedIndices = selectedColumns.SelectedIndices;
				if (selectedIndices.Count == 0) {
					// Returning inside try still runs the finally block, keeping BeginUpdate and
					// EndUpdate balanced.
					return;
				}
				selectedColumns.RemoveSelection();
				UpdateFilter();
				UpdateControlStatus();
				if (ExpressionsRemoved != null) {
					ExpressionsRemoved(this, new IndexListEventArgs(selectedIndices));
				}
				else {
					RaiseExpressionsChanged(false);
				}
				// Selects the row now sitting where the first removed one was. Example: removing
				// rows 1 and 2 of five selects index 1, formerly row 3; removing rows 3 and 4 puts
				// index 3 past the end, so SetSelection selects the new last row, 2.
				selectedColumns.SetSelection(new[] {selectedIndices[0]}, null);
				UpdateButtonStatus();
				// When the list is emptied, the selector's first column is selected and focus goes
				// to the Add button.
				if (selectedColumns.Items.Count == 0) {
					if (availableColumnsSelector.ColumnCount > 0) {
						availableColumnsSelector.Select(0);
					}
					addButton.Select();
				}
			}
			finally {
				EndUpdate();
			}
		}

		private void SelectedColumnsListBoxDoubleClick(object sender, EventArgs e) {
			RemoveFromSelected();
		}

		private void SelectedColumnsListBoxDrawItem(object sender, DrawItemEventArgs e) {
			// The background is drawn even when the index is out of range, which the list box can
			// pass while it is empty.
			e.DrawBackground();
			var items = selectedColumns.Items;
			if (e.Index < 0 || e.Index >= items.Count) {
				return;
			}
			var selected = (e.State & DrawItemState.Selected) != 0;
			var item = items[e.Index];
			var text = item.ToString();
			using (SolidBrush defaultForegroundTextBrush = new SolidBrush(selected ? SystemColors.HighlightText : SystemColors.WindowText)) {
				using (var stringFormat = new StringFormat(StringFormat.GenericDefault)) {
					stringFormat.LineAlignment = StringAlignment.Center;
					stringFormat.FormatFlags |= StringFormatFlags.NoWrap;
					e.Graphics.DrawString(text, e.Font, defaultForegroundTextBrush, e.Bounds, stringFormat);
					// The table name is drawn in the frame colour right after the item text, but
					// only if the measured text leaves room in the row.
					if (item.ShowDataTableName && item.DataTable != null) {
						var textSize = e.Graphics.MeasureString(text, e.Font, e.Bounds.Width, stringFormat).ToSize();
						if (e.Bounds.Width > textSize.Width) {
							// Example: a 200-pixel row whose text measures 120 leaves an 80-pixel
							// box starting at Left + 120 for the table name.
							var secondaryTextBounds = new Rectangle(e.Bounds.Left + textSize.Width, e.Bounds.Top, e.Bounds.Width - textSize.Width, e.Bounds.Height);
							ColorInfo frame = GlobalColors.Frame;
							using (var secondaryTextBrush = new SolidBrush(frame.ToColor())) {
								e.Graphics.DrawString(item.DataTable.Name, e.Font, secondaryTextBrush, secondaryTextBounds, stringFormat);
							}
						}
					}
				}
			}
			e.DrawFocusRectangle();
		}

		private void SelectedColumnsListBoxMeasureItem(object sender, MeasureItemEventArgs e) {
			// Height is the single-line text height plus 4 pixels; it is measured for each item
			// inserted, including the rows re-inserted by ForceRefreshOfSelection.
			var text = selectedColumns[e.Index].ToString();
			var size = e.Graphics.MeasureString(text, selectedColumnsListBox.Font, PointF.Empty, StringFormat.GenericDefault).ToSize();
			e.ItemHeight = size.Height + 4;
		}

		private void SelectedColumnsListBoxSelectedIndexChanged(object sender, EventArgs e) {
			try {
				BeginUpdate();
				// A custom settings panel is told about the new selection directly, since
				// UpdateAdditionalSettingsStatus leaves it alone.
				if (customAdditionalSettingsPanel != null) {
					customAdditionalSettingsPanel.SelectedColumnsChanged(selectedColumns.SelectedItems);
				}
				// No need to do anything in UpdateControlStatus if we are in an update block; any call to it will be queued and performed after EndUpdate.
				UpdateControlStatus();
			}
			finally {
				EndUpdate();
			}
		}

		private void SetButtonClick(object sender, EventArgs e) {
			AddToSelected();
		}

		private void SetColumnSelectorFilter(IEnumerable<DataTableItem> filterItems) {
			var finalFilterItems = new List<DataTableItem>();
			// Persistent items always come first and are combined with, never replaced by, the
			// given items; duplicates are not removed.
			finalFilterItems.AddRange(persistentFilter);
			finalFilterItems.AddRange(filterItems);
			availableColumnsSelector.SetFilter(finalFilterItems);
		}

		private void SetupAdditionalSettingsPanel() {
			// Requires customAdditionalSettingsPanel to be set; the default label and panels are
			// removed from the settings panel.
			var uc = customAdditionalSettingsPanel.GetUserControl();
			additionalSettingsPanel.Controls.Clear();
			additionalSettingsPanel.Controls.Add(uc);
			additionalSettingsPanel.Visible = true;
			additionalSettingsPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			additionalSettingsPanel.AutoSize = true;
			uc.Dock = DockStyle.Bottom;
			// Row 3 is sized to the custom control's height so it is shown in full.
			tableLayoutPanel.RowStyles[3].Height = uc.Height;
		}

		private void ShowAdditionalLabel(string text) {
			additionalSettingsLabel.Text = text;
			ShowAdditionalSettingsPanel(additionalSettingsLabel);
		}

		private void ShowAdditionalSettingsPanel(Control controlToShow) {
			foreach (Control c in additionalSettingsPanel.Controls) {
				// Only one child of the settings panel is visible at a time.
				c.Visible = (c == controlToShow);
			}
		}

		private void UpdateAdditionalSettingsStatus() {
			// Inside an update block the refresh is queued once and runs at EndUpdate.
			if (IsUpdating) {
				EnqueueAction(UpdateAdditionalSettingsStatus);
			}
			else {
				// Nothing to do when the panel is hidden or a custom panel replaced the built-in
				// controls.
				if (!additionalSettingsPanel.Visible || customAdditionalSettingsPanel != null) {
					return;
				}
				if (!selectedColumns.HasSelection) {
					ShowAdditionalLabel(Properties.Resources.SelectColumnsSelectAColumn);
					return;
				}
				var items = selectedColumns.SelectedItems;
				// The hierarchy panel is shown only for exactly one selected hierarchy item; a
				// multi-selection containing one falls through to the aggregation logic.
				if (items.Count == 1 && items[0] is HierarchyDataTableItem) {
					var item = (HierarchyDataTableItem) items[0];
					var hierarchyMetaData = DataColumn.GetMetadataHierarchy(item.Hierarchy);
					hierarchyTrackBar.Minimum = 0;
					hierarchyTrackBar.Maximum = hierarchyMetaData.LevelCount - 1;
					// A level beyond the hierarchy depth is clamped and written back onto the
					// item. Example: level 4 on a 3-level hierarchy becomes 2, and the track bar
					// range is 0 to 2.
					if (item.Level > hierarchyMetaData.LevelCount - 1) {
						item.Level = hierarchyMetaData.LevelCount - 1;
					}
					hierarchyTrackBar.Value = item.Level;
					hierarchyLevelLabel.Text = Localization.Format(Properties.Resources.SelectColumnsHierarchyLevel, hierarchyMetaData.GetLevelDisplayName(item.Level));
					// The tooltip lists the names of levels 0 through the current one, one per
					// line.
					string[] levelNames = new string[item.Level + 1];
					for (int i = 0; i <= item.Level; i++) {
						levelNames[i] = item.Hierarchy.Hierarchy.Levels[i].Name;
					}
					tooltip.SetToolTip(hierarchyTrackBar, string.Join(" " + Environment.NewLine, levelNames));
					ShowAdditionalSettingsPanel(hierarchyPanel);
					return;
				}
				bool hasContinuousExpression = false;
				string commonAggregationMethod;
				DataTable mainTable;
				// Besides the methods, this reports the method shared by the items, if any, and a
				// table that GetAutoBinSettings uses below.
				IReadOnlyList<SelectColumnsAdapter.AggregationMethodWrapper> methods = SelectColumnsAdapter.GetAggregationMethods(axis, items, out commonAggregationMethod, out mainTable);
				if (methods.Count > 0) {
					aggregationComboBox.BeginUpdate();
					aggregationComboBox.Items.Clear();
					// The handler is detached while the list is refilled, so preselecting the
					// common method does not call ChangeAggregation and rewrite every item.
					aggregationComboBox.SelectedIndexChanged -= AggregationComboBoxSelectedIndexChanged;
					foreach (var method in methods) {
						aggregationComboBox.Items.Add(method);
						// The common method is preselected; without one the combo box is left with
						// no selection.
						if (!String.IsNullOrEmpty(commonAggregationMethod) && method.Name == commonAggregationMethod) {
							aggregationComboBox.SelectedIndex = aggregationComboBox.Items.Count - 1;
						}
					}
					aggregationComboBox.EndUpdate();
					aggregationComboBox.SelectedIndexChanged += AggregationComboBoxSelectedIndexChanged;
					aggregationComboBox.Enabled = true;
					hasContinuousExpression = true;
				}
				else {
					aggregationComboBox.Enabled = false;
				}

				SelectColumnsAdapter.AutoBinSettings binSettings = SelectColumnsAdapter.GetAutoBinSettings(axis, items, mainDataTable, mainTable);
				// Both handlers are detached so setting the controls from the current items does
				// not call ChangeAutoBinning.
				autoBinCheckBox.CheckedChanged -= AutoBinCheckBoxCheckedChanged;
				numberOfBinsSpinButton.ValueChanged -= NumberOfBinsSpinButtonValueChanged;
				var checkState = (binSettings.NumberOfColumnsWithBinning == 0 ? CheckState.Unchecked : CheckState.Checked);
				// Example: 2 binned and 1 unbinned item give Indeterminate, 0 binned gives
				// Unchecked, all binned gives Checked.
				autoBinCheckBox.CheckState = binSettings.NumberOfColumnsWithoutBinning > 0 && binSettings.NumberOfColumnsWithBinning > 0 ? CheckState.Indeterminate : checkState;
				autoBinCheckBox.Enabled = binSettings.Enabled;
				numberOfBinsLabel.Enabled = binSettings.NumberOfBinsEnabled;
				numberOfBinsSpinButton.Enabled = binSettings.NumberOfBinsEnabled;
				numberOfBinsSpinButton.Value = binSettings.NumberOfBins;
				autoBinCheckBox.CheckedChanged += AutoBinCheckBoxCheckedChanged;
				numberOfBinsSpinButton.ValueChanged += NumberOfBinsSpinButtonValueChanged;

				// The aggregation and binning panel shows if either option applies; otherwise a
				// message label is shown.
				if (hasContinuousExpression || binSettings.Enabled) {
					ShowAdditionalSettingsPanel(aggregationAutoBinPanel);
				}
				else if (items.Count > 1) {
					ShowAdditionalLabel(Properties.Resources.SelectColumnsNoCommonSettings);
				}
				else {
					ShowAdditionalLabel(Properties.Resources.SelectColumnsNoCommonSettings);
				}
			}
		}

		private void UpdateAvailableColumns() {
			availableColumnsSelector.BeginUpdate();
			try {
				availableColumnsSelector.DataTable = currentDataTable;
				// The row number item is offered only when the table is not external.
				bool isLink = !currentDataTable.IsExternal;
				//Add RowNumber and ColumnNames if needed
				if (axis.ShouldIncludeColumnNamesExpression || axis.ShouldIncludeRowNumberExpression) {
					var toAdd = new List<DataTableItem>();
					if (axis.ShouldIncludeColumnNamesExpression) {
						toAdd.Add(new DataTableItem(currentDataTable, PlotExpressionParsed.ColumnNamesCategorical));
					}
					if (axis.ShouldIncludeRowNumberExpression && isLink) {
						toAdd.Add(new DataTableItem(currentDataTable, PlotExpressionParsed.RowNumberContinuous));
					}
					availableColumnsSelector.SetAdditionalItemsBefore(toAdd);
				}
			}
			finally {
				availableColumnsSelector.EndUpdate();
			}
		}

		private void UpdateButtonStatus() {
			if (IsUpdating) {
				EnqueueAction(UpdateButtonStatus);
			}
			else {
				// Add and Set follow the selector's selection; Remove needs a selected row, Remove
				// all any row.
				addButton.Enabled = availableColumnsSelector.HasSelection;
				setButton.Enabled = availableColumnsSelector.HasSelection;
				removeButton.Enabled = selectedColumns.HasSelection;
				removeAllButton.Enabled = selectedColumns.HasItems;
				// Moving is disabled as soon as the first or last row is among the selected ones.
				// Example: rows 0 and 2 selected in a three-row list disable Move down.
				moveUpButton.Enabled = selectedColumns.CanMoveSelectionUp;
				moveDownButton.Enabled = selectedColumns.CanMoveSelectionDown;
			}
		}

		private void UpdateControlStatus() {
			// No need to do anything if we are in an update block; both calls will queue themselves and their calls will be performed after EndUpdate.
			UpdateButtonStatus();
			UpdateAdditionalSettingsStatus();
		}

		private void UpdateDataTableSelector() {
			dataTableSelectorComboBox.BeginUpdate();

			try {
				// Items are the DataTable objects themselves, shown by their Name property.
				dataTableSelectorComboBox.DisplayMember = "Name";
				dataTableSelectorComboBox.Items.Clear();

				// The combo box stays empty when there are no secondary tables, matching the
				// hidden row 0.
				if (mainDataTable != null && secondaryDataTables != null && secondaryDataTables.Count > 0) {
					dataTableSelectorComboBox.Items.Add(mainDataTable);

					int index = 0;

					foreach (DataTable dataTable in secondaryDataTables) {
						dataTableSelectorComboBox.Items.Add(dataTable);
						// Example: main table plus secondaries A and B, with B current, gives
						// items main, A, B and index 2; a main or unmatched current table leaves
						// index 0.
						if (currentDataTable == dataTable) {
							index = dataTableSelectorComboBox.Items.Count - 1;
						}
					}
					// Setting SelectedIndex raises DataTableSelectorComboBoxSelectedIndexChanged
					// when the index changes, which sets currentDataTable and refreshes the
					// available columns.
					dataTableSelectorComboBox.SelectedIndex = index;
				}
			}
			finally {
				dataTableSelectorComboBox.EndUpdate();
			}
		}

		private void UpdateFilter() {
			if (IsUpdating) {
				EnqueueAction(UpdateFilter);
			}
			else {
				// With UseFilter off, a filter set through SetFilter is left in place.
				if (useFilter) {
					SetColumnSelectorFilter(selectedColumns.Items);
				}
			}
		}

		private bool IsUpdating {
			get { return updatingCount > 0; }
		}

		private void BeginUpdate() {
			// Only the outermost BeginUpdate creates the queue; nested calls just deepen the
			// count.
			if (updatingCount++ == 0) {
				updateDoneActions = new List<Action>();
			}
		}

		private void EndUpdate() {
			// Queued actions run only when the outermost block ends, in the order first queued;
			// IsUpdating is false by then, so each performs its refresh directly.
			if (--updatingCount == 0 && updateDoneActions != null) {
				foreach (Action method in updateDoneActions) {
					method();
				}

				updateDoneActions = null;
			}
		}

		private void EnqueueAction(Action method) {
			// Delegates for the same method on this instance compare equal, so each refresh is
			// queued at most once however often it is requested.
			if (IsUpdating && !updateDoneActions.Contains(method)) {
				updateDoneActions.Add(method);
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Grid layout: row 0 holds the data table selector, row 1 the two labels; rows 2 and 3
		/// hold the available columns selector in column 0 and the buttons in column 1, while
		/// column 2 has the selected list in row 2 and the settings panel in row 3. The bins
		/// spinner allows 1 to 1000.
		/// </summary>
		private void InitializeComponent() {
			components = new Container();
			var resources = new ComponentResourceManager(typeof(SelectColumnsControl));
			tableLayoutPanel = new TableLayoutPanel();
			availableColumnsSelector = new DataViewColumnSelector();
			buttonPanel = new Panel();
			removeButton = new Button();
			removeAllButton = new Button();
			moveDownButton = new Button();
			moveUpButton = new Button();
			addButton = new Button();
			setButton = new Button();
			selectedColumnsListBox = new ToolTipListBox();
			additionalSettingsPanel = new Panel();
			additionalSettingsLabel = new Label();
			aggregationAutoBinPanel = new Panel();
			numberOfBinsSpinButton = new NumericUpDown();
			numberOfBinsLabel = new Label();
			autoBinCheckBox = new CheckBox();
			aggregationComboBox = new ComboBox();
			aggregationLabel = new Label();
			hierarchyPanel = new Panel();
			hierarchyLevelLabel = new Label();
			hierarchyTrackBar = new TrackBar();
			availableColumnsLabel = new Label();
			selectedColumnsLabel = new Label();
			dataTableSelectorPanel = new Panel();
			dataTableLabel = new Label();
			dataTableSelectorComboBox = new ComboBox();
			tooltip = new ToolTip(components);
			errorProvider = new ErrorProvider(components);
			tableLayoutPanel.SuspendLayout();
			buttonPanel.SuspendLayout();
			additionalSettingsPanel.SuspendLayout();
			aggregationAutoBinPanel.SuspendLayout();
			((ISupportInitialize) numberOfBinsSpinButton).BeginInit();
			hierarchyPanel.SuspendLayout();
			((ISupportInitialize) hierarchyTrackBar).BeginInit();
			dataTableSelectorPanel.SuspendLayout();
			((ISupportInitialize) errorProvider).BeginInit();
			SuspendLayout();
			// 
			// tableLayoutPanel
			// 
			resources.ApplyResources(tableLayoutPanel, "tableLayoutPanel");
			tableLayoutPanel.Controls.Add(availableColumnsSelector, 0, 2);
			tableLayoutPanel.Controls.Add(buttonPanel, 1, 2);
			tableLayoutPanel.Controls.Add(selectedColumnsListBox, 2, 2);
			tableLayoutPanel.Controls.Add(additionalSettingsPanel, 2, 3);
			tableLayoutPanel.Controls.Add(availableColumnsLabel, 0, 1);
			tableLayoutPanel.Controls.Add(selectedColumnsLabel, 2, 1);
			tableLayoutPanel.Controls.Add(dataTableSelectorPanel, 0, 0);
			tableLayoutPanel.Name = "tableLayoutPanel";
			// 
			// availableColumnsSelector
			// 
			resources.ApplyResources(availableColumnsSelector, "availableColumnsSelector");
			availableColumnsSelector.AutoSelect = true;
			availableColumnsSelector.ColumnIncludePredicate = null;
			availableColumnsSelector.ComboBoxMode = false;
			availableColumnsSelector.DataTable = null;
			availableColumnsSelector.MultipleSelection = true;
			availableColumnsSelector.Name = "availableColumnsSelector";
			tableLayoutPanel.SetRowSpan(availableColumnsSelector, 2);
			availableColumnsSelector.SearchPattern = "";
			availableColumnsSelector.ShowDateParts = true;
			availableColumnsSelector.ShowHeader = false;
			availableColumnsSelector.ShowHierarchies = true;
			availableColumnsSelector.ShowSearchBox = true;
			availableColumnsSelector.ColumnSelectionDoubleClick += AvailableColumnsSelectorColumnSelectionDoubleClick;
			availableColumnsSelector.ColumnSelectionChanged += AvailableColumnsSelectorColumnSelectionChanged;
			// 
			// buttonPanel
			// 
			resources.ApplyResources(buttonPanel, "buttonPanel");
			buttonPanel.Controls.Add(removeButton);
			buttonPanel.Controls.Add(removeAllButton);
			buttonPanel.Controls.Add(moveDownButton);
			buttonPanel.Controls.Add(moveUpButton);
			buttonPanel.Controls.Add(addButton);
			buttonPanel.Controls.Add(setButton);
			buttonPanel.Name = "buttonPanel";
			tableLayoutPanel.SetRowSpan(buttonPanel, 2);
			// 
			// removeButton
			// 
			resources.ApplyResources(removeButton, "removeButton");
			removeButton.Name = "removeButton";
			removeButton.Click += RemoveButtonClick;
			// 
			// removeAllButton
			// 
			resources.ApplyResources(removeAllButton, "removeAllButton");
			removeAllButton.Name = "removeAllButton";
			removeAllButton.Click += RemoveAllButtonClick;
			// 
			// moveDownButton
			// 
			resources.ApplyResources(moveDownButton, "moveDownButton");
			moveDownButton.Name = "moveDownButton";
			moveDownButton.Click += MoveDownButtonClick;
			// 
			// moveUpButton
			// 
			resources.ApplyResources(moveUpButton, "moveUpButton");
			moveUpButton.Name = "moveUpButton";
			moveUpButton.Click += MoveUpButtonClick;
			// 
			// addButton
			// 
			resources.ApplyResources(addButton, "addButton");
			addButton.Name = "addButton";
			addButton.Click += AddButtonClick;
			// 
			// setButton
			// 
			resources.ApplyResources(setButton, "setButton");
			setButton.Name = "setButton";
			setButton.Click += SetButtonClick;
			// 
			// selectedColumnsListBox
			// 
			selectedColumnsListBox.CausesValidation = false;
			resources.ApplyResources(selectedColumnsListBox, "selectedColumnsListBox");
			selectedColumnsListBox.DrawMode = DrawMode.OwnerDrawVariable;
			selectedColumnsListBox.FormattingEnabled = true;
			selectedColumnsListBox.Name = "selectedColumnsListBox";
			selectedColumnsListBox.SelectionMode = SelectionMode.MultiExtended;
			selectedColumnsListBox.DrawItem += SelectedColumnsListBoxDrawItem;
			selectedColumnsListBox.MeasureItem += SelectedColumnsListBoxMeasureItem;
			selectedColumnsListBox.SelectedIndexChanged += SelectedColumnsListBoxSelectedIndexChanged;
			selectedColumnsListBox.DoubleClick += SelectedColumnsListBoxDoubleClick;
			// 
			// additionalSettingsPanel
			// 
			additionalSettingsPanel.Controls.Add(additionalSettingsLabel);
			additionalSettingsPanel.Controls.Add(aggregationAutoBinPanel);
			additionalSettingsPanel.Controls.Add(hierarchyPanel);
			resources.ApplyResources(additionalSettingsPanel, "additionalSettingsPanel");
			additionalSettingsPanel.Name = "additionalSettingsPanel";
			// 
			// additionalSettingsLabel
			// 
			resources.ApplyResources(additionalSettingsLabel, "additionalSettingsLabel");
			additionalSettingsLabel.Name = "additionalSettingsLabel";
			// 
			// aggregationAutoBinPanel
			// 
			aggregationAutoBinPanel.Controls.Add(numberOfBinsSpinButton);
			aggregationAutoBinPanel.Controls.Add(numberOfBinsLabel);
			aggregationAutoBinPanel.Controls.Add(autoBinCheckBox);
			aggregationAutoBinPanel.Controls.Add(aggregationComboBox);
			aggregationAutoBinPanel.Controls.Add(aggregationLabel);
			resources.ApplyResources(aggregationAutoBinPanel, "aggregationAutoBinPanel");
			aggregationAutoBinPanel.Name = "aggregationAutoBinPanel";
			// 
			// numberOfBinsSpinButton
			// 
			resources.ApplyResources(numberOfBinsSpinButton, "numberOfBinsSpinButton");
			numberOfBinsSpinButton.Maximum = new decimal(new int[] {1000, 0, 0, 0});
			numberOfBinsSpinButton.Minimum = new decimal(new int[] {1, 0, 0, 0});
			numberOfBinsSpinButton.Name = "numberOfBinsSpinButton";
			numberOfBinsSpinButton.Value = new decimal(new int[] {1, 0, 0, 0});
			numberOfBinsSpinButton.ValueChanged += NumberOfBinsSpinButtonValueChanged;
			// 
			// numberOfBinsLabel
			// 
			resources.ApplyResources(numberOfBinsLabel, "numberOfBinsLabel");
			numberOfBinsLabel.Name = "numberOfBinsLabel";
			// 
			// autoBinCheckBox
			// 
			resources.ApplyResources(autoBinCheckBox, "autoBinCheckBox");
			autoBinCheckBox.Name = "autoBinCheckBox";
			autoBinCheckBox.UseVisualStyleBackColor = true;
			autoBinCheckBox.CheckedChanged += AutoBinCheckBoxCheckedChanged;
			// 
			// aggregationComboBox
			// 
			resources.ApplyResources(aggregationComboBox, "aggregationComboBox");
			aggregationComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			aggregationComboBox.FormattingEnabled = true;
			aggregationComboBox.Name = "aggregationComboBox";
			aggregationComboBox.SelectedIndexChanged += AggregationComboBoxSelectedIndexChanged;
			// 
			// aggregationLabel
			// 
			resources.ApplyResources(aggregationLabel, "aggregationLabel");
			aggregationLabel.Name = "aggregationLabel";
			// 
			// hierarchyPanel
			// 
			hierarchyPanel.Controls.Add(hierarchyLevelLabel);
			hierarchyPanel.Controls.Add(hierarchyTrackBar);
			resources.ApplyResources(hierarchyPanel, "hierarchyPanel");
			hierarchyPanel.Name = "hierarchyPanel";
			// 
			// hierarchyLevelLabel
			// 
			resources.ApplyResources(hierarchyLevelLabel, "hierarchyLevelLabel");
			hierarchyLevelLabel.Name = "hierarchyLevelLabel";
			// 
			// hierarchyTrackBar
			// 
			resources.ApplyResources(hierarchyTrackBar, "hierarchyTrackBar");
			hierarchyTrackBar.LargeChange = 1;
			hierarchyTrackBar.Name = "hierarchyTrackBar";
			hierarchyTrackBar.Scroll += HierarchyTrackBarScroll;
			// 
			// availableColumnsLabel
			// 
			resources.ApplyResources(availableColumnsLabel, "availableColumnsLabel");
			availableColumnsLabel.Name = "availableColumnsLabel";
			// 
			// selectedColumnsLabel
			// 
			resources.ApplyResources(selectedColumnsLabel, "selectedColumnsLabel");
			selectedColumnsLabel.Name = "selectedColumnsLabel";
			// 
			// dataTableSelectorPanel
			// 
			dataTableSelectorPanel.Controls.Add(dataTableLabel);
			dataTableSelectorPanel.Controls.Add(dataTableSelectorComboBox);
			resources.ApplyResources(dataTableSelectorPanel, "dataTableSelectorPanel");
			dataTableSelectorPanel.Name = "dataTableSelectorPanel";
			// 
			// dataTableLabel
			// 
			resources.ApplyResources(dataTableLabel, "dataTableLabel");
			dataTableLabel.Name = "dataTableLabel";
			// 
			// dataTableSelectorComboBox
			// 
			resources.ApplyResources(dataTableSelectorComboBox, "dataTableSelectorComboBox");
			dataTableSelectorComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			dataTableSelectorComboBox.FormattingEnabled = true;
			dataTableSelectorComboBox.Name = "dataTableSelectorComboBox";
			dataTableSelectorComboBox.SelectedIndexChanged += DataTableSelectorComboBoxSelectedIndexChanged;
			// 
			// errorProvider
			// 
			errorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
			errorProvider.ContainerControl = this;
			// 
			// SelectColumnsControl
			// 
			AutoScaleMode = AutoScaleMode.Inherit;
			resources.ApplyResources(this, "$this");
			Controls.Add(tableLayoutPanel);
			Name = "SelectColumnsControl";
			tableLayoutPanel.ResumeLayout(false);
			tableLayoutPanel.PerformLayout();
			buttonPanel.ResumeLayout(false);
			additionalSettingsPanel.ResumeLayout(false);
			aggregationAutoBinPanel.ResumeLayout(false);
			aggregationAutoBinPanel.PerformLayout();
			((ISupportInitialize) numberOfBinsSpinButton).EndInit();
			hierarchyPanel.ResumeLayout(false);
			hierarchyPanel.PerformLayout();
			((ISupportInitialize) hierarchyTrackBar).EndInit();
			dataTableSelectorPanel.ResumeLayout(false);
			dataTableSelectorPanel.PerformLayout();
			((ISupportInitialize) errorProvider).EndInit();
			ResumeLayout(false);
		}

		#endregion

		#region Helper class

		/// <summary>
		/// ListBoxHelper helper class
		/// </summary>
		private class ListBoxHelper {
			private readonly ListBox listBox;

			/// <summary>
			/// Creates an instance of SelectColumnsControl.ListBoxHelper.
			/// </summary>
			/// <param name="listBox">The ListBox to use.</param>
			public ListBoxHelper(ListBox listBox) {
				this.listBox = listBox;
				// Creating a helper clears the list box, discarding any previous list.
				this.listBox.Items.Clear();
			}

			public bool CanMoveSelectionDown {
				// Tests whether the last row is selected; HasSelection guarantees there is at
				// least one row.
				get { return HasSelection && !listBox.GetSelected(listBox.Items.Count - 1); }
			}

			public bool CanMoveSelectionUp {
				get { return HasSelection && !listBox.GetSelected(0); }
			}

			public bool HasItems {
				get { return listBox.Items.Count > 0; }
			}

			public bool HasSelection {
				get { return listBox.SelectedIndices.Count > 0; }
			}

			public DataTableItem this[int index] {
				get { return (DataTableItem) listBox.Items[index]; }
			}

			public IList<DataTableItem> Items {
				get {
					// Items and SelectedItems return copies, so callers can keep them while the
					// list box changes.
					IList<DataTableItem> items = new List<DataTableItem>(listBox.Items.Count);
					foreach (DataTableItem item in listBox.Items) {
						items.Add(item);
					}
					return items;
				}
			}

			public IList<int> SelectedIndices {
				get {
					var selectedIndices = new int[listBox.SelectedIndices.Count];
					listBox.SelectedIndices.CopyTo(selectedIndices, 0);
					// A read-only copy, which stays valid after the list box is rebuilt.
					return new List<int>(selectedIndices).AsReadOnly();
				}
			}

			public IList<DataTableItem> SelectedItems {
				get {
					IList<DataTableItem> selectedItems = new List<DataTableItem>(listBox.SelectedItems.Count);
					foreach (DataTableItem item in listBox.SelectedItems) {
						selectedItems.Add(item);
					}
					return selectedItems;
				}
			}

			public void Add(IEnumerable<DataTableItem> items) {
				using (Timing.BeginBlock("AddItems")) {
					listBox.BeginUpdate();
					foreach (var item in items) {
						listBox.Items.Add(item);
					}
					//Set last item selected and visible.
					listBox.ClearSelected();
					// Only the last item ends up selected, which also brings it into view; on an
					// empty list the index is -1, which clears the selection.
					listBox.SelectedIndex = listBox.Items.Count - 1;
					listBox.EndUpdate();
				}
			}

			public void Add(PlotExpressionParsed expressions, DataTable mainDataTable, IEnumerable<VirtualColumn> virtualColumns) {
				using (Timing.BeginBlock("AddFromExpressions")) {
					listBox.BeginUpdate();
					// Items the adapter could not resolve come back as null and are skipped.
					var dataTableItems = SelectColumnsAdapter.GetDataTableItemsFromExpressions(expressions, mainDataTable, virtualColumns);
					foreach (var item in dataTableItems) {
						if (item != null) {
							listBox.Items.Add(item);
						}
					}
					//Set last item selected and visible.
					listBox.ClearSelected();
					listBox.SelectedIndex = listBox.Items.Count - 1;
					listBox.EndUpdate();
				}
			}

			/// <summary>
			/// Removes and re-inserts each selected row at the same position, highest index first
			/// so lower indices stay valid, so the owner-drawn list measures and redraws them with
			/// their changed text; the handler is detached meanwhile and the selection restored
			/// afterwards.
			/// </summary>
			public void ForceRefreshOfSelection(EventHandler selectedIndexChangedHandler) {
				listBox.SelectedIndexChanged -= selectedIndexChangedHandler;
				listBox.BeginUpdate();
				var selectedIndices = new int[listBox.SelectedIndices.Count];
				listBox.SelectedIndices.CopyTo(selectedIndices, 0);
				for (int i = selectedIndices.Length - 1; i >= 0; i--) {
					int index = selectedIndices[i];
					object item = listBox.Items[index];
					listBox.Items.RemoveAt(index);
					listBox.Items.Insert(index, item);
				}
				foreach (int selectedIndex in selectedIndices) {
					listBox.SetSelected(selectedIndex, true);
				}
				listBox.EndUpdate();
				listBox.SelectedIndexChanged += selectedIndexChangedHandler;
			}

			public PlotExpressionParsed GetExpressions() {
				if (listBox.Items.Count == 0) {
					return PlotExpressionParsed.EmptyContinuous;
				}
				return SelectColumnsAdapter.GetExpressionFromDataTableItems(listBox.Items.Cast<DataTableItem>());
			}

			/// <summary>
			/// Rows already packed at the bottom stay put; each other selected row swaps with the
			/// row below. Example: five rows with 2 and 4 selected: 4 is at the bottom and kept, 2
			/// swaps with 3, and the result is 4, 3.
			/// </summary>
			public IList<int> MoveSelectionDown(EventHandler selectedIndexChangedHandler) {
				listBox.SelectedIndexChanged -= selectedIndexChangedHandler;
				listBox.BeginUpdate();
				var selectedIndices = new int[listBox.SelectedIndices.Count];
				listBox.SelectedIndices.CopyTo(selectedIndices, 0);
				IList<int> newSelectedIndices = new List<int>(selectedIndices.Length);
				// Walks the selected indices from the end while they sit at the bottom; maxIndex
				// drops by one per kept row.
				int index = selectedIndices.Length - 1;
				int maxIndex = listBox.Items.Count - 1;
				while (index >= 0) {
					if (selectedIndices[index] != maxIndex) {
						break;
					}
					newSelectedIndices.Add(selectedIndices[index]);
					index--;
					maxIndex--;
				}
				if (index >= 0) {
					var items = new object[listBox.Items.Count];
					listBox.Items.CopyTo(items, 0);
					// Swapping from the highest remaining index down keeps a row from moving twice
					// when adjacent rows are selected. Example: rows 1 and 2 selected: 2 swaps
					// with 3, then 1 swaps with 2.
					for (int i = index; i >= 0; i--) {
						int j = selectedIndices[i];
						newSelectedIndices.Add(j + 1);
						object swap = items[j + 1];
						items[j + 1] = items[j];
						items[j] = swap;
					}
					// The list is rebuilt from the swapped array in one AddRange.
					listBox.Items.Clear();
					listBox.Items.AddRange(items);
				}
				listBox.EndUpdate();
				listBox.SelectedIndexChanged += selectedIndexChangedHandler;
				// The returned indices are not sorted; SetSelection accepts any order.
				return newSelectedIndices;
			}

			/// <summary>
			/// Mirror of MoveSelectionDown: rows packed at the top stay, the others swap with the
			/// row above, scanning upwards. Example: rows 0, 1 and 3 selected: 0 and 1 stay, 3
			/// swaps with 2, giving 0, 1, 2.
			/// </summary>
			public IList<int> MoveSelectionUp(EventHandler selectedIndexChangedHandler) {
				listBox.SelectedIndexChanged -= selectedIndexChangedHandler;
				listBox.BeginUpdate();
				var selectedIndices = new int[listBox.SelectedIndices.Count];
				listBox.SelectedIndices.CopyTo(selectedIndices, 0);
				IList<int> newSelectedIndices = new List<int>(selectedIndices.Length);
				int index = 0;
				while (index < selectedIndices.Length) {
					// A selected row is still packed at the top when its index equals its position
					// among the selected indices.
					if (selectedIndices[index] != index) {
						break;
					}
					newSelectedIndices.Add(selectedIndices[index]);
					index++;
				}
				if (index < selectedIndices.Length) {
					var items = new object[listBox.Items.Count];
					listBox.Items.CopyTo(items, 0);
					for (int i = index; i < selectedIndices.Length; i++) {
						int j = selectedIndices[i];
						newSelectedIndices.Add(j - 1);
						object swap = items[j - 1];
						items[j - 1] = items[j];
						items[j] = swap;
					}
					listBox.Items.Clear();
					listBox.Items.AddRange(items);
				}
				listBox.EndUpdate();
				listBox.SelectedIndexChanged += selectedIndexChangedHandler;
				return newSelectedIndices;
			}

			public void RemoveAll() {
				listBox.BeginUpdate();
				listBox.ClearSelected();
				listBox.Items.Clear();
				listBox.EndUpdate();
			}

			public void RemoveSelection() {
				listBox.BeginUpdate();
				int[] selectedIndices = new int[listBox.SelectedIndices.Count];
				listBox.SelectedIndices.CopyTo(selectedIndices, 0);
				int length = selectedIndices.GetLength(0);
				using (Timing.BeginBlock("RemoveSelection")) {
					// Kept rows are copied to a new list and the list box is refilled in one
					// AddRange instead of removing rows one at a time.
					var indicesToRemove = new Set<int>();
					for (int i = 0; i < length; i++) {
						indicesToRemove.Add(selectedIndices[i]);
					}
					var newItems = new List<object>(listBox.Items.Count - length);
					for (int i = 0; i < listBox.Items.Count; i++) {
						if (!indicesToRemove.Contains(i)) {
							newItems.Add(listBox.Items[i]);
						}
					}
					listBox.ClearSelected();
					listBox.Items.Clear();
					listBox.Items.AddRange(newItems.ToArray());
				}
				listBox.EndUpdate();
			}

			public void SetSelection(IList<int> selectedIndices, EventHandler selectedIndexChangedHandler) {
				// An empty list keeps no selection, whatever indices are passed.
				if (listBox.Items.Count == 0) {
					return;
				}
				listBox.BeginUpdate();
				if (selectedIndexChangedHandler != null) {	// If we don't do this, the call to SetSelected will generate SelectedIndices-changed events, which is pointless when we are working within an update block.
					listBox.SelectedIndexChanged -= selectedIndexChangedHandler;
				}
				listBox.SelectedItems.Clear();
				int maxIndex = listBox.Items.Count - 1;
				foreach (int index in selectedIndices) {
					// Indices past the last row are ignored.
					if (index <= maxIndex) {
						listBox.SetSelected(index, true);
					}
				}
				listBox.EndUpdate();
				if (selectedIndexChangedHandler != null) {
					listBox.SelectedIndexChanged += selectedIndexChangedHandler;
				}
				// The handler is attached again before these final calls, so they can raise
				// SelectedIndexChanged. If no index was in range the last row is selected;
				// otherwise the first given index is set again.
				if (listBox.SelectedItems.Count == 0) {
					listBox.SelectedIndex = listBox.Items.Count - 1;
				}
				else {
					listBox.SetSelected(selectedIndices[0], true);
				}
			}
		}

		#endregion
	}
}
