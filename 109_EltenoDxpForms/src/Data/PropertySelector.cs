/*
 * Lists the data properties of the document, of a data table and of one of its columns in a
 * virtual-mode grid, with a debounced text search, sorting by header click, and context-menu
 * commands to add, edit and delete properties. Any change of table, column, search text or sort
 * order goes through PopulateGridView, which rebuilds displayItems through BuildDisplayItemList
 * and BuildPropertyDisplayList using the ControlOptions filters, sorts the list with
 * PropertyComparer and sets the grid's RowCount; the grid then pulls each cell through
 * PropertyGridViewCellValueNeeded. The selected item is kept in selectedProperty across rebuilds,
 * and disableSelectionChangedCounter holds back the public SelectionChanged event while a rebuild
 * or a programmatic selection is in progress. Options must be set before the control loads,
 * because Load applies the column visibility and wires the grid and search handlers. Edit and
 * delete go through the service provider passed to Init.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Forms.Data.DataProperties;
using System.Text;
using SortOrder = System.Windows.Forms.SortOrder;

namespace Elteno.Dxp.Forms.Data
{
	/// <summary>
	/// Propert selector control.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed partial class PropertySelector : UserControl
	{
		#region Instance Data

		/// <summary>
		/// Name of the column whose properties are listed. DataColumn resolves it against dataTable
		/// on every access, so null, empty or unknown names simply yield no column properties.
		/// </summary>
		private string columnName;
		private IDataTable dataTable;

		// Keep track of the nested SelectionChanged recursion level
		private int disableSelectionChangedCounter;
		/// <summary>
		/// The item last selected by the user or by the setter. PopulateGridView keeps it while a
		/// property with the same name and class still exists, and sets it to null otherwise.
		/// </summary>
		private PropertyDisplayItem selectedProperty;		
		private IServiceProvider serviceProvider;
		private readonly ControlOptions options = new ControlOptions();
		/// <summary>
		/// Search text that was last applied, with empty meaning no filter. DoPropertySearch
		/// compares the text box against it so that unchanged text causes no rebuild.
		/// </summary>
		private string searchPattern = string.Empty;
		/// <summary>
		/// Starts with no sort order. PropertyComparer treats None as ascending by property class
		/// and then by name, so the first listing shows document, table and column properties in
		/// that order.
		/// </summary>
		private SortMode sortMode = new SortMode(SortColumn.PropertyType, SortOrder.None);
		/// <summary>
		/// False while the search box shows the placeholder prompt, so that DoPropertySearch never
		/// treats the prompt as a search pattern.
		/// </summary>
		private bool textSearchBoxContainsUserData;
		/// <summary>
		/// Full list before the search filter. When no pattern is active it is the same list object
		/// as displayItems.
		/// </summary>
		private List<PropertyDisplayItem> allItems = new List<PropertyDisplayItem>();
		/// <summary>
		/// Rows the grid shows, where grid row i is displayItems[i]; every index lookup in this
		/// class relies on that one-to-one mapping.
		/// </summary>
		private List<PropertyDisplayItem> displayItems = new List<PropertyDisplayItem>();

		#endregion

		#region Construction

		/// <summary>
		/// Default constructor.
		/// </summary>
		public PropertySelector() {
			// Must run first, because SetSearchText below writes to searchTextBox.
			InitializeComponent();
			// The grid and search handlers are wired in the Load handler, after the first
			// population, and not here.
			Load += PropertySelectorLoad;
			// searchPattern is still empty at this point, so an unfocused box gets the placeholder
			// prompt.
			SetSearchText(searchTextBox.ContainsFocus);
		}

		#endregion

		#region Events

		/// <summary>
		/// Raised when a property is double clicked.
		/// </summary>
		public event EventHandler<EventArgs> PropertySelectDoubleClick;
		/// <summary>
		/// Raised when the selection is changed.
		/// </summary>
		public event EventHandler<EventArgs> SelectionChanged;

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the name of the column to display the properties of.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string ColumnName {
			get { return columnName; }
			set
			{
				// Assigning the same name again returns early and skips a full grid rebuild.
				if (columnName == value)
					return;

				columnName = value;
				PopulateGridView();
			}
		}

		/// <summary>
		/// Gets or sets the underlying data table that hosts the column.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IDataTable DataTable {
			get {
				return dataTable;
			}
			set
			{
				if (dataTable == value)
					return;

				dataTable = value;
				// Rebuilds at once; PopulateGridView does nothing in design mode.
				PopulateGridView();
			}
		}

		/// <summary>
		/// Gets a property container for the data table properties.
		/// </summary>
		/// <remarks>
		/// <para>Note: Do not store the returned property container.</para>
		/// </remarks>
		public IDataPropertyContainer DataTablePropertyContainer {
			get
			{
				IDataPropertyContainer container = null;
				// A concrete DataTable is its own property container, so values written to the
				// container land on the table itself.
				if (DataTable is DataTable defaultDataTable)
				{
					container = defaultDataTable;
				}
				else if (DataTable.PropertyRegistry != null)
				{
					// Any other table implementation gets a new detached container on each call,
					// filled with every table-class property's default value or null when it has
					// none. Hence the remark not to store the result.
					UnboundPropertyContainer unboundContainer = new UnboundPropertyContainer();
					foreach (IDataProperty property in DataTable.PropertyRegistry.GetProperties(DataPropertyClass.Table))
					{
						if (property.HasDefaultValue)
							unboundContainer.SetProperty(property.Name, property.Value);
						else
							unboundContainer.SetProperty(property.Name, null);
					}
					container = unboundContainer;
				}
				return container;
			}
		}

		/// <summary>
		/// Control options, used to control how to display the property control.
		/// </summary>
		public ControlOptions Options {
			get { return options; }
		}

		/// <summary>
		/// Property resource items.
		/// </summary>
		public IList<PropertyDisplayItem> Properties {
			// Returns a read-only view of the list as it is now. A later rebuild may clear that
			// list or replace displayItems with a new one.
			get { return displayItems.AsReadOnly(); }
		}

		/// <summary>
		/// Gets the currently used data property registry.
		/// </summary>
		public IDataPropertyRegistry PropertyRegistry {
			get
			{
				// Lookup order is an IDataPropertyRegistry service, then the DataManager's
				// registry, then the table's own registry. Without a service provider the first
				// two steps are skipped.
				if (ServiceProvider != null)
				{
					IDataPropertyRegistry service = ServiceProvider.GetService<IDataPropertyRegistry>();
					if (service != null) {
						return service;
					}

					if (DataManager != null) {
						return DataManager.Properties;
					}
				}

				return DataTable?.PropertyRegistry;
			}
		}

		/// <summary>
		/// Returns a list of the selected properties
		/// </summary>
		public IList<PropertyDisplayItem> SelectedProperties {
			get {
				List<PropertyDisplayItem> selectedProperties = new List<PropertyDisplayItem>();
				foreach (DataGridViewRow row in propertyGridView.SelectedRows) {
					// Rows past the end of the current list are ignored rather than indexed.
					if (row.Index < displayItems.Count) {
						PropertyDisplayItem item = displayItems[row.Index];
						selectedProperties.Add(item);
					}
				}
				return selectedProperties;
			}
		}

		/// <summary>
		/// Gets or sets the selected property for the underlying data table.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public PropertyDisplayItem SelectedProperty {
			get { return selectedProperty; }
			set {
				selectedProperty = value;
				// While hidden the value is only stored. The next PopulateGridView reselects it if
				// it still exists.
				if (Visible == false)
					return;
				if (selectedProperty == null)
					propertyGridView.ClearSelection();
				else
					ShowProperty(selectedProperty.Name, selectedProperty.DataPropertyClass);
			}
		}

		/// <summary>
		/// Gets the service provider.
		/// </summary>
		public IServiceProvider ServiceProvider {
			get { return serviceProvider; }
		}

		/// <summary>
		/// Resolved on every access. It is null when there is no table, no column name, or no
		/// column of that name.
		/// </summary>
		private IDataColumn DataColumn {
			get
			{
				if (DataTable != null && string.IsNullOrEmpty(columnName) == false && DataTable.TryGetColumn(columnName, out IDataColumn column))
					return column;
				return null;
			}
		}

		/// <summary>
		/// Taken from the service provider first, and otherwise from the context of a concrete
		/// DataTable; it is null when neither yields one.
		/// </summary>
		private DataManager DataManager {
			get
			{
				DataManager dataManager = null;
				if (ServiceProvider != null)
					dataManager = ServiceProvider.GetService<DataManager>();
				if (dataManager == null && DataTable is DataTable defaultDataTable)
					dataManager = defaultDataTable.Context.GetService<DataManager>();
				return dataManager;
			}
		}

		/// <summary>
		/// The check compares the exact runtime type, so types derived from DataTable do not
		/// qualify; a null table gives false.
		/// </summary>
		private bool EditOfColumnAndTablePropertiesAllowed {
			get
			{
				return Options.AllowPropertyEditing && (DataTable?.GetType() == typeof(DataTable));
			}
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Adds context menu item
		/// </summary>
		/// <param name="displayName">Name.</param>
		/// <param name="onClick">On click.</param>
		public ToolStripMenuItem AddContextMenuItem(string displayName, EventHandler onClick)
		{
			ToolStripMenuItem item = new ToolStripMenuItem();
			item.Text = displayName;
			item.Click += onClick;
			// Inserting at index 0 puts each new item above the designer's New, Edit and Delete
			// items and above items added earlier.
			contextMenu.Items.Insert(0, item);

			return item;
		}

		/// <summary>
		/// Adds a new property based on the selected propertyClass
		/// </summary>
		/// <param name="propertyClass"></param>
		public void AddNewProperty(DataPropertyClass propertyClass)
		{
			// Example: ShowSingleValued false with ShowListValued true gives true. With both
			// options at their default of true the new property is single-valued.
			bool isListValued = !Options.ShowSingleValued && Options.ShowListValued;
			AddNewProperty(propertyClass, isListValued);
		}

		/// <summary>
		/// Adds a new property based on the selected propertyClass
		/// </summary>
		/// <param name="propertyClass"></param>
		/// <param name="isListValued"></param>
		public void AddNewProperty(DataPropertyClass propertyClass, bool isListValued)
		{
			IDataPropertyContainer container = null;
			// Document properties always use a null container. A column property also gets null
			// when no column resolves.
			switch (propertyClass)
			{
				case DataPropertyClass.Column:
					if (DataColumn != null)
						container = DataColumn.Properties;
					break;
				case DataPropertyClass.Table:
					container = DataTablePropertyContainer;
					break;
				case DataPropertyClass.Document:
					break;
			}
			AddNewProperty(propertyClass, container, isListValued);
		}

		/// <summary>
		/// Deletes the selected properties.
		/// </summary>
		public void DeleteSelectedProperties() {
			// Declining the confirmation leaves the registry and the grid untouched.
			if (!DataFormsUtilities.GetConfirmation(this, Elteno.Dxp.Forms.Properties.Resources.DocumentPropertiesDialog_DeletePropertiesConfirmation))
				return;

			// Removal uses the document's registry, reached through the AnalysisApplication
			// service, and not the PropertyRegistry property.
			DataPropertyRegistry registry = ServiceProvider.GetService<AnalysisApplication>().Document.Data.Properties;
			// All removals run inside one registry transaction. Selected items no longer found in
			// the registry are skipped.
			registry.Transactions.ExecuteTransaction(() =>
				{
					foreach (DataGridViewRow row in propertyGridView.SelectedRows) {
						PropertyDisplayItem item = displayItems[row.Index];
						if (registry.TryGetProperty(item.DataPropertyClass, item.Name, out DataProperty property))
							registry.RemoveProperty(item.DataPropertyClass, property);
					}

					propertyGridView.ClearSelection();
				});

			// Rebuilds after the transaction so the removed rows disappear and selectedProperty is
			// cleared if its property is gone.
			PopulateGridView();
		}

		/// <summary>
		/// Edits the selected properties.
		/// </summary>
		public void EditSelectedProperty()
		{
			// Only a single selected row can be edited; zero or several rows do nothing.
			if (propertyGridView.SelectedRows.Count != 1)
				return;

			PropertyDisplayItem item = displayItems[propertyGridView.SelectedRows[0].Index];
			IDataPropertyContainer container = null;
			switch (item.DataPropertyClass)
			{
				case DataPropertyClass.Column:
					if (DataColumn != null)
						container = DataColumn.Properties;
					break;
				case DataPropertyClass.Table:
					container = DataTablePropertyContainer;
					break;
				case DataPropertyClass.Document:
					break;
			}
			// Column and table properties need a resolved container. Document properties go on
			// with null, which makes EditProperty write the new value to the property itself.
			if (container == null && item.DataPropertyClass != DataPropertyClass.Document)
				return;

			EditProperty(item.Name, item.DataPropertyClass, container);
		}

		/// <summary>
		/// Init control.
		/// </summary>
		/// <param name="provider">Service provider. Needed for controlling document properties.</param>
		public void Init(IServiceProvider provider)
		{
			// MultiSelect is copied from Options only here, so Options.MultiSelect must be set
			// before Init is called.
			serviceProvider = provider;
			propertyGridView.MultiSelect = Options.MultiSelect;
		}

		/// <summary>
		/// Gets if the current selection allows for deletion.
		/// </summary>
		/// <returns></returns>
		public bool IsDeleteAllowed() {
			if (propertyGridView.SelectedRows.Count == 0)
				return false;
			if (Options.AllowPropertyEditing == false)
				return false;

			// Every selected row must pass every check. The first row that fails ends the loop
			// with false.
			bool allowed = true;
			foreach (DataGridViewRow row in propertyGridView.SelectedRows) {
				PropertyDisplayItem item = displayItems[row.Index];

				if (EditOfColumnAndTablePropertiesAllowed == false)
				{
					if (item.DataPropertyClass == DataPropertyClass.Column || item.DataPropertyClass == DataPropertyClass.Table)
					{
						allowed = false;
						break;
					}
				}

				if (DataManager == null) {
					allowed = false;
					break;
				}
				if (!IsPropertyDeletable(item.Name, item.DataPropertyClass)) {
					allowed = false;
					break;
				}
			}
			return allowed;
		}

		/// <summary>
		/// Gets if the selected property is editable.
		/// </summary>
		/// <returns></returns>
		public bool IsEditPropertyEnabled() {
			if (propertyGridView.SelectedRows.Count != 1)
				return false;
			if (Options.AllowPropertyEditing == false)
				return false;

			PropertyDisplayItem item = displayItems[propertyGridView.SelectedRows[0].Index];

			if (EditOfColumnAndTablePropertiesAllowed == false)
			{
				if (item.DataPropertyClass == DataPropertyClass.Column || item.DataPropertyClass == DataPropertyClass.Table)
					return false;
			}

			if (DataManager == null)
				return false;

			// Apart from the registry flags, a property named exactly "Name" is never offered for
			// editing.
			return IsPropertyEditable(item.Name, item.DataPropertyClass) && (item.Name != "Name");
		}

		/// <summary>
		/// Refresh the property gridview and all data inside it.
		/// </summary>
		public void RefreshPropertyList()
		{
			PopulateGridView();
		}

		/// <summary>
		/// Select the property in the gridview matching the supplied name and property class.
		/// </summary>
		/// <param name="propertyName">Property name.</param>
		/// <param name="propertyClass">Property class.</param>
		public void SetSelectedProperty(string propertyName, DataPropertyClass propertyClass)
		{
			// ShowProperty selects the row with events enabled again, so once Load has wired the
			// handler, selectedProperty and the SelectionChanged event follow the new row.
			ShowProperty(propertyName, propertyClass);
		}

		private void AddNewProperty(DataPropertyClass dataPropertyClass, IDataPropertyContainer propertyContainer, bool isListValued)
		{
			AddEditDataPropertyDialog dialog = new AddEditDataPropertyDialog(PropertyRegistry, dataPropertyClass, propertyContainer, isListValued, Options.DataTypeFilter);
			if (dialog.ShowDialog(this) == DialogResult.OK) {
				// New properties are always user-editable, and they are list-valued only when the
				// caller asked for it.
				DataPropertyAttributes attributes = DataProperty.DefaultAttributes | DataPropertyAttributes.IsEditable;
				if (isListValued)
					attributes |= DataPropertyAttributes.IsListValued;
				DataProperty property = DataProperty.CreateCustomPrototype(dialog.DataPropertyName, dialog.Description, dialog.DataPropertyValue, dialog.DataPropertyType, attributes);

				// The prototype is added to the DataManager's registry under the requested class.
				// Without a DataManager nothing is added, yet the grid is still rebuilt.
				if (DataManager != null)
					DataManager.Properties.AddProperty(dataPropertyClass, property);

				// Rebuilds first so the new property has a row, then scrolls to it and selects it.
				PopulateGridView();
				ShowProperty(dialog.DataPropertyName, dataPropertyClass);
			}
		}

		private void BuildDisplayItemList()
		{
			// Clear empties whichever list displayItems refers to now. Because allItems is
			// reassigned below, the previous full list is simply replaced.
			displayItems.Clear();

			// Rows are gathered in the order document, table, column before sorting. Each class is
			// included only if its option is on and its source exists.
			if (Options.ShowDocumentProperties)
				BuildPropertyDisplayList(null, DataPropertyClass.Document);

			if (Options.ShowTableProperties && DataTable != null && DataTable.PropertyRegistry != null)
				BuildPropertyDisplayList(DataTablePropertyContainer, DataPropertyClass.Table);

			if (Options.ShowColumnProperties && DataColumn != null)
				BuildPropertyDisplayList(DataColumn.Properties, DataPropertyClass.Column);

			string fixedPattern = ExpressionParser.FixColumnSearchExpression(string.IsNullOrEmpty(searchPattern) ? string.Empty : searchPattern.Trim());
			// Without a pattern both fields refer to one list. With a pattern, displayItems
			// becomes a new filtered list and allItems keeps the full one, which PopulateGridView
			// uses to tell a filtered-out selection from a deleted one.
			allItems = displayItems;
			if (!string.IsNullOrEmpty(fixedPattern))
				displayItems = new List<PropertyDisplayItem>(SearchableCollection.FindAll(fixedPattern, allItems));
		}

		private void BuildPropertyDisplayList(IDataPropertyContainer propertyContainer, DataPropertyClass dataPropertyClass)
		{
			IDataPropertyRegistry registry = PropertyRegistry;
			if (registry != null)
			{
				foreach (IDataProperty property in registry.GetProperties(dataPropertyClass))
				{
					// With a null container (document class) every registry property is
					// considered. Otherwise only properties the container holds are listed.
					if (propertyContainer == null || propertyContainer.PropertyExists(property.Name))
					{
						if (property.IsUserVisible)
						{
							// Non-editable properties are dropped only when ShowOnlyUserEditable
							// is set; editable ones always pass this test.
							if ((property.IsUserEditable == false && Options.ShowOnlyUserEditable == false) || property.IsUserEditable == true)
							{
								// This test and the next combine to form the list-valued filter. A
								// list-valued property is dropped only when ShowSingleValued is
								// true and ShowListValued is false, and a single-valued one only
								// when ShowSingleValued is false and ShowListValued is true. With
								// both options false, both kinds pass.
								if (!property.IsListValued || !Options.ShowSingleValued || Options.ShowListValued)
								{
									if (property.IsListValued || Options.ShowSingleValued || !Options.ShowListValued)
									{
										if (Options.ExcludePredicate == null || Options.ExcludePredicate(property) == false)
										{
											// Properties without a data type are skipped. A null
											// DataTypeFilter lets every type through.
											if (property.DataType != null && Options.ShowDataType(property.DataType))
											{
												// Shown values come from the container when there is
												// one, and from the property's own value for
												// document properties.
												object propertyValue = propertyContainer != null ? propertyContainer.GetProperty(property.Name) : property.Value;
												PropertyDisplayItem item = new PropertyDisplayItem(property, dataPropertyClass);
												item.FormattedValue = DataPropertyUtility.FormatExistingPropertyValue(property.Name, propertyValue, dataPropertyClass, propertyContainer, registry);
												displayItems.Add(item);
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}

		private void ColumnPropertyToolStripMenuItemClick(object sender, EventArgs e) {
			AddNewProperty(DataPropertyClass.Column);
		}

		private void ContextMenuOpening(object sender, System.ComponentModel.CancelEventArgs e) {
			// With nothing selected the menu does not open at all, so the New submenu is also
			// reachable only when at least one row is selected.
			if (propertyGridView.SelectedRows.Count == 0) {
				e.Cancel = true;
				return;
			}

			editToolStripMenuItem.Enabled = IsEditPropertyEnabled();
			deleteToolStripMenuItem.Enabled = IsDeleteAllowed();

			documentPropertyToolStripMenuItem.Enabled = Options.AllowPropertyEditing && DataManager != null && Options.ShowDocumentProperties;
			dataTablePropertyToolStripMenuItem.Enabled = EditOfColumnAndTablePropertiesAllowed && Options.ShowTableProperties;
			columnPropertyToolStripMenuItem.Enabled = DataColumn != null && EditOfColumnAndTablePropertiesAllowed && Options.ShowColumnProperties;

			// Must come after the three assignments above, because it reads their Enabled states.
			newToolStripMenuItem.Enabled = IsNewMenuEnabled();
		}

		private void DataTablePropertyToolStripMenuItemClick(object sender, EventArgs e) {
				AddNewProperty(DataPropertyClass.Table);
		}

		private void DeleteToolStripMenuItemClick(object sender, EventArgs e) {
			DeleteSelectedProperties();
		}

		private void DisableSelectionChanged() {
			// Calls nest. Each call must be paired with EnableSelectionChanged, which raises the
			// event only when the count returns to zero.
			disableSelectionChangedCounter++;
		}

		private void DoPropertySearch()
		{
			// Placeholder text is never searched for.
			if (textSearchBoxContainsUserData == false)
				return;

			string newPattern = searchTextBox.Text;
			try
			{
				if (searchPattern != newPattern)
				{
					// The wait cursor covers the rebuild, and the finally block puts the control's
					// cursor back even if the rebuild throws.
					Cursor.Current = Cursors.WaitCursor;

					searchPattern = newPattern;
					PopulateGridView();
				}
			}
			finally
			{
				Cursor.Current = Cursor;
			}
		}

		private void DocumentPropertyToolStripMenuItemClick(object sender, EventArgs e) {
			AddNewProperty(DataPropertyClass.Document);
		}

		private void EditProperty(string name, DataPropertyClass dataPropertyClass, IDataPropertyContainer propertyContainer)
		{
			DataPropertyRegistry propertyRegistry = ServiceProvider.GetService<AnalysisApplication>().Document.Data.Properties;
			if (!propertyRegistry.TryGetProperty(dataPropertyClass, name, out DataProperty property))
				return;

			// With a container, the dialog's default value is the container's current value and
			// its value is the registry property's value. Without a container both come from the
			// property.
			object defaultValue = propertyContainer != null ? propertyContainer.GetProperty(property.Name) : property.Value;
			object value = property.Value;
			using (var editDialog = new AddEditDataPropertyDialog(AddEditDataPropertyDialog.DialogMode.Edit, name, property.Description, property.DataType, defaultValue, value, property.IsStandard, propertyRegistry, dataPropertyClass, propertyContainer, property.IsListValued))
			{
				editDialog.ValidatePropertyValue += ContentTypeValidator.ValidateContentType;

				if (editDialog.ShowDialog(this) != DialogResult.OK)
					return;

				// Both values and the description are written in one transaction. With a
				// container, the property's own value takes the dialog's default value and the
				// container gets the edited value.
				propertyRegistry.Transactions.ExecuteTransaction(() =>
					{
						if (propertyContainer == null)
							property.Value = editDialog.DataPropertyValue;
						else
						{
							property.Value = editDialog.DataPropertyDefaultValue;
							propertyContainer.SetProperty(name, editDialog.DataPropertyValue);
						}

						property.Description = editDialog.Description;
					});

				PopulateGridView();
			}
		}

		private void EditToolStripMenuItemClick(object sender, EventArgs e) {
			EditSelectedProperty();
		}

		private void EnableSelectionChanged() {
			// The counter never drops below zero. When it reaches zero, SelectionChanged is raised
			// once, even if the selection did not actually change.
			if(disableSelectionChangedCounter > 0)
				--disableSelectionChangedCounter;
			if(disableSelectionChangedCounter == 0)
				OnSelectionChanged(new EventArgs());
		}

		private static string GetPropertyClassPresentation(DataPropertyClass dataPropertyClass)
		{
			string propertyClass = string.Empty;
			// Classes not listed here show an empty string.
			switch (dataPropertyClass) {
				case DataPropertyClass.Document:
					propertyClass = Resources.PropertyTypeDocument;
					break;
				case DataPropertyClass.Column:
					propertyClass = Resources.PropertyTypeColumn;
					break;
				case DataPropertyClass.Table:
					propertyClass = Resources.PropertyTypeDataTable;
					break;
			}

			return propertyClass;
		}

		/// <summary>
		/// Returns the index of the first item that matches both name and class, or -1 when there
		/// is none.
		/// </summary>
		private static int GetPropertyIndex(List<PropertyDisplayItem> list, string name, DataPropertyClass propertyClass) {
			int index = -1;
			PropertyDisplayItem property = list.Find(delegate (PropertyDisplayItem item) {
				return (item.Name == name && item.DataPropertyClass == propertyClass);
			});

			if (property != null) {
				index = list.IndexOf(property);
			}
			return index;
		}

		private string GetScriptName(PropertyDisplayItem displayItem)
		{
			// Only document properties can show a script name: the one attached to the managed
			// property through the document's script manager. All other cases give an empty
			// string.
			if (displayItem.DataPropertyClass == DataPropertyClass.Document)
			{
				Document document = serviceProvider.GetService<Document>();
				Elteno.Dxp.Data.DataProperties.ManagedDataProperty managedDataProperty = document.DataPropertyContainer.GetManagedDataProperty(displayItem.DataProperty.Name);
				Elteno.Dxp.Application.Scripting.ManagedScript script = null;
				if (document.ScriptManager.TryGetScriptEventHandler(managedDataProperty, out script) && script.ManagedScriptReference != null)
				{
					return script.ManagedScriptReference.ScriptDefinition.Name;
				}
			}
			return String.Empty;
		}

		private bool IsNewMenuEnabled()
		{
			// Enabled when at least one of the three add commands is enabled.
			return (dataTablePropertyToolStripMenuItem.Enabled || columnPropertyToolStripMenuItem.Enabled || documentPropertyToolStripMenuItem.Enabled);
		}


		private bool IsPropertyDeletable(string propertyName, DataPropertyClass dataPropertyClass)
		{
			// False when the registry has no property of that class and name.
			return PropertyRegistry.TryGetProperty(dataPropertyClass, propertyName, out IDataProperty property) && property.IsDeletable;
		}

		private bool IsPropertyEditable(string propertyName, DataPropertyClass dataPropertyClass)
		{
			bool isEditable = false;

			// Editable here means user-editable, not calculated, not list-valued and of a simple
			// data type. An unknown property gives false.
			if (PropertyRegistry.TryGetProperty(dataPropertyClass, propertyName, out IDataProperty property))
				isEditable = property.IsUserEditable && !property.IsCalculated && !property.IsListValued && property.DataType.IsSimple;

			return isEditable;
		}

		private void OnSelectionChanged(EventArgs e) {
			if (SelectionChanged != null)
				SelectionChanged(this, e);
		}

		private void PopulateGridView()
		{
			if (DesignMode)
				return;

			// Held down for the whole rebuild so that the grid's own selection events neither
			// clear selectedProperty nor raise the public event part-way through.
			DisableSelectionChanged();
			BuildDisplayItemList();
			displayItems.Sort(new PropertyComparer(sortMode));
			// In virtual mode this row count alone decides how many rows the grid asks for through
			// CellValueNeeded.
			propertyGridView.RowCount = displayItems.Count;
			SetHeaderSortDirection();
			propertyGridView.Invalidate();
			propertyGridView.ClearSelection();
			if (selectedProperty != null)
			{
				// Three cases. If the selected property is gone from allItems it is forgotten. If
				// it exists but is filtered out by the search it is kept without a selected row.
				// Otherwise its row is selected again.
				if (GetPropertyIndex(allItems, selectedProperty.Name, selectedProperty.DataPropertyClass) != -1)
				{
					int newIndex = GetPropertyIndex(displayItems, selectedProperty.Name, selectedProperty.DataPropertyClass);
					if (newIndex != -1)
						propertyGridView.Rows[newIndex].Selected = true;
				}
				else
					selectedProperty = null;
			}
			// Closes the matching DisableSelectionChanged call, which raises SelectionChanged once
			// when no outer call is pending.
			EnableSelectionChanged();
		}

		private void PropertyGridViewCellMouseDown(object sender, DataGridViewCellMouseEventArgs e) {
			// A right click on a row outside the selection selects that row alone. A right click
			// inside a multi-row selection keeps the whole selection for the context menu.
			if (e.Button == MouseButtons.Right && e.RowIndex >= 0) {
				if (!propertyGridView.Rows[e.RowIndex].Selected) {
					propertyGridView.ClearSelection();
					propertyGridView.Rows[e.RowIndex].Selected = true;
				}
			}
		}

		private void PropertyGridViewCellToolTipTextNeeded(object sender, DataGridViewCellToolTipTextNeededEventArgs e) {
			if (e.RowIndex < 0 || e.RowIndex >= displayItems.Count)
				return;

			// The value column's tooltip is the cell's own text. The other columns show the name
			// and, on the next line, the registry description when there is one.
			if (e.ColumnIndex == 3) {
				e.ToolTipText = propertyGridView[e.ColumnIndex, e.RowIndex].Value.ToString();
				return;
			}

			PropertyDisplayItem displayItem = displayItems[e.RowIndex];
			string name = displayItem.Name;
			string description = PropertyRegistry.GetProperty(displayItem.DataPropertyClass, name).Description;
			StringBuilder builder = new StringBuilder(name);
			if (!string.IsNullOrEmpty(description)) {
				builder.AppendLine();
				builder.AppendLine(description);
			}
			e.ToolTipText = builder.ToString();
		}

		private void PropertyGridViewCellValueNeeded(object sender, DataGridViewCellValueEventArgs e) {
			// Guards against cell requests that can arrive while the list is empty.
			if (displayItems.Count == 0)
				return;

			PropertyDisplayItem item = displayItems[e.RowIndex];

			// Column indexes follow the designer's column order: name, data type, property class,
			// value, script name.
			switch (e.ColumnIndex) {
				case 0:
					e.Value = item.Name;
					break;
				case 1:
					e.Value = item.DataProperty.DataType.Name;
					// List-valued types wrap the type name in the localized list-values format.
					if (item.DataProperty.IsListValued)
						e.Value = Elteno.Dxp.Internal.Utilities.Localization.Format(Elteno.Dxp.Data.Properties.Resources.ListValuesPropertyType, e.Value);
					break;
				case 2:
					e.Value = GetPropertyClassPresentation(item.DataPropertyClass);
					break;
				case 3:
					e.Value = item.FormattedValue;
					break;
				case 4:
					e.Value = GetScriptName(item);
					break;
			}
		}

		private void PropertyGridViewColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
		{
			SortColumn selectedSortColumn;
			// Header 0 sorts by name and header 2 is ignored. Header 1 and any later header map to
			// SortColumn.PropertyType.
			switch (e.ColumnIndex) {
				case 0:
					selectedSortColumn = SortColumn.Name;
					break;
				case 1:
					selectedSortColumn = SortColumn.PropertyType;
					break;
				case 2:
					return;
				default:
					selectedSortColumn = SortColumn.PropertyType;
					break;
			}

			// Repeated clicks on the same header cycle Ascending, Descending, None and then
			// Ascending again. Example: three clicks on the name header give ascending, then
			// descending, then the default class order with no glyph. A click on a different
			// header starts at Ascending.
			if (sortMode.SortColumn == selectedSortColumn)
			{
				switch (sortMode.SortOrder)
				{
					case SortOrder.Ascending:
						sortMode.SortOrder = SortOrder.Descending;
						break;
					case SortOrder.Descending:
						sortMode.SortOrder = SortOrder.None;
						break;
					case SortOrder.None:
						sortMode.SortOrder = SortOrder.Ascending;
						break;
				}
			}
			else
				sortMode.SortOrder = SortOrder.Ascending;
			sortMode.SortColumn = selectedSortColumn;
			
			PopulateGridView();
		}

		private void PropertyGridViewMouseDoubleClick(object sender, MouseEventArgs e)
		{
			DataGridView.HitTestInfo hitTest = propertyGridView.HitTest(e.X, e.Y);
			if (hitTest == null)
				return;
			// Double clicks on a column header are ignored. Any other double click raises the
			// event, including one on empty grid space.
			if (hitTest.Type == DataGridViewHitTestType.ColumnHeader)
				return;

			if (PropertySelectDoubleClick != null)
				PropertySelectDoubleClick(this, e);
		}

		private void PropertyGridViewSelectionChanged(object sender, EventArgs e)
		{
			// Grid selection changes made while the counter is raised are ignored. Otherwise the
			// first selected row becomes selectedProperty.
			if (disableSelectionChangedCounter == 0)
			{
				selectedProperty = propertyGridView.SelectedRows.Count > 0 ? displayItems[propertyGridView.SelectedRows[0].Index] : null;
				OnSelectionChanged(new EventArgs());
			}
		}

		private void PropertySelectorLoad(object sender, EventArgs e)
		{
			// ShowPropertyClassColumn and ShowScriptNameColumn default to false, so those columns
			// stay hidden unless enabled before Load.
			colDataType.Visible = Options.ShowPropertyDataTypeColumn;
			colPropertyType.Visible = Options.ShowPropertyClassColumn;
			colScriptName.Visible = Options.ShowScriptNameColumn;
			PopulateGridView();
			// Handlers are attached after the first population, so the initial rebuild raises no
			// grid selection or search events here.
			propertyGridView.SelectionChanged += PropertyGridViewSelectionChanged;
			propertyGridView.CellValueNeeded += PropertyGridViewCellValueNeeded;
			propertyGridView.CellToolTipTextNeeded += PropertyGridViewCellToolTipTextNeeded;
			searchTextBox.TextChanged += SearchTextBoxTextChanged;
			searchTextBox.Enter += SearchTextBoxEnter;
			searchTextBox.Leave += SearchTextBoxLeave;
			propertyGridView.CellMouseDown += PropertyGridViewCellMouseDown;
		}

		private void SearchTextBoxEnter(object sender, EventArgs e)
		{
			SetSearchText(true);
		}

		private void SearchTextBoxLeave(object sender, EventArgs e)
		{
			// Leaving the box applies any pending search at once, before the placeholder may
			// replace the text.
			DoPropertySearch();
			SetSearchText(false);
		}

		private void SearchTextBoxTextChanged(object sender, EventArgs e)
		{
			// Restarting on each keystroke means the search runs once, 250 ms after the last
			// change.
			searchTimer.Stop();
			searchTimer.Start();
			searchTimer.Enabled = true;
		}

		private void SearchTimerTick(object sender, EventArgs e)
		{
			// Stopped on the first tick so that one pause in typing runs one search.
			searchTimer.Stop();
			searchTimer.Enabled = false;
			DoPropertySearch();
		}

		private void SetHeaderSortDirection()
		{
			// Header index for each sort column: name 0, property type 1, value 2. The glyph goes
			// on that header after the first three headers are cleared.
			int sortIndex = 0;
			switch (sortMode.SortColumn)
			{
				case SortColumn.Name:
					sortIndex = 0;
					break;
				case SortColumn.PropertyType:
					sortIndex = 1;
					break;
				case SortColumn.Value:
					sortIndex = 2;
					break;
			}

			propertyGridView.Columns[0].HeaderCell.SortGlyphDirection = SortOrder.None;
			propertyGridView.Columns[1].HeaderCell.SortGlyphDirection = SortOrder.None;
			propertyGridView.Columns[2].HeaderCell.SortGlyphDirection = SortOrder.None;
			propertyGridView.Columns[sortIndex].HeaderCell.SortGlyphDirection = sortMode.SortOrder;
		}

		private void SetSearchText(bool hasFocus)
		{
			bool isSearchExpressionEmpty = searchPattern.Length == 0;
			// The placeholder is shown only when no pattern is applied and the box has no focus.
			// Otherwise the applied pattern is shown in black as user text.
			if (isSearchExpressionEmpty && hasFocus == false)
			{
				textSearchBoxContainsUserData = false;
				searchTextBox.Text = Resources.TypeToSearch;
				searchTextBox.ForeColor = Elteno.Dxp.Framework.Utilities.GlobalColors.Frame.ToColor();
				return;
			}
			textSearchBoxContainsUserData = true;
			searchTextBox.Text = searchPattern;
			searchTextBox.ForeColor = System.Drawing.Color.Black;
		}

		private void ShowProperty(string name, DataPropertyClass propertyClass)
		{
			int index = GetPropertyIndex(displayItems, name, propertyClass);
			if (index != -1)
			{
				DisableSelectionChanged();
				int displayedRowCount = propertyGridView.DisplayedRowCount(false);
				int firstDisplayedIndex = propertyGridView.FirstDisplayedScrollingRowIndex;
				// Scrolls only when the row is out of view, placing it near the middle. Example:
				// index 50 with 10 visible rows sets the first displayed row to 45.
				if (index < firstDisplayedIndex || index > firstDisplayedIndex + displayedRowCount - 1)
				{
					int center = index - (displayedRowCount / 2);
					if (center < 0)
						center = 0;

					// Exceptions from setting the scroll position are swallowed, and the selection
					// still moves.
					try
					{
						propertyGridView.FirstDisplayedScrollingRowIndex = center;
					}
					catch (InvalidOperationException)
					{
						// Work-around when (FirstDiplayScrollingRowIndex + displayedRowCount - 1) exceed the index range.
					}
				}
				propertyGridView.ClearSelection();
				// Re-enabled before the row is selected, so the grid's selection handler records
				// the new item and raises SelectionChanged.
				EnableSelectionChanged();
				propertyGridView.Rows[index].Selected = true;
			}
			else
				propertyGridView.ClearSelection();
		}

		#endregion

		#region SortMode Structure
		/// <summary>
		/// A mutable struct. The sortMode field is changed in place through these setters, while
		/// PropertyComparer works on its own copy.
		/// </summary>
		private struct SortMode
		{
			private SortColumn sortColumn;
			private SortOrder sortOrder;

			public SortMode(SortColumn sortColumn, SortOrder sortOrder) 
			{
				this.sortColumn = sortColumn;
				this.sortOrder = sortOrder;
			}

			public SortColumn SortColumn 
			{
				get { return sortColumn; }
				set { sortColumn = value; }
			}

			public SortOrder SortOrder 
			{
				get { return sortOrder; }
				set { sortOrder = value; }
			}
		}
		#endregion

		#region ControlOptions Structure
		/// <summary>
		/// Control options.
		/// </summary>
		internal class ControlOptions
		{
			/// <summary>
			/// Most switches default to true. ShowOnlyUserEditable, ShowPropertyClassColumn and
			/// ShowScriptNameColumn are auto-properties and default to false.
			/// </summary>
			private bool allowPreProcessorVariables = true;
			private bool allowPropertyEditing = true;
			private bool multiSelect = true;
			private bool showColumnProperties = true;
			private bool showDocumentProperties = true;
			private bool showListValued = true;
			private bool showPropertyDataTypeColumn = true;
			private bool showSingleValued = true;
			private bool showTableProperties = true;
			private IEnumerable<DataType> dataTypeFilter;

			/// <summary>
			/// Gets or sets if the pre-processor variables are allowed to be shown.
			/// </summary>
			public bool AllowPreProcessorVariables
			{
				get { return allowPreProcessorVariables; }
				set { allowPreProcessorVariables = value; }
			}

			/// <summary>
			/// Gets or sets if property add/edit/delete is allowed.
			/// </summary>
			public bool AllowPropertyEditing
			{
				get { return allowPropertyEditing; }
				set { allowPropertyEditing = value; }
			}

			/// <summary>
			/// Gets or sets the data type filter.
			/// </summary>
			public IEnumerable<DataType> DataTypeFilter
			{
				get { return dataTypeFilter; }
				set { dataTypeFilter = value; }
			}

			/// <summary>
			/// Gets or sets an exclude predicate.
			/// </summary>
			public Func<IDataProperty, bool> ExcludePredicate { get; set; }

			/// <summary>
			/// Gets or sets if multi select should be allowed.
			/// </summary>
			public bool MultiSelect
			{
				get { return multiSelect; }
				set { multiSelect = value; }
			}

			/// <summary>
			/// Gets or sets if the column properties should be shown.
			/// </summary>
			public bool ShowColumnProperties
			{
				get { return showColumnProperties; }
				set { showColumnProperties = value; }
			}

			/// <summary>
			/// Gets or sets if the document properties should be shown.
			/// </summary>
			public bool ShowDocumentProperties
			{
				get { return showDocumentProperties; }
				set { showDocumentProperties = value; }
			}

			/// <summary>
			/// Gets or sets if list valued properties should be shown.
			/// </summary>
			public bool ShowListValued
			{
				get { return showListValued; }
				set { showListValued = value; }
			}

			/// <summary>
			/// Gets or sets if only user editable properties should be shown.
			/// </summary>
			public bool ShowOnlyUserEditable { get; set; }

			/// <summary>
			/// Gets or sets if a property class column should be shown.
			/// </summary>
			public bool ShowPropertyClassColumn { get; set; }

			/// <summary>
			/// Gets or sets if a property data type column should be shown.
			/// </summary>
			public bool ShowPropertyDataTypeColumn
			{
				get { return showPropertyDataTypeColumn; }
				set { showPropertyDataTypeColumn = value; }
			}

			/// <summary>
			/// Gets or sets if the script name column should be shown.
			/// </summary>
			public bool ShowScriptNameColumn
			{
				get; set;
			}

			/// <summary>
			/// Gets or sets if single value properties should be shown.
			/// </summary>
			public bool ShowSingleValued
			{
				get { return showSingleValued; }
				set { showSingleValued = value; }
			}

			/// <summary>
			/// Gets or sets if the table properties should be shown.
			/// </summary>
			public bool ShowTableProperties
			{
				get { return showTableProperties; }
				set { showTableProperties = value; }
			}

			/// <summary>
			/// Check if the supplied datatype should be shown.
			/// </summary>
			/// <param name="dataType">Datatype to check if should be shown.</param>
			/// <returns></returns>
			public bool ShowDataType(DataType dataType)
			{
				if (dataTypeFilter == null)
					return true;
				// A non-null filter allows only types equal to one of its entries; an empty filter
				// allows none.
				foreach (DataType dt in dataTypeFilter)
				{
					if (dt == dataType)
						return true;
				}
				return false;
			}
		}
		#endregion

		#region PropertyComparer Class
		/// <summary>
		/// The member order matches the header indexes used by SetHeaderSortDirection.
		/// </summary>
		private enum SortColumn
		{
			Name,
			PropertyType,
			Value
		}

		private class PropertyComparer : Comparer<PropertyDisplayItem>
		{
			private SortMode sortMode;

			public PropertyComparer(SortMode sortMode)
			{
				this.sortMode = sortMode;
				// No sort order is turned into ascending by property class, which gives the
				// default document, table, column grouping.
				if (this.sortMode.SortOrder == SortOrder.None)
				{
					this.sortMode.SortColumn = SortColumn.PropertyType;
					this.sortMode.SortOrder = SortOrder.Ascending;
				}
			}

			#region Overrides of Comparer<PropertyDisplayItem>
			public override int Compare(PropertyDisplayItem x, PropertyDisplayItem y)
			{
				int result = 0;

				switch (sortMode.SortColumn)
				{
					case SortColumn.Name:
						// Names are compared with string.CompareTo, which is culture-sensitive.
						result = x.Name.CompareTo(y.Name);
						break;
					case SortColumn.PropertyType:
						result = ComparePropertyClass(x.DataPropertyClass, y.DataPropertyClass);
						// Items of the same class are ordered by name.
						if (result == 0)
							result = x.Name.CompareTo(y.Name);
						break;
					case SortColumn.Value:
						result = x.FormattedValue.CompareTo(y.FormattedValue);
						break;
				}
				// Any order other than Ascending reverses the result.
				return sortMode.SortOrder == SortOrder.Ascending ? result : -result;
			}

			private static int ComparePropertyClass(DataPropertyClass x, DataPropertyClass y)
			{
				// Example: Column against Document gives 2 - 0 = 2, so document properties come
				// first in ascending order.
				return ConvertPropertyClass(x) - ConvertPropertyClass(y);
			}

			private static int ConvertPropertyClass(DataPropertyClass property)
			{
				// Ranks are Document 0, Table 1 and Column 2. Unlisted classes rank 0, the same as
				// Document.
				int value = 0;
				switch (property)
				{
					case DataPropertyClass.Document:
						value = 0;
						break;
					case DataPropertyClass.Column:
						value = 2;
						break;
					case DataPropertyClass.Table:
						value = 1;
						break;
				}
				return value;
			}
		#endregion
		}
		#endregion

		#region PropertyDisplayItem Sub Class
		/// <summary>
		/// Pairs a registry property with the class it was listed under, so the same name can
		/// appear once per class and lookups match on both.
		/// </summary>
		internal class PropertyDisplayItem : INamable {
			private readonly IDataProperty dataProperty;
			private readonly DataPropertyClass type;

			public PropertyDisplayItem(IDataProperty dataProperty, DataPropertyClass propertyClass) {
				this.dataProperty = dataProperty;
				type = propertyClass;
			}

			public IDataProperty DataProperty {
				get { return dataProperty; }
			}

			public DataPropertyClass DataPropertyClass {
				get { return type; }
			}

			public string Name {
				get { return dataProperty.Name; }
			}

			/// <summary>
			/// Set once in BuildPropertyDisplayList. The grid shows this text until the next
			/// rebuild, even if the property value changes in the meantime.
			/// </summary>
			public string FormattedValue { get; set; }
		}
		#endregion
	}
}
