using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data
{
	/// <summary>
	/// Dialog where the user picks one document, table or column property. The table and column
	/// chosen in the dialog decide whose table and column properties are listed.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class SelectPropertyDialog : Form
	{
		private readonly DataManager dataManager;
		private readonly ComboBox tableComboBox = new ComboBox();
		private readonly ComboBox columnComboBox = new ComboBox();
		private readonly PropertySelector propertySelector = new PropertySelector();
		private readonly Button okButton;

		/// <summary>
		/// Creates the dialog listing the single-valued properties of the data manager.
		/// </summary>
		public SelectPropertyDialog(DataManager dataManager) : this(dataManager, false)
		{
		}

		/// <summary>
		/// Creates the dialog listing the properties of the data manager; list-valued properties
		/// are listed too when <paramref name="allowListValued"/> is true.
		/// </summary>
		public SelectPropertyDialog(DataManager dataManager, bool allowListValued)
		{
			this.dataManager = dataManager;

			Text = "Select Property";
			ShowInTaskbar = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(480, 420);

			var tableLabel = new Label { Text = "Data table:", Location = new Point(8, 11), AutoSize = true };
			tableComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			tableComboBox.DisplayMember = "Name";
			tableComboBox.Location = new Point(90, 8);
			tableComboBox.Size = new Size(382, 21);
			tableComboBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			var columnLabel = new Label { Text = "Column:", Location = new Point(8, 38), AutoSize = true };
			columnComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			columnComboBox.Location = new Point(90, 35);
			columnComboBox.Size = new Size(382, 21);
			columnComboBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			propertySelector.Location = new Point(8, 64);
			propertySelector.Size = new Size(464, 316);
			propertySelector.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			propertySelector.Options.MultiSelect = false;
			propertySelector.Options.ShowListValued = allowListValued;
			propertySelector.Init(dataManager.Context.GetService<Elteno.Dxp.Application.AnalysisApplication>());

			okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(316, 388), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
			var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(397, 388), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
			Controls.AddRange(new Control[] { tableLabel, tableComboBox, columnLabel, columnComboBox, propertySelector, okButton, cancelButton });
			AcceptButton = okButton;
			CancelButton = cancelButton;

			foreach (DataTable table in dataManager.Tables)
			{
				tableComboBox.Items.Add(table);
			}

			tableComboBox.SelectedIndexChanged += delegate { OnTableChanged(); };
			columnComboBox.SelectedIndexChanged += delegate { propertySelector.ColumnName = columnComboBox.SelectedItem as string; };
			propertySelector.SelectionChanged += delegate { UpdateOkButton(); };
			propertySelector.PropertySelectDoubleClick += delegate
			{
				if (okButton.Enabled)
				{
					DialogResult = DialogResult.OK;
					Close();
				}
			};

			DataTable defaultTable = dataManager.Tables.DefaultTableReference;
			if (defaultTable != null)
			{
				tableComboBox.SelectedItem = defaultTable;
			}
			else if (tableComboBox.Items.Count > 0)
			{
				tableComboBox.SelectedIndex = 0;
			}

			UpdateOkButton();
		}

		/// <summary>
		/// Gets or sets the data types of the properties listed; null lists all.
		/// </summary>
		public IEnumerable<DataType> DataTypeFilter
		{
			get
			{
				return propertySelector.Options.DataTypeFilter;
			}

			set
			{
				propertySelector.Options.DataTypeFilter = value;
				propertySelector.RefreshPropertyList();
			}
		}

		/// <summary>
		/// Gets the properties listed.
		/// </summary>
		public IList<PropertySelector.PropertyDisplayItem> Properties => propertySelector.Properties;

		/// <summary>
		/// Gets or sets the selected property.
		/// </summary>
		public PropertySelector.PropertyDisplayItem SelectedProperty
		{
			get { return propertySelector.SelectedProperty; }
			set { propertySelector.SelectedProperty = value; }
		}

		/// <summary>
		/// Gets or sets the table whose table and column properties are listed.
		/// </summary>
		public DataTable DataTable
		{
			get { return tableComboBox.SelectedItem as DataTable; }
			set { tableComboBox.SelectedItem = value; }
		}

		/// <summary>
		/// Gets or sets the column whose column properties are listed.
		/// </summary>
		public string ColumnName
		{
			get { return columnComboBox.SelectedItem as string; }
			set { columnComboBox.SelectedItem = value; }
		}

		/// <summary>
		/// Gets the expression that reads the selected property: a preprocessor variable for a
		/// document or table property, a property function for a column property.
		/// </summary>
		public string Expression
		{
			get
			{
				var selected = SelectedProperty;
				if (selected == null)
				{
					return string.Empty;
				}

				switch (selected.DataPropertyClass)
				{
					case DataPropertyClass.Document:
						return ExpressionUtilities.CreatePreprocessorVariableNameForDocumentProperty(selected.Name);
					case DataPropertyClass.Table:
						return ExpressionUtilities.CreatePreprocessorVariableNameForTableProperty(DataTable?.Name ?? string.Empty, selected.Name);
					default:
						return ExpressionUtilities.CreatePropertyExpression(selected.DataPropertyClass, selected.Name, ColumnName);
				}
			}
		}

		private void OnTableChanged()
		{
			DataTable table = DataTable;
			propertySelector.DataTable = table;
			columnComboBox.Items.Clear();
			if (table == null)
			{
				return;
			}

			foreach (DataColumn column in table.Columns)
			{
				columnComboBox.Items.Add(column.Name);
			}

			if (columnComboBox.Items.Count > 0)
			{
				columnComboBox.SelectedIndex = 0;
			}
		}

		private void UpdateOkButton()
		{
			okButton.Enabled = SelectedProperty != null;
		}
	}
}
