/*
 * Implements a Windows Forms control that lists data properties of one property class in a grid
 * and lets the user add, edit, delete and attach scripts to them, or shows an information model
 * element's properties read only. The grid is filled from the document's data manager, or from an
 * optional property container for per-object values. Each user action updates the grid and its
 * pending state, then calls OnPropertiesChanged. That call writes pending deletions and every row
 * tagged as editable back in one document transaction, and only afterwards raises
 * DataPropertyChanged. DataPropertyClass must be set before Init, because Init and every later
 * lookup read it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Scripting;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Panel = System.Windows.Forms.Panel;

namespace Elteno.Dxp.Forms.Data.DataProperties
{
	/// <summary>
	/// User-control that makes it possible to create/change/delete analysis properties.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DataPropertiesControl : UserControl
	{
		/// <summary>
		/// Class that represents the table-cell for the property value.
		/// </summary>
		private class ValueCellItem
		{
			/// <summary>
			/// Formatted text that the grid shows for this cell; Value keeps the unformatted value
			/// that is written back.
			/// </summary>
			private readonly string displayName;
			public ValueCellItem(object value, string formattedValue, string description)
			{
				Value = value;
				displayName = formattedValue;
				Description = description;
			}

			public string Description { get; private set; }

			public object Value { get; private set; }

			/// <summary>
			/// The grid displays the cell object through ToString, so the formatted text is what
			/// the user sees.
			/// </summary>
			public override string ToString()
			{
				return displayName;
			}
		}

		/// <summary/>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		public delegate void DataPropertyChangedEventHandler(object sender, DataPropertyChangedEventArgs args);

		/// <summary/>
		public event DataPropertyChangedEventHandler DataPropertyChanged;

		/// <summary/>
		public event ValidatePropertyValueEventHandler ValidatePropertyValue;

		/// <summary/>
		public DataPropertyClass DataPropertyClass
		{
			// Init, the grid fill and every property lookup read this class, so set it before
			// calling Init.
			get { return dataPropertyClass; }
			set { dataPropertyClass = value; }
		}

		/// <summary/>
		public IDataPropertyContainer IDataPropertyContainer
		{
			get { return propertyContainer; }
		}

		/// <summary/>
		public void Disable()
		{
			// Drops pending deletions and default-value edits and empties the grid, then reruns
			// the selection handler so the buttons match an empty selection.
			deletedAnalysisProperties.Clear();
			indexesToDefaultEdits.Clear();
			AnalysisPropertyDataGridView.Rows.Clear();
			PropertyDataGridViewSelectionChanged(this, EventArgs.Empty);
		}

		/// <summary/>
		public void Init(Document doc)
		{
			// With no container, values shown and written are the property values held by the data
			// manager.
			Init(doc, null);
		}

		/// <summary/>
		public void Init(Document doc, IDataPropertyContainer container)
		{
			Robustness.ValidateArgumentNotNull("doc", doc);
			// The container, document and data manager are assigned before the grid is filled,
			// because the fill reads values through them.
			propertyContainer = container;
			document = doc;
			dataManager = document.Data;

			deletedAnalysisProperties.Clear();
			indexesToDefaultEdits.Clear();
			InitPropertyDataGridView();

			// Evaluate which columns should be visible depending on if we are initializing for an analysis or datatable
			bool isAnalysisProp = dataPropertyClass == DataPropertyClass.Document;
			// The script column is visible only for document-class properties, and the script
			// button also needs the scripting service to allow Python authoring.
			propertyScriptEvent.Visible = isAnalysisProp;
			if (isAnalysisProp)
			{
				Elteno.Dxp.Framework.License.LicenseManager licenseManager = doc.Context.GetService<Elteno.Dxp.Framework.License.LicenseManager>();
				bool allowScripting = doc.Context.GetService<ScriptService>().MayAuthorPython(licenseManager);
				scriptButton.Visible = allowScripting;
			}
			else
			{
				scriptButton.Visible = false;
			}
		}

		/// <summary>
		/// Gets or sets the information model element whose properties the control lists, read
		/// only, instead of the data properties of the document; null clears the list.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		internal Elteno.Dxp.Forms.Data.InformationDesigner.Cache.CachedModelElement Element
		{
			get
			{
				return element;
			}

			set
			{
				// Rows are added read only and without the editable tag, so the edit button stays
				// disabled; GetIsDeletable returns false while an element is set, so delete stays
				// disabled too.
				element = value;
				AnalysisPropertyDataGridView.Rows.Clear();
				if (value != null)
				{
					foreach (KeyValuePair<string, string> property in value.Properties)
					{
						int newRow = AddRow(property.Key, DataType.String, new ValueCellItem(property.Value, property.Value, string.Empty), string.Empty);
						AnalysisPropertyDataGridView.Rows[newRow].ReadOnly = true;
					}
				}

				UpdateToolTips(CreateEnumerator(AnalysisPropertyDataGridView.Rows));
				AnalysisPropertyDataGridView.ClearSelection();
			}
		}

		/// <summary>
		/// Cell order must match the column constants: name, type, value, script name.
		/// </summary>
		private int AddRow(string name, DataType dataType, ValueCellItem value, string scriptName)
		{
			return AnalysisPropertyDataGridView.Rows.Add(name, dataType, value, scriptName);
		}

		private void AnalysisPropertyDataGridViewCellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
		{
			// Switches to single-cell selection for the edit; CellEndEdit restores full-row
			// multi-select.
			ChangeSelectionMode(true);
		}

		private void AnalysisPropertyDataGridViewCellEndEdit(object sender, DataGridViewCellEventArgs e)
		{
			// Reset track mode
			ChangeSelectionMode(false);

			// Get old and new value
			string propName = AnalysisPropertyDataGridView[ColumnProperty, e.RowIndex].Value.ToString();
			// The typed text is parsed with the formatter for the row's data type; a null cell
			// skips parsing and stays null.
			object value = AnalysisPropertyDataGridView[e.ColumnIndex, e.RowIndex].Value;
			if (value != null)
			{
				DataType dataType = (DataType) AnalysisPropertyDataGridView[1, e.RowIndex].Value;
				IDataFormatter formatter = PropertiesFormatterFactory.CreateFormatter(dataType);
				value = formatter.Parse(value.ToString());
			}
			// Process the value to ensure that the name is unique (if the property applies to columns)
			value = CreateUniqueColumnName(propName, value);

			DataProperty property = dataManager.Properties.GetProperty(dataPropertyClass, propName);

			// Despite its name, this is the display text for the new value; it becomes both the
			// cell text and the event's formatted value.
			string oldValue = FormatOldValue(propName, value);

			// Update control and tag
			AnalysisPropertyDataGridView[e.ColumnIndex, e.RowIndex].Value = new ValueCellItem(value, oldValue, property.Description);

			// Fire a property changed event
			OnPropertiesChanged(new DataPropertyChangedEventArgs(propName, DataPropertyChangedEventArgs.DataPropertyChangedEventType.EditedValue, value, oldValue));
		}

		private void ApplyPropertyChanges()
		{
			// All deletions, creations and updates run inside one document transaction.
			document.Transactions.ExecuteTransaction(() =>
			                                         {
			                                         	// Delete deleted
			                                         	foreach (string deletedProp in deletedAnalysisProperties)
			                                         	{
			                                         		// A deleted property can be removed if it doesn't exist in the Analysis anymore. No real need to throw an exception here.
			                                         		DataProperty deleteableProperty;
			                                         		if (document.Data.Properties.TryGetProperty(DataPropertyClass, deletedProp, out deleteableProperty))
			                                         		{
			                                         			document.Data.Properties.RemoveProperty(DataPropertyClass, deleteableProperty);
			                                         		}
			                                         	}
			                                         	// Cleared inside the transaction, so a later apply
			                                         	// does not try to remove the same names again.
			                                         	deletedAnalysisProperties.Clear();

			                                         	// Update and create
			                                         	List<DataGridViewRow> updatedRows = new List<DataGridViewRow>(); 
			                                         	// Every row tagged as editable is written back, not
			                                         	// only rows the user changed.
			                                         	for (int i = 0; i < AnalysisPropertyDataGridView.RowCount; i++)
			                                         	{
			                                         		// Don't allow multiedit
			                                         		if (!AnalysisPropertyDataGridView.Rows[i].ReadOnly)
			                                         		{
			                                         			// A row that is not read only is one added by the
			                                         			// New button; it is locked and tagged so the next
			                                         			// check writes it.
			                                         			AnalysisPropertyDataGridView.Rows[i].ReadOnly = true;
			                                         			AnalysisPropertyDataGridView.Rows[i].Cells[ColumnValue].Tag = EditFlag;
			                                         		}

			                                         		// Check if update is needed for this row
			                                         		if (AnalysisPropertyDataGridView[ColumnValue, i].Tag != null && AnalysisPropertyDataGridView[ColumnValue, i].Tag.ToString() == EditFlag)
			                                         		{
			                                         			updatedRows.Add(AnalysisPropertyDataGridView.Rows[i]);
			                                         			string propName = AnalysisPropertyDataGridView[ColumnProperty, i].Value.ToString();
			                                         			DataType dataType = (DataType) AnalysisPropertyDataGridView[ColumnType, i].Value;
			                                         			var valueCellItem = (ValueCellItem) AnalysisPropertyDataGridView[ColumnValue, i].Value;
			                                         			object value = valueCellItem.Value;
			                                         			// A name unknown to the data manager means the row
			                                         			// was added in this control, so a new custom
			                                         			// property is created with the row's description,
			                                         			// value and type and marked editable.
			                                         			if (!document.Data.Properties.ContainsProperty(DataPropertyClass, propName))
			                                         			{
			                                         				// Create document property
			                                         				DataProperty newProperty = DataProperty.CreateCustomPrototype(propName, valueCellItem.Description, value, dataType, DataProperty.DefaultAttributes | DataPropertyAttributes.IsEditable);
			                                         				dataManager.Properties.AddProperty(DataPropertyClass, newProperty);
			                                         			}
			                                         			else
			                                         			{
			                                         				object defaultValue = null;
			                                         				// Without a container, the short-circuit skips the
			                                         				// lookup, so defaultValue stays null and the cell
			                                         				// value is stored. Example: with no container and a
			                                         				// cell value of 7, the property's Value becomes 7.
			                                         				// With a container and a pending default edit of 3
			                                         				// for this row, the property's Value becomes 3 and
			                                         				// the pending entry is removed. Otherwise the value
			                                         				// goes to the container.
			                                         				if (propertyContainer == null || indexesToDefaultEdits.TryGetValue(i, out defaultValue))
			                                         				{
			                                         					// If default edit, set new default value on original datamanager instead of setting document property.
			                                         					document.Data.Properties.GetProperty(DataPropertyClass, propName).Value = defaultValue ?? value;
			                                         					indexesToDefaultEdits.Remove(i);
			                                         				}
			                                         				else
			                                         					propertyContainer.SetProperty(propName, value);
			                                         			}
			                                         		}
			                                         	}

			                                         	// Only rows that were written get their tooltips
			                                         	// refreshed, since a description may have changed.
			                                         	UpdateToolTips(updatedRows);
			                                         });
		}

		/// <summary>
		/// Cell editing uses single-cell selection; the normal mode is full-row multi-select, which
		/// the delete button relies on.
		/// </summary>
		private void ChangeSelectionMode(bool enableCellEdit)
		{
			if (enableCellEdit)
			{
				AnalysisPropertyDataGridView.MultiSelect = false;
				AnalysisPropertyDataGridView.SelectionMode = DataGridViewSelectionMode.CellSelect;
			}
			else
			{
				AnalysisPropertyDataGridView.MultiSelect = true;
				AnalysisPropertyDataGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			}
		}

		/// <summary>
		/// Yields rows lazily by index so UpdateToolTips can take either the whole grid or a list
		/// of rows.
		/// </summary>
		private static IEnumerable<DataGridViewRow> CreateEnumerator(DataGridViewRowCollection rows)
		{
			for (int i = 0; i < rows.Count; i++)
			{
				yield return rows[i];
			}
		}

		private string CreateToolTipTextForProperty(DataGridViewRow row)
		{
			// Column 0 holds the name; the property must exist in the data manager for this class,
			// because GetProperty is called directly.
			string name = row.Cells[0].Value.ToString();
			string description = dataManager.Properties.GetProperty(DataPropertyClass, name).Description;

			StringBuilder sb = new StringBuilder(name);

			if (!string.IsNullOrEmpty(description))
			{
				// This is enough to show it underneath the name
				sb.AppendLine();
				// Example: name "Author" and description "Who wrote it" give "Author", a line
				// break, then "Who wrote it" followed by a line break.
				sb.AppendLine(description);
			}

			return sb.ToString();
		}

		/// <summary>
		/// If the given value applies to the "Name" property on a Document Column, ensure that the returned name is unique.
		/// Otherwise, return the value without modification.
		/// </summary>
		private object CreateUniqueColumnName(string propName, object value)
		{
			// Only a column's Name is made unique; in that case the container must be a
			// DataColumn, because it is cast to one to reach its column collection.
			if (DataPropertyClass == DataPropertyClass.Column && 
				propName.Equals("Name"))
				value = ((DataColumn)propertyContainer).Context.GetAncestor<DataColumnCollection>().CreateUniqueName((string)value);
			return value;
		}

		private void DeletePropertyValueButtonClick(object sender, EventArgs e)
		{
			// Nothing is removed unless the user confirms.
			if (DataFormsUtilities.GetConfirmation(this, Resources.DocumentPropertiesDialog_DeletePropertiesConfirmation))
			{
				List<DataPropertyChangedEventArgs> args = new List<DataPropertyChangedEventArgs>();
				foreach (DataGridViewRow selectedRow in AnalysisPropertyDataGridView.SelectedRows)
				{
					string propName = selectedRow.Cells[ColumnProperty].Value.ToString();
					object value = ((ValueCellItem) selectedRow.Cells[ColumnValue].Value).Value;
					// The cell's ToString gives its formatted display text.
					string oldValue = selectedRow.Cells[ColumnValue].Value.ToString();

					// Each name is recorded once, so the apply step attempts at most one removal
					// per name.
					if (!deletedAnalysisProperties.Contains(propName))
						deletedAnalysisProperties.Add(propName);

					AnalysisPropertyDataGridView.Rows.Remove(selectedRow);
					args.Add(new DataPropertyChangedEventArgs(propName, DataPropertyChangedEventArgs.DataPropertyChangedEventType.Deleted, value, oldValue));
				}

				// One call carries all deletions, so the transaction runs once and then one event
				// is raised per removed row.
				if (args.Count > 0)
				{
					OnPropertiesChanged(args.ToArray());
				}
			}
		}

		private void EditPropertyValueButtonClick(object sender, EventArgs e)
		{
			// Runs only when exactly one editable row is selected, because the selection handler
			// enables the button only then.
			DataGridViewRow row = AnalysisPropertyDataGridView.SelectedRows[0];
			int rowIndex = row.Index;
			string propName = row.Cells[ColumnProperty].Value.ToString();
			object value = ((ValueCellItem) row.Cells[ColumnValue].Value).Value;
			// Returns a pending default edit for this row if one exists, otherwise the data
			// manager's property value.
			object defaultValue = GetDefaultValue(rowIndex);
			DataType dataType = (DataType) row.Cells[ColumnType].Value;
			var property = dataManager.Properties.GetProperty(dataPropertyClass, propName);

			object newValue;
			object newDefaultValue;
			string desc;
			using (AddEditDataPropertyDialog dialog = new AddEditDataPropertyDialog(AddEditDataPropertyDialog.DialogMode.Edit, propName, property.Description, dataType, value, defaultValue, GetIsStandard(rowIndex), dataManager.Properties, DataPropertyClass, propertyContainer, false))
			{
				dialog.ValidatePropertyValue += ContentTypeValidator.ValidateContentType;
				if (dialog.ShowDialog(this) != DialogResult.OK)
					return;

				// With a container, the dialog edits both the object's value and the default.
				// Without one, the shown value and the default are the same property value, so the
				// dialog's value is treated as the new default and newValue stays unchanged.
				newValue = propertyContainer != null ? dialog.DataPropertyValue : value;
				newDefaultValue = propertyContainer != null ? dialog.DataPropertyDefaultValue : dialog.DataPropertyValue;
				desc = dialog.Description;

				//Set the new description
				property.Description = desc;
			}

			// Execute refresh event
			if ((value == null && newValue != null) || (value != null && !value.Equals(newValue)))
			{
				if (propName.Equals("Name"))
				{
					// Prevent bug #1-6p1yo8
					string oldName = value as string;
					string newName = newValue as string;
					// A change that differs only in letter case, such as "sales" to "Sales", keeps
					// the typed name; any other rename goes through the uniqueness step.
					bool caseOnlyChange = oldName != null && newName != null
						&& oldName.Equals(newName, StringComparison.OrdinalIgnoreCase);
					if (!caseOnlyChange)
						newValue = CreateUniqueColumnName(propName, newValue);
				}
				string oldValue = FormatOldValue(propName, newValue);
				row.Cells[ColumnValue].Value = new ValueCellItem(newValue, oldValue, desc);
				OnPropertiesChanged(new DataPropertyChangedEventArgs(propName, DataPropertyChangedEventArgs.DataPropertyChangedEventType.EditedValue, newValue, oldValue));
			}

			// Execute refresh event
			if ((defaultValue == null && newDefaultValue != null) || (defaultValue != null && !defaultValue.Equals(newDefaultValue)))
			{
				if (indexesToDefaultEdits.ContainsKey(rowIndex))
				{
					// The map is keyed by grid row index, so only the latest pending default per
					// row is kept.
					indexesToDefaultEdits[rowIndex] = newDefaultValue;
				}
				else
				{
					indexesToDefaultEdits.Add(rowIndex, newDefaultValue);
				}
				string oldValue = FormatOldValue(propName, newDefaultValue);
				// The cell is switched to the new default only when the shown value was the old
				// default.
				if (newValue != null && newValue.Equals(defaultValue))
				{
					row.Cells[ColumnValue].Value = new ValueCellItem(newDefaultValue, oldValue, desc);
				}
				OnPropertiesChanged(new DataPropertyChangedEventArgs(propName, DataPropertyChangedEventArgs.DataPropertyChangedEventType.EditedDefaultValue, newDefaultValue, oldValue));
			}

			// All tooltips are rebuilt, since the description may have changed.
			UpdateToolTips(CreateEnumerator(AnalysisPropertyDataGridView.Rows));
		}

		private string FormatNewValue(object value, DataType dataType)
		{
			// Formats a value for a property that is not yet known to the data manager, from its
			// data type alone.
			return DataPropertyUtility.FormatNewPropertyValue(dataType, value, dataPropertyClass, propertyContainer);
		}

		private string FormatOldValue(string name, object value)
		{
			// Formats a value for a property that already exists, looked up by name among the data
			// manager's properties.
			return DataPropertyUtility.FormatExistingPropertyValue(name, value, dataPropertyClass, propertyContainer, dataManager.Properties);
		}

		/// <summary>
		/// Returns the default value for a particular property, or the cached updated value
		/// in case the default value has been edited, but the property edit has not yet been
		/// applied.
		/// </summary>
		private object GetDefaultValue(int rowIndex)
		{
			object defaultValue;
			// A pending default edit takes priority over the stored value until it is applied.
			if (!indexesToDefaultEdits.TryGetValue(rowIndex, out defaultValue))
			{
				defaultValue =
					document.Data.Properties.GetProperty(DataPropertyClass,
					                                     AnalysisPropertyDataGridView[ColumnProperty, rowIndex].Value.ToString()).Value;
			}
			return defaultValue;
		}

		private bool GetIsDeletable(int rowIndex)
		{
			DataProperty deleteableProperty;
			// The properties of an information model element are not deleted here.
			return element == null && document.Data.Properties.TryGetProperty(DataPropertyClass, AnalysisPropertyDataGridView[ColumnProperty, rowIndex].Value.ToString(), out deleteableProperty) && deleteableProperty.IsDeletable;
		}
		private bool GetIsStandard(int rowIndex)
		{
			bool isStandard = false;
			DataProperty prop;
			// A name not found in the data manager is treated as not standard.
			if (document.Data.Properties.TryGetProperty(DataPropertyClass, AnalysisPropertyDataGridView[ColumnProperty, rowIndex].Value.ToString(), out prop))
				isStandard = prop.IsStandard;

			return isStandard;
		}

		private string GetScriptName(string dataPropertyName)
		{
			// Only document-class properties can have script handlers; the script name is empty
			// for every other class or when no script is bound.
			if (DataPropertyClass == DataPropertyClass.Document)
			{
				var dataPropertyRef = document.DataPropertyContainer.GetManagedDataProperty(dataPropertyName);
				ManagedScript script;
				if (document.ScriptManager.TryGetScriptEventHandler(dataPropertyRef, out script)
					&& script.ManagedScriptReference != null)
				{
					return script.ManagedScriptReference.ScriptDefinition.Name;
				}
			}
			return string.Empty;
		}

		private void InitPropertyDataGridView()
		{
			AnalysisPropertyDataGridView.Rows.Clear();

			// Only user-visible properties that have a data type are listed; value text comes from
			// the container when one is set.
			foreach (DataProperty property in dataManager.Properties.GetProperties(DataPropertyClass))
			{
				if (property.IsUserVisible && property.DataType != null)
				{
					object value = propertyContainer != null ? propertyContainer.GetProperty(property.Name) : property.Value;
					int newRow = AddRow(property.Name, property.DataType, new ValueCellItem(value, FormatOldValue(property.Name, value), property.Description), GetScriptName(property.Name));

					// Only user-editable, non-calculated, non-list properties of a simple type get
					// the editable tag, which enables the edit button and validation and makes
					// apply write the row back.
					if (property.IsUserEditable && !property.IsCalculated && !property.IsListValued && property.DataType.IsSimple)
						AnalysisPropertyDataGridView.Rows[newRow].Cells[ColumnValue].Tag = EditFlag;
					// Every listed row is read only; edits go through the dialog and pending
					// state.
					AnalysisPropertyDataGridView.Rows[newRow].ReadOnly = true;
				}
			}

			UpdateToolTips(CreateEnumerator(AnalysisPropertyDataGridView.Rows));
			// Refreshes the button state for the new rows.
			PropertyDataGridViewSelectionChanged(this, new EventArgs());
		}

		private void NewPropertyValueButtonClick(object sender, EventArgs e)
		{
			// The new row is added without the editable tag and is not read only; the apply step
			// triggered below tags it and creates the property.
			var dialog = new AddEditDataPropertyDialog(dataManager.Properties, DataPropertyClass, propertyContainer, false);
			if (dialog.ShowDialog(this) == DialogResult.OK)
			{
				string newValue = FormatNewValue(dialog.DataPropertyValue, dialog.DataPropertyType);
				int newRow = AddRow(dialog.DataPropertyName, dialog.DataPropertyType, new ValueCellItem(dialog.DataPropertyValue, newValue, dialog.Description), string.Empty);
				OnPropertiesChanged(new DataPropertyChangedEventArgs(dialog.DataPropertyName, DataPropertyChangedEventArgs.DataPropertyChangedEventType.Added, dialog.DataPropertyValue, newValue));
				// Scrolls to the new row and makes it the only selection.
				AnalysisPropertyDataGridView.FirstDisplayedScrollingRowIndex = newRow;
				AnalysisPropertyDataGridView.ClearSelection();
				AnalysisPropertyDataGridView.Rows[newRow].Selected = true;
			}
		}

		private void OnPropertiesChanged(params DataPropertyChangedEventArgs[] args)
		{
			// The apply step runs before any listener is notified, so handlers see the updated
			// data.
			try
			{
				ApplyPropertyChanges();
				foreach (var a in args)
				{
					if (DataPropertyChanged != null)
					{
						DataPropertyChanged(this, a);
					}
				}
			}
			catch (ScriptExecutionException ex)
			{
				// A script that fails during the transaction is reported to the user and the grid
				// is rebuilt from the data manager, discarding the values shown for the failed
				// edit.
				MessageBox.Show(ExceptionHelper.GetUserMessage(ex), Resources.DataPropertiesControl_PropertiesChanged_Error);
				RebuildDataGridView();
			}
		}

		/// <summary>
		/// Handlers report an invalid value by throwing FormatException, which ValidateCellValue
		/// turns into an error message.
		/// </summary>
		private void OnValidatePropertyValue(ValidatePropertyValueEventArgs args)
		{
			if (ValidatePropertyValue != null)
			{
				ValidatePropertyValue(this, args);
			}
		}

		private void PropertyDataGridViewCellValidating(object sender, DataGridViewCellValidatingEventArgs e)
		{
			var dataGridView = (DataGridView) sender;
			// Editable
			if (e.ColumnIndex != ColumnValue 
				|| dataGridView[ColumnValue, e.RowIndex].Tag == null 
				|| dataGridView[ColumnValue, e.RowIndex].Tag.ToString() != EditFlag)
			{
				e.Cancel = false;
				return;
			}

			// Convert 
			DataType dt = (DataType) dataGridView[ColumnType, e.RowIndex].Value;
			string propName = AnalysisPropertyDataGridView[ColumnProperty, e.RowIndex].Value.ToString();

			object result;
			string input = e.FormattedValue.ToString();
			// Text is accepted if the data type's formatter can parse it or if it is empty.
			if (dt.Formatter.TryParse(input, out result))
			{
				e.Cancel = false;
			}
			else if (string.IsNullOrEmpty(input))
			{
				// It's ok to enter a null or empty value
				e.Cancel = false;
			}
			else
			{
				MessageBoxUtilities.ShowLocalized(this, MessageBoxIcon.None, Resources.DataProperties_UnableToParse, input, dt.Name);
				e.Cancel = true;
			}

			// Custom validation
			string propertyName = AnalysisPropertyDataGridView[ColumnProperty, e.RowIndex].Value.ToString();
			string error;
			if (!ValidateCellValue(propertyName, input, out error))
			{
				MessageBoxUtilities.ShowLocalized(this, MessageBoxIcon.None, error);
				e.Cancel = true;
			}
			// A column's Name must be non-empty and a valid name here; uniqueness is applied later
			// when the edit ends.
			if (dataPropertyClass == DataPropertyClass.Column && propName.Equals("Name"))
				// Validate uniqueness later, in CellEndEdit()
				if ((e.FormattedValue == null) || string.IsNullOrEmpty(e.FormattedValue.ToString()) || !NameString.IsValidName(e.FormattedValue.ToString()))
				{
					MessageBoxUtilities.ShowLocalized(this, MessageBoxIcon.None, Resources.ColumnNameInvalid);
					e.Cancel = true;
				}
		}

		private void PropertyDataGridViewSelectionChanged(object sender, EventArgs e)
		{
			var selectedRows = AnalysisPropertyDataGridView.SelectedRows;
			// Editing is allowed for exactly one selected row whose value cell carries the
			// editable tag.
			editPropertyValueButton.Enabled = selectedRows.Count == 1 
				&& selectedRows[0].Cells[ColumnValue].Tag != null 
				&& selectedRows[0].Cells[ColumnValue].Tag.ToString() == EditFlag;
			// Every selected row must be deletable; with an empty selection the loop does nothing,
			// and the count check below disables the button.
			bool canDelete = true;
			for (int i = 0; i < selectedRows.Count; i++)
			{
				if (!GetIsDeletable(selectedRows[i].Index))
				{
					canDelete = false;
					break;
				}
			}
			deletePropertyValueButton.Enabled = canDelete && (selectedRows.Count > 0);
			// The button's visibility is set in Init; here it is only enabled when something is
			// selected.
			scriptButton.Enabled = selectedRows.Count > 0;
		}

		private void ScriptButtonClick(object sender, EventArgs e)
		{
			string propName = AnalysisPropertyDataGridView.SelectedRows[0].Cells[ColumnProperty].Value.ToString();
			var managedProperty = document.DataPropertyContainer.GetManagedDataProperty(propName);
			using (var scriptEventHandlerDialog = new ScriptEventHandlerDialog(document.ScriptManager, managedProperty))
			{
				// Script edits made in the dialog are grouped so that Cancel undoes all of them.
				using (AggregatedTransactionHandle t = document.ScriptManager.BeginAggregatedTransaction("Edit script details"))
				{
					if (scriptEventHandlerDialog.ShowDialog(this) == DialogResult.OK)
					{
						t.Commit();
						// Rebuilt so the script column shows the new handler name.
						RebuildDataGridView();
					}
					else
					{
						t.Rollback();
					}
				}
			}
		}

		private void RebuildDataGridView()
		{
			// The selected index, if any, is read before rebuilding and reselected afterwards,
			// which assumes the rebuilt grid still has that index.
			int selRow = AnalysisPropertyDataGridView.SelectedRows.Count > 0 ? AnalysisPropertyDataGridView.SelectedRows[0].Index : -1;
			InitPropertyDataGridView();
			AnalysisPropertyDataGridView.ClearSelection();
			if (selRow >= 0)
				AnalysisPropertyDataGridView.Rows[selRow].Selected = true;
		}

		private void UpdateToolTips(IEnumerable<DataGridViewRow> rows)
		{
			foreach (DataGridViewRow row in rows)
			{
				// Name and description
				string tooltip = CreateToolTipTextForProperty(row);
				// Column 0 shows name and description, column 1 the type text.
				row.Cells[0].ToolTipText = tooltip;

				// Datatype
				string dataTypeTip = row.Cells[1].Value.ToString();
				row.Cells[1].ToolTipText = dataTypeTip;
			}
		}

		/// <summary/>
		private bool ValidateCellValue(string propName, object value, out string error)
		{
			// Handlers signal an invalid value by throwing FormatException; any other exception is
			// not caught here.
			try
			{
				OnValidatePropertyValue(new ValidatePropertyValueEventArgs(propName, value));
				error = string.Empty;
				return true;
			}
			catch (FormatException)
			{
				error = Resources.ContentType_Invalid;
				return false;
			}
		}

		/// <summary/>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Tag on a value cell that marks its row as editable and to be written back on apply.
		/// </summary>
		private const string EditFlag = "Editable";
		/// <summary>
		/// Column indexes of name, type and value in the grid; the script column follows at index
		/// 3.
		/// </summary>
		private const int ColumnProperty = 0;
		private const int ColumnType = 1;
		private const int ColumnValue = 2;
		/// <summary>
		/// Names of properties removed in the grid and still to be removed from the data manager on
		/// the next apply.
		/// </summary>
		private readonly List<string> deletedAnalysisProperties;
		/// <summary>
		/// Pending default values keyed by grid row index, read by GetDefaultValue and consumed by
		/// ApplyPropertyChanges.
		/// </summary>
		private readonly Dictionary<int, object> indexesToDefaultEdits;
		private DataManager dataManager;
		private Document document;
		/// <summary>
		/// When set, the grid lists this element's properties read only.
		/// </summary>
		private Elteno.Dxp.Forms.Data.InformationDesigner.Cache.CachedModelElement element;
		/// <summary>
		/// Optional per-object property source; when null, values are read from and written to the
		/// data manager's properties.
		/// </summary>
		private IDataPropertyContainer propertyContainer;
		private IContainer components;
		private DataGridView AnalysisPropertyDataGridView;
		private Button deletePropertyValueButton;
		private Button newPropertyValueButton;
		private Button editPropertyValueButton;
		private DataPropertyClass dataPropertyClass;
		private DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
		private DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
		private DataGridViewTextBoxColumn dataGridViewTextBoxColumn3;
		private Panel panel1;
		private Button scriptButton;
		private DataGridViewTextBoxColumn propertyName;
		private DataGridViewTextBoxColumn propertyType;
		private DataGridViewTextBoxColumn propertyValue;
		private DataGridViewTextBoxColumn propertyScriptEvent;
		private DataGridViewTextBoxColumn dataGridViewTextBoxColumn4;

		/// <summary/>
		public DataPropertiesControl()
		{
			InitializeComponent();

			// Both collections are created once here and only cleared later, so they are never
			// null.
			indexesToDefaultEdits = new Dictionary<int, object>();
			deletedAnalysisProperties = new List<string>();
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DataPropertiesControl));
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.AnalysisPropertyDataGridView = new System.Windows.Forms.DataGridView();
            this.propertyName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.propertyType = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.propertyValue = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.propertyScriptEvent = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.deletePropertyValueButton = new System.Windows.Forms.Button();
            this.newPropertyValueButton = new System.Windows.Forms.Button();
            this.editPropertyValueButton = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.scriptButton = new System.Windows.Forms.Button();
            this.dataGridViewTextBoxColumn4 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.AnalysisPropertyDataGridView)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // dataGridViewTextBoxColumn1
            // 
            this.dataGridViewTextBoxColumn1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.dataGridViewTextBoxColumn1, "dataGridViewTextBoxColumn1");
            this.dataGridViewTextBoxColumn1.MaxInputLength = 150;
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.ReadOnly = true;
            // 
            // dataGridViewTextBoxColumn2
            // 
            this.dataGridViewTextBoxColumn2.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.dataGridViewTextBoxColumn2, "dataGridViewTextBoxColumn2");
            this.dataGridViewTextBoxColumn2.MaxInputLength = 256;
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            this.dataGridViewTextBoxColumn2.ReadOnly = true;
            // 
            // dataGridViewTextBoxColumn3
            // 
            this.dataGridViewTextBoxColumn3.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.dataGridViewTextBoxColumn3, "dataGridViewTextBoxColumn3");
            this.dataGridViewTextBoxColumn3.MaxInputLength = 256;
            this.dataGridViewTextBoxColumn3.Name = "dataGridViewTextBoxColumn3";
            // 
            // AnalysisPropertyDataGridView
            // 
            this.AnalysisPropertyDataGridView.AllowUserToAddRows = false;
            this.AnalysisPropertyDataGridView.AllowUserToDeleteRows = false;
            this.AnalysisPropertyDataGridView.AllowUserToResizeRows = false;
            this.AnalysisPropertyDataGridView.BackgroundColor = System.Drawing.SystemColors.Window;
            this.AnalysisPropertyDataGridView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.AnalysisPropertyDataGridView.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            this.AnalysisPropertyDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.AnalysisPropertyDataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.propertyName,
            this.propertyType,
            this.propertyValue,
            this.propertyScriptEvent});
            resources.ApplyResources(this.AnalysisPropertyDataGridView, "AnalysisPropertyDataGridView");
            this.AnalysisPropertyDataGridView.Name = "AnalysisPropertyDataGridView";
            this.AnalysisPropertyDataGridView.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            this.AnalysisPropertyDataGridView.RowHeadersVisible = false;
            this.AnalysisPropertyDataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.AnalysisPropertyDataGridView.StandardTab = true;
            this.AnalysisPropertyDataGridView.CellBeginEdit += new System.Windows.Forms.DataGridViewCellCancelEventHandler(this.AnalysisPropertyDataGridViewCellBeginEdit);
            this.AnalysisPropertyDataGridView.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.AnalysisPropertyDataGridViewCellEndEdit);
            this.AnalysisPropertyDataGridView.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.PropertyDataGridViewCellValidating);
            this.AnalysisPropertyDataGridView.SelectionChanged += new System.EventHandler(this.PropertyDataGridViewSelectionChanged);
            // 
            // propertyName
            // 
            this.propertyName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.propertyName, "propertyName");
            this.propertyName.Name = "propertyName";
            this.propertyName.ReadOnly = true;
            // 
            // propertyType
            // 
            this.propertyType.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.propertyType, "propertyType");
            this.propertyType.Name = "propertyType";
            this.propertyType.ReadOnly = true;
            // 
            // propertyValue
            // 
            this.propertyValue.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.propertyValue, "propertyValue");
            this.propertyValue.Name = "propertyValue";
            // 
            // propertyScriptEvent
            // 
            this.propertyScriptEvent.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.propertyScriptEvent.FillWeight = 50F;
            resources.ApplyResources(this.propertyScriptEvent, "propertyScriptEvent");
            this.propertyScriptEvent.Name = "propertyScriptEvent";
            this.propertyScriptEvent.ReadOnly = true;
            // 
            // deletePropertyValueButton
            // 
            resources.ApplyResources(this.deletePropertyValueButton, "deletePropertyValueButton");
            this.deletePropertyValueButton.Name = "deletePropertyValueButton";
            this.deletePropertyValueButton.UseVisualStyleBackColor = true;
            this.deletePropertyValueButton.Click += new System.EventHandler(this.DeletePropertyValueButtonClick);
            // 
            // newPropertyValueButton
            // 
            resources.ApplyResources(this.newPropertyValueButton, "newPropertyValueButton");
            this.newPropertyValueButton.Name = "newPropertyValueButton";
            this.newPropertyValueButton.UseVisualStyleBackColor = true;
            this.newPropertyValueButton.Click += new System.EventHandler(this.NewPropertyValueButtonClick);
            // 
            // editPropertyValueButton
            // 
            resources.ApplyResources(this.editPropertyValueButton, "editPropertyValueButton");
            this.editPropertyValueButton.Name = "editPropertyValueButton";
            this.editPropertyValueButton.UseVisualStyleBackColor = true;
            this.editPropertyValueButton.Click += new System.EventHandler(this.EditPropertyValueButtonClick);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.scriptButton);
            this.panel1.Controls.Add(this.newPropertyValueButton);
            this.panel1.Controls.Add(this.editPropertyValueButton);
            this.panel1.Controls.Add(this.deletePropertyValueButton);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // scriptButton
            // 
            resources.ApplyResources(this.scriptButton, "scriptButton");
            this.scriptButton.Name = "scriptButton";
            this.scriptButton.UseVisualStyleBackColor = true;
            this.scriptButton.Click += new System.EventHandler(this.ScriptButtonClick);
            // 
            // dataGridViewTextBoxColumn4
            // 
            this.dataGridViewTextBoxColumn4.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.dataGridViewTextBoxColumn4.FillWeight = 50F;
            resources.ApplyResources(this.dataGridViewTextBoxColumn4, "dataGridViewTextBoxColumn4");
            this.dataGridViewTextBoxColumn4.Name = "dataGridViewTextBoxColumn4";
            this.dataGridViewTextBoxColumn4.ReadOnly = true;
            // 
            // DataPropertiesControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.AnalysisPropertyDataGridView);
            this.Controls.Add(this.panel1);
            this.Name = "DataPropertiesControl";
            ((System.ComponentModel.ISupportInitialize)(this.AnalysisPropertyDataGridView)).EndInit();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

		}

		#endregion
	}
}
