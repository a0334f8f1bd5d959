/*
 * Wraps three property lists (document, data table and column properties) in tabs and presents
 * them as one selector with a single selected property. Init stores the data manager and binds
 * each list to its property class. On Load, the table and column pickers are filled and their
 * handlers attached; if there are no tables, the two table-based tabs are removed instead. Tab
 * indexes 0, 1 and 2 map to the document, table and column lists, so most members forward to the
 * list on the active tab. The shared isUpdating flag makes handlers ignore notifications caused by
 * the control's own changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using DataPropertyClass = Elteno.Dxp.Data.DataPropertyClass;
using DataColumn = Elteno.Dxp.Data.DataColumn;
using DataManager = Elteno.Dxp.Data.DataManager;
using DataTable = Elteno.Dxp.Data.DataTable;
using DataType = Elteno.Dxp.Data.DataType;
using IDataColumn = Elteno.Dxp.Data.IDataColumn;
using ManagedDataProperty = Elteno.Dxp.Data.DataProperties.ManagedDataProperty;
using PropertyDisplayItem = Elteno.Dxp.Forms.Data.PropertySelector.PropertyDisplayItem;

namespace Elteno.Dxp.Forms.Visuals.HtmlTextAreaSupport
{
	/// <summary>
	/// TabbedPropertySelector is a UserControl which holds a TabControl with 3 Tabs. Each Tab can be viewed and
	/// controled independently but properties can also be selected on all Tabs.
	/// The data table and column property tabs are removed when there are no data tables.
	/// </summary>
	[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
	internal partial class TabbedPropertySelector : UserControl
	{
		/// <summary>
		/// Raised by the handlers below after the user changes a list selection, a table or a
		/// column, but not while isUpdating is set.
		/// </summary>
		public event EventHandler<EventArgs> SelectedPropertyChanged;

		/// <summary>
		/// Set by Init; if it is null or has no tables when the control loads, only the document
		/// tab remains.
		/// </summary>
		private DataManager dataManager;
		/// <summary>
		/// True while this control pushes values into its own lists and combo boxes, so the
		/// handlers reacting to those changes return early instead of re-entering.
		/// </summary>
		private bool isUpdating;
		/// <summary>
		/// The selection reported to callers; the selection handler keeps it in step with the
		/// active list, and the Selecting handler pushes it into a newly shown tab.
		/// </summary>
		private PropertyDisplayItem selectedProperty;

		/// <summary>
		/// Constructor
		/// </summary>
		public TabbedPropertySelector()
		{
			InitializeComponent();
			// Only the document list is wired here; the table and column lists are wired on Load,
			// and only when tables exist.
			documentPropertySelector.SelectionChanged += PropertySelectorSelectionChanged;
			documentPropertySelector.Options.ShowColumnProperties = false;
			documentPropertySelector.Options.ShowTableProperties = false;
			documentPropertySelector.Options.ShowDocumentProperties = true;
			documentPropertySelector.Options.ShowScriptNameColumn = true;
			documentPropertySelector.Options.MultiSelect = false;
			dataTablePropertySelector.Options.ShowColumnProperties = false;
			dataTablePropertySelector.Options.ShowTableProperties = true;
			dataTablePropertySelector.Options.ShowDocumentProperties = false;
			dataTablePropertySelector.Options.MultiSelect = false;
			columnPropertySelector.Options.ShowColumnProperties = true;
			columnPropertySelector.Options.ShowTableProperties = false;
			columnPropertySelector.Options.ShowDocumentProperties = false;
			columnPropertySelector.Options.MultiSelect = false;
			// All three lists start single-select, show only user-editable properties and hide
			// list-valued ones; the Show properties below change these for every tab at once.
			documentPropertySelector.Options.ShowOnlyUserEditable = true;
			dataTablePropertySelector.Options.ShowOnlyUserEditable = true;
			columnPropertySelector.Options.ShowOnlyUserEditable = true;
			documentPropertySelector.Options.ShowListValued = false;
			dataTablePropertySelector.Options.ShowListValued = false;
			columnPropertySelector.Options.ShowListValued = false;
			// The column picker offers only columns whose data type reports IsSimple.
			columnSelectorComboBox.ColumnIncludePredicate = column => column.Properties.DataType.IsSimple;
			// Filling the pickers and wiring their handlers wait for Load, so Init and the
			// property setters can run first.
			Load += TabbedPropertySelectorLoad;
		}

		/// <summary>
		/// Gets or sets the selected column name
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public string ColumnName
		{
			get
			{
				return columnPropertySelector.ColumnName;
			}
			set
			{
				columnPropertySelector.ColumnName = value;
				// Also tries to move the column picker to the same column, so the picker and the
				// column list agree.
				SetSelectedComboBoxColumn();
			}
		}

		/// <summary>
		/// Gets or sets the datatable.
		/// </summary>
		/// <value>The data table.</value>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public DataTable DataTable
		{
			get
			{
				// Comes from the active tab's list, so the value depends on which tab is showing.
				return GetPropertySelector(propertyClassTabControl.SelectedIndex).DataTable;
			}
			set
			{
				// Applies the table to all three lists and both table pickers, not only to the
				// active tab.
				SetDataTable(value);
			}
		}

		/// <summary>
		/// Gets or sets the data type filter
		/// </summary>
		public IEnumerable<DataType> DataTypeFilter
		{
			get
			{
				// The getter reads the document list alone, because the setter gives all three
				// lists the same value; the Show properties below follow the same pattern.
				return documentPropertySelector.Options.DataTypeFilter;
			}
			set
			{
				documentPropertySelector.Options.DataTypeFilter = value;
				dataTablePropertySelector.Options.DataTypeFilter = value;
				columnPropertySelector.Options.DataTypeFilter = value;
			}
		}

		/// <summary>
		/// Property list located on the TabPage of the current selected tab
		/// </summary>
		public IList<PropertyDisplayItem> Properties
		{
			get
			{
				return GetPropertySelector(propertyClassTabControl.SelectedIndex).Properties;
			}
		}

		/// <summary>
		/// Gets or sets the selected property
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public PropertyDisplayItem SelectedProperty
		{
			get
			{
				return selectedProperty;
			}
			set
			{
				// The field is assigned before the tab switch because changing SelectedIndex can
				// fire the Selecting handler, which copies this field into the newly shown list.
				selectedProperty = value;
				if (selectedProperty != null)
				{
					// Switching to the tab for the property's class makes the next line hand the
					// item to the matching list; a null item leaves the tab unchanged and clears
					// the selection in the visible list.
					SetSelectedTab(selectedProperty.DataPropertyClass);
				}

				GetPropertySelector(propertyClassTabControl.SelectedIndex).SelectedProperty = selectedProperty;
			}
		}

		/// <summary>
		/// Sets if the list valued properties should be shown
		/// </summary>
		public bool ShowListValued
		{
			get
			{
				return documentPropertySelector.Options.ShowListValued;
			}
			set
			{
				documentPropertySelector.Options.ShowListValued = value;
				dataTablePropertySelector.Options.ShowListValued = value;
				columnPropertySelector.Options.ShowListValued = value;
			}
		}

		/// <summary>
		/// Sets if only user editable properties should be shown
		/// </summary>
		public bool ShowOnlyUserEditable
		{
			get
			{
				return documentPropertySelector.Options.ShowOnlyUserEditable;
			}
			set
			{
				documentPropertySelector.Options.ShowOnlyUserEditable = value;
				dataTablePropertySelector.Options.ShowOnlyUserEditable = value;
				columnPropertySelector.Options.ShowOnlyUserEditable = value;
			}
		}

		/// <summary>
		/// Sets if single valued properties should be shown
		/// </summary>
		public bool ShowSingleValued
		{
			get
			{
				return documentPropertySelector.Options.ShowSingleValued;
			}
			set
			{
				documentPropertySelector.Options.ShowSingleValued = value;
				dataTablePropertySelector.Options.ShowSingleValued = value;
				columnPropertySelector.Options.ShowSingleValued = value;
			}
		}

		/// <summary>
		/// Sets if the script button should be shown on the document properties tab
		/// </summary>
		public bool AllowDataPropertyScriptEditing { get; set; }

		/// <summary>
		/// Get a specific property from current tabpage
		/// </summary>
		/// <param name="name">The name of the property</param>
		/// <param name="dataPropertyClass">The class of the property</param>
		/// <returns>Returns the specific property</returns>
		public ManagedDataProperty GetManagedDataProperty(string name, DataPropertyClass dataPropertyClass)
		{
			// Delegates to the active tab's list, so the result depends on which tab is showing.
			return GetPropertySelector(propertyClassTabControl.SelectedIndex).GetManagedDataProperty(name, dataPropertyClass);
		}

		/// <summary>
		/// Gets the currently selected managed data property. If no property is selected null is returned
		/// </summary>
		/// <returns>The managed property</returns>
		public ManagedDataProperty GetSelectedManagedDataProperty()
		{
			ManagedDataProperty managedProperty = null;

			// A null selection returns null without a lookup.
			if (SelectedProperty != null)
			{
				managedProperty = GetManagedDataProperty(SelectedProperty.Name, SelectedProperty.DataPropertyClass);
			}

			return managedProperty;
		}

		/// <summary>
		/// Init the TabbedPropertySelector. Needs to be called in order to get the component up and running
		/// </summary>
		/// <param name="manager">The datamanager</param>
		public void Init(DataManager manager)
		{
			// Must run before Load, because the Load handler checks this manager to decide whether
			// the table and column tabs stay.
			dataManager = manager;

			documentPropertySelector.Init(manager, DataPropertyClass.Document);
			dataTablePropertySelector.Init(manager, DataPropertyClass.Table);
			columnPropertySelector.Init(manager, DataPropertyClass.Column);
		}

		/// <summary>
		/// Refreshes the properties shown in the Properties list in the current tabpage
		/// </summary>
		public void RefreshPropertyList()
		{
			RefreshPropertyListOnTab(propertyClassTabControl.SelectedIndex);
		}

		/// <summary>
		/// Change the selected property to a specific property
		/// </summary>
		/// <param name="property"></param>
		public void SetSelectedManagedProperty(ManagedDataProperty property)
		{
			// With the flag set, the combo and list handlers triggered by the assignments below
			// return early, so none of them raises SelectedPropertyChanged.
			isUpdating = true;
			PropertyDisplayItem displayItem = null;

			if (property != null)
			{
				if (property.DataPropertyClass == DataPropertyClass.Table)
				{
					DataTable = property.GetOwningDataTable();
				}
				else if (property.DataPropertyClass == DataPropertyClass.Column)
				{
					// Example: for a property of column Sales in table T, T is found as the
					// column's DataTable ancestor and set on every list and picker, then Sales
					// becomes the column name.
					DataColumn column = property.GetOwningDataColumn();
					DataTable owningTable = column.Context.GetAncestor<DataTable>();

					DataTable = owningTable;
					ColumnName = column.Name;
				}

				// SelectedProperty then uses this item's class to choose the tab.
				displayItem = new PropertyDisplayItem(property.Metadata, property.DataPropertyClass);
			}

			SelectedProperty = displayItem;

			isUpdating = false;
		}

		private void ColumnDataTableComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			if (isUpdating)
			{
				return;
			}

			isUpdating = true;
			// The column tab's selection is captured before the data table is replaced and restored
			// afterwards.
			PropertyDisplayItem selected = columnPropertySelector.SelectedProperty;

			// The column picker gets the new table before the column is restored, so the previous
			// ColumnName is looked up in the new table.
			columnSelectorComboBox.DataTable = (DataTable)columnDataTableComboBox.SelectedItem;
			columnPropertySelector.DataTable = (DataTable)columnDataTableComboBox.SelectedItem;
			SetSelectedComboBoxColumn();
			IDataColumn column = columnSelectorComboBox.SelectedColumn;
			// Whatever column the picker ends up on becomes the column list's column, or null if
			// the picker has none selected.
			columnPropertySelector.ColumnName = column != null ? column.Properties.Name : null;

			if (selected != null)
			{
				columnPropertySelector.SelectedProperty = selected;
			}

			isUpdating = false;

			OnSelectedPropertyChanged(new EventArgs());
		}

		private void ColumnSelectorComboBoxSelectedColumnChanged(object sender, EventArgs e)
		{
			if (isUpdating)
			{
				return;
			}

			isUpdating = true;
			PropertyDisplayItem selected = columnPropertySelector.SelectedProperty;
			// The list follows the picker's new column, and the earlier selected property is then
			// reapplied to it.
			columnPropertySelector.ColumnName = columnSelectorComboBox.SelectedColumn.Properties.Name;

			if (selected != null)
			{
				columnPropertySelector.SelectedProperty = selected;
			}

			isUpdating = false;

			OnSelectedPropertyChanged(new EventArgs());
		}

		private void DataTableComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			if (isUpdating)
			{
				return;
			}

			isUpdating = true;
			PropertyDisplayItem selected = dataTablePropertySelector.SelectedProperty;
			// The cast holds because PopulateDataTableCombo fills this box only with the manager's
			// tables.
			dataTablePropertySelector.DataTable = (DataTable)dataTableComboBox.SelectedItem;
			if (selected != null)
			{
				dataTablePropertySelector.SelectedProperty = selected;
			}

			isUpdating = false;

			OnSelectedPropertyChanged(new EventArgs());
		}

		private PropertySelectorControl GetPropertySelector(int index)
		{
			// Index 0, 1 and 2 give the document, table and column lists; any other index gives
			// null.
			PropertySelectorControl propertySelector = null;

			switch (index)
			{
				case 0:
					propertySelector = documentPropertySelector;
					break;
				case 1:
					propertySelector = dataTablePropertySelector;
					break;
				case 2:
					propertySelector = columnPropertySelector;
					break;
			}

			return propertySelector;
		}

		private void OnSelectedPropertyChanged(EventArgs e)
		{
			if (SelectedPropertyChanged != null)
			{
				SelectedPropertyChanged(this, e);
			}
		}

		private void PopulateDataTableCombo(ComboBox comboBox)
		{
			if (dataManager != null)
			{
				comboBox.Items.Clear();

				foreach (DataTable table in dataManager.Tables)
				{
					comboBox.Items.Add(table);
					comboBox.DisplayMember = "Name";
				}

				// An existing selection is kept; otherwise the first table is chosen. For example,
				// with tables A and B and nothing selected, A is chosen.
				if (comboBox.Items.Count > 0 && comboBox.SelectedItem == null)
				{
					comboBox.SelectedIndex = 0;
				}

				// With a single table there is nothing to choose, so the box is disabled.
				if (comboBox.Items.Count == 1)
				{
					comboBox.Enabled = false;
				}
			}
		}

		private void PropertyClassTabControlSelecting(object sender, TabControlCancelEventArgs e)
		{
			// Without tables, switching to any tab other than the one holding the document list is
			// cancelled.
			if (dataManager == null || dataManager.Tables.Count == 0)
			{
				if (!e.TabPage.Controls.Contains(documentPropertySelector))
				{
					e.Cancel = true;
					return;
				}
			}

			// Pushes the shared selection into the list on the tab about to open and refreshes
			// that list; the flag makes its selection notifications be ignored.
			isUpdating = true;

			GetPropertySelector(e.TabPageIndex).SelectedProperty = selectedProperty;
			RefreshPropertyListOnTab(e.TabPageIndex);

			isUpdating = false;
		}

		private void PropertySelectorSelectionChanged(object sender, EventArgs e)
		{
			if (isUpdating)
			{
				return;
			}

			// The selection is always read from the active tab's list, which is the one the user
			// is working in.
			selectedProperty = GetPropertySelector(propertyClassTabControl.SelectedIndex).SelectedProperty;
			OnSelectedPropertyChanged(e);
		}

		private void RefreshPropertyListOnTab(int index)
		{
			GetPropertySelector(index).RefreshPropertyList();
		}

		private void SetDataTable(DataTable dataTable)
		{
			// Lists receive the table as given, even null, while SetSelectedDataTable points each
			// picker at the manager's default table when the table is null.
			documentPropertySelector.DataTable = dataTable;
			dataTablePropertySelector.DataTable = dataTable;
			columnPropertySelector.DataTable = dataTable;
			SetSelectedDataTable(dataTable, dataTableComboBox);
			SetSelectedDataTable(dataTable, columnDataTableComboBox);
		}

		private void SetSelectedComboBoxColumn()
		{
			columnSelectorComboBox.TrySetSelectedColumn(ColumnName);
		}

		private void SetSelectedDataTable(DataTable dataTable, ComboBox comboBox)
		{
			// With neither a table nor a manager, the picker's selection is left as it is.
			if (dataTable != null)
			{
				comboBox.SelectedItem = dataTable;
			}
			else if (dataManager != null)
			{
				comboBox.SelectedItem = dataManager.Tables.DefaultTableReference;
			}
		}

		private void SetSelectedTab(DataPropertyClass propertyClass)
		{
			// Inverse of GetPropertySelector's index mapping; any other class leaves the tab
			// unchanged.
			switch (propertyClass)
			{
				case DataPropertyClass.Document:
					propertyClassTabControl.SelectedIndex = 0;
					break;
				case DataPropertyClass.Column:
					propertyClassTabControl.SelectedIndex = 2;
					break;
				case DataPropertyClass.Table:
					propertyClassTabControl.SelectedIndex = 1;
					break;
			}
		}

		private void TabbedPropertySelectorLoad(object sender, EventArgs e)
		{
			if (DesignMode)
			{
				return;
			}

			propertyClassTabControl.Selecting += PropertyClassTabControlSelecting;

			// Read once at load, so AllowDataPropertyScriptEditing has to be set before the
			// control loads.
			documentPropertySelector.ShowScriptButton = AllowDataPropertyScriptEditing;

			if (dataManager != null && dataManager.Tables.Count > 0)
			{
				PopulateDataTableCombo(dataTableComboBox);
				PopulateDataTableCombo(columnDataTableComboBox);
				// The pickers follow the tables the lists already hold, or the default table when
				// a list has none.
				SetSelectedDataTable(dataTablePropertySelector.DataTable, dataTableComboBox);
				SetSelectedDataTable(columnPropertySelector.DataTable, columnDataTableComboBox);
				columnSelectorComboBox.DataTable = (DataTable)columnDataTableComboBox.SelectedItem;
				SetSelectedComboBoxColumn();
				IDataColumn column = columnSelectorComboBox.SelectedColumn;
				columnPropertySelector.ColumnName = column != null ? column.Properties.Name : null;
				// These handlers are attached only after the pickers are filled and selected, so
				// the initial setup does not trigger them or raise SelectedPropertyChanged.
				dataTablePropertySelector.SelectionChanged += PropertySelectorSelectionChanged;
				columnPropertySelector.SelectionChanged += PropertySelectorSelectionChanged;
				dataTableComboBox.SelectedIndexChanged += DataTableComboBoxSelectedIndexChanged;
				columnDataTableComboBox.SelectedIndexChanged += ColumnDataTableComboBoxSelectedIndexChanged;
				columnSelectorComboBox.SelectedColumnChanged += ColumnSelectorComboBoxSelectedColumnChanged;
			}
			else
			{
				// With no tables only the document tab remains, at index 0, which
				// GetPropertySelector still maps to the document list.
				propertyClassTabControl.TabPages.Remove(dataTableTabPage);
				propertyClassTabControl.TabPages.Remove(columnTabPage);
			}

			// Starts the shared selection from whatever the visible list already holds.
			selectedProperty = GetPropertySelector(propertyClassTabControl.SelectedIndex).SelectedProperty;
		}
	}
}
