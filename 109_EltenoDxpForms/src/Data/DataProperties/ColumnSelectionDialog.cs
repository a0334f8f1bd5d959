using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Forms.Data.Transformations;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Resources = Elteno.Dxp.Forms.Properties.Resources;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Forms.Data.DataProperties
{
	/// <summary>
	/// This dialog allows the user to select the the columns that a binary properties should be set on.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal partial class ColumnSelectionDialog : Form
	{
		private readonly DataTable dataTable;
		private SimpleSelectColumnsControl columnSelector;
		/// <summary>
		/// Initializes a new instance of the <see cref="ColumnSelectionDialog"/> class. 
		/// </summary>
		public ColumnSelectionDialog(DataTable dataTable) : this()
		{
			this.dataTable = dataTable;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ColumnSelectionDialog"/> class. 
		/// </summary>
		private ColumnSelectionDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Gets a search pattern representing the configured settings of this dialog.
		/// </summary>
		/// <remarks>The pattern will always be an empty string if there are no custom boolean data properties.</remarks>
		public string SearchPattern => SelectedDataProperty == null ? String.Empty : Localization.FormatInvariant("{0}:true", SelectedDataProperty.Name);

		private DataProperty SelectedDataProperty => propertyComboBox.SelectedItem as DataProperty;
		private DataManager DataManager => dataTable.Context.GetService<DataManager>();

		/// <summary>
		/// Initializes this dialog.
		/// </summary>
		/// <param name="searchPattern">A search pattern with is used to auto select a property, but can also be <see langword="null"/>.</param>
		public void Initialize(string searchPattern)
		{
			PopulateAvailablePropertiesComboBox();

			var selected = false;
			//Try to auto select the value to use from the specified search pattern
			if (!String.IsNullOrEmpty(searchPattern))
			{
				// The first property whose name occurs anywhere in the pattern wins. This is an
				// ordinal substring test, so a shorter name contained in a longer one can match
				// first.
				foreach (DataProperty prop in GetAllBooleanProperties())
				{
					if (searchPattern.ContainsOrdinal(prop.Name))
					{
						SetSelectedDataProperty(prop.Name);
						selected = true;
						break;
					}
				}
			}

			//If we did not manage to autoselect using the search pattern, select the first available property
			if (!selected)
			{
				if (propertyComboBox.Items.Count > 0)
				{
					// Setting SelectedIndex raises SelectedIndexChanged, which enables the panel
					// and OK button and builds the column selector.
					propertyComboBox.SelectedIndex = 0;
					selected = true;
				}
			}

			//If there are no available properties, disable the editing controls.
			if (!selected)
			{
				//Make sure that the control has been initialized with no columns selected.
				UpdateColumSelector();

				// The selector is still built, so OkButton_Click and Dispose have a control to
				// work with even when no property exists.
				columnSelectorPanel.Enabled = false;
			}
		}

		protected override void Dispose(bool disposing)
		{
			// Nulling the field keeps UpdateColumSelector from reusing a disposed control.
			if (disposing && columnSelector != null)
			{
				columnSelector.Dispose();
				columnSelector = null;
			}

			if (disposing && components != null)
				components.Dispose();

			base.Dispose(disposing);
		}

		private IEnumerable<DataProperty> GetAllBooleanProperties()
		{
			foreach (DataProperty prop in DataManager.Properties.GetProperties(DataPropertyClass.Column))
			{
				// Only custom, visible, editable, single-valued boolean column properties are
				// offered, since OkButton_Click writes a plain true/false value.
				if (prop.DataType == DataType.Boolean && prop.IsUserEditable && prop.IsUserVisible && !prop.IsStandard && !prop.IsListValued)
					yield return prop;
			}
		}

		private void PopulateAvailablePropertiesComboBox()
		{
			propertyComboBox.DisplayMember = "Name";

			propertyComboBox.Items.Clear();
			foreach (DataProperty prop in GetAllBooleanProperties())
			{
				propertyComboBox.Items.Add(prop);
			}

			propertyComboBox.Enabled = (propertyComboBox.Items.Count > 0);
		}

		private void NewPropertyButton_Click(object sender, EventArgs e)
		{
			// The edit dialog is seeded from the first column's property set, so at least one
			// column is required.
			if (dataTable.Columns.Count == 0)
				return; //Only possible to edit properties when there existes at least one column
			DataType[] dataTypes = { DataType.Boolean };
			using (var dialog = new AddEditDataPropertyDialog(DataManager.Properties, DataPropertyClass.Column, dataTable.Columns[0].Properties, false, dataTypes))
			{
				if (dialog.ShowDialog(MainForm.Current) == DialogResult.OK)
				{
					DataProperty dataProperty = DataProperty.CreateCustomPrototype(dialog.DataPropertyName, dialog.Description, dialog.DataPropertyValue, dialog.DataPropertyType, DataProperty.DefaultAttributes & ~DataPropertyAttributes.IsEditable);
					// The new property is registered before the combo box is repopulated, and the
					// combo box is repopulated before selecting. SetSelectedDataProperty only
					// finds names already in the items.
					DataManager.Properties.AddProperty(DataPropertyClass.Column, dataProperty);
					PopulateAvailablePropertiesComboBox();
					SetSelectedDataProperty(dialog.DataPropertyName);
				}
			}
		}

		private void SetSelectedDataProperty(string name)
		{
			var index = -1;
			var i = 0;
			foreach(DataProperty prop in propertyComboBox.Items)
			{
				// The name match is exact and case-sensitive. If nothing matches, the current
				// selection is left unchanged.
				if (prop.Name == name)
				{
					index = i;
					break;
				}
				i++;
			}
			if (index > -1)
				propertyComboBox.SelectedIndex = index;
		}

		private void PropertyComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			okButton.Enabled = true;
			//Enable the column selection control
			columnSelectorPanel.Enabled = true;
			UpdateColumSelector();
		}

		private void UpdateColumSelector()
		{
			// The selector is rebuilt on every property change. The old one is removed and
			// disposed first, so the panel never holds two.
			SuspendLayout();
			if (columnSelector != null)
			{
				columnSelectorPanel.Controls.Remove(columnSelector);
				columnSelector.Dispose();
				columnSelector = null;
			}
			columnSelector = new SimpleSelectColumnsControl();
			columnSelector.IncludeHierarchies = true;
			columnSelector.ShowAdditionalSettingsPanel = false;
			columnSelector.ShowMoveUpDown = false;
			columnSelector.AvailableColumnsHeader = Resources.AvailableColumns;
			columnSelector.SelectedColumnsHeader = Resources.SelectedColumns;
			columnSelector.Dock = DockStyle.Fill;
			columnSelectorPanel.Controls.Add(columnSelector);

			var selectedColumns = new List<ColumnExpressionParsed>();
			// For a property named "IsKey" the pattern is "IsKey:true". This preselects the
			// columns where that property is already true.
			if (!String.IsNullOrEmpty(SearchPattern))
			{
				foreach (var column in dataTable.Columns.FindAll(SearchPattern))
				{
					selectedColumns.Add(ColumnExpressionParsed.Column(column.QualifiedName));
				}
			}
			columnSelector.Init(dataTable, selectedColumns);
			ResumeLayout();
		}


		private void OkButton_Click(object sender, EventArgs e)
		{
			var selectedColumnNames = new Set<string>();
			// Columns are matched by FirstColumnName against DataColumn.Name.
			foreach (var col in columnSelector.Expressions)
			{
				selectedColumnNames.Add(col.FirstColumnName);
			}
			var prop = (DataProperty) propertyComboBox.SelectedItem;
			if (prop == null)
				return;

			// Every column is written, not only the selected ones. Unselected columns get false,
			// which clears the property from columns the user removed. A single transaction keeps
			// all the changes together.
			dataTable.Transactions.ExecuteTransaction(delegate
				{
					foreach (DataColumn column in dataTable.Columns)
					{
						column.Properties.SetProperty(prop.Name, selectedColumnNames.Contains(column.Name));
					}
				});
		}

		private void HelpButton_Click(object sender, EventArgs e)
		{
			Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
		}
	}
}
