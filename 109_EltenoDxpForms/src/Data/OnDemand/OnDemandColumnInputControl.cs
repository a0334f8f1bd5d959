/*
 * Provides a panel where the user picks a table and one of its columns to supply values for an
 * on-demand parameter, and sets row limits through an embedded OnDemandInputLimitationControl.
 * Initialize must run before use. It stores the DataManager and the parameter's data type,
 * installs the column filter, fills the table list without the active table, and applies defaults.
 * Picking a table pushes that table into both the column selector and the limitation control.
 * ParameterValue builds a "table.column" expression value, wrapped as a range in range mode, and
 * TrySetParameterValue maps such a value back onto the controls.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.OnDemand;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.OnDemand
{
	[DoNotUseOutsideAssembly]
	internal class OnDemandColumnInputControl : UserControl, IOnDemandInputControl
	{
		/// <summary>
		/// Set from Initialize's range argument. It decides whether ParameterValue returns a range
		/// and whether TrySetParameterValue expects one.
		/// </summary>
		private bool supportsRange;
		// null if the parameter is not a filter parameter
		private string parameterColumnName;

		private System.ComponentModel.IContainer components;
		private GroupBox settingsGroupBox;
		private Label columnLabel;
		private ColumnSelectorComboBox columnComboBox;
		private ComboBox tableComboBox;
		private Label tableLabel;
		private OnDemandInputLimitationControl inputLimitationControl;
		private CheckBox distinctValuesCheckBox;

		public OnDemandColumnInputControl()
		{
			InitializeComponent();
		}

		#region IOnDemandInputControl Members

		/// <summary>
		/// Chosen in Initialize from resources; the dialog shows it as this control's entry in its
		/// input source list.
		/// </summary>
		public string DisplayName { get; private set; }

		DataOnDemandParameterValue IOnDemandInputControl.ParameterValue
		{
			get
			{
				// The column selector has no table until one is selected, so no value can be built
				// yet.
				if (this.columnComboBox.DataTable == null)
				{
					return null;
				}
				string tableName = this.columnComboBox.DataTable.Name;
				string columnName = this.columnComboBox.SelectedColumn.Properties.Name;
				// Each identifier is escaped separately and the two are joined with a dot. For
				// example, table Sales and column Region give the escaped Sales, ".", then the
				// escaped Region.
				DataOnDemandParameterExpressionValue result = new DataOnDemandParameterExpressionValue(
					ExpressionUtilities.EscapeIdentifier(tableName) + "." + ExpressionUtilities.EscapeIdentifier(columnName),
					this.SelectionNames,
					this.UseActiveFilteringScheme,
					this.RowCountLimit,
					false,
					this.distinctValuesCheckBox.Checked);
				// Range mode wraps the same expression in a range; TrySetParameterValue unwraps it
				// with TryGetRangeFromExpressionValue.
				if (this.supportsRange)
				{
					return DataOnDemandParameterValueRange.CreateFromExpressionValue(result);
				}
				return result;
			}
			set
			{
				this.TrySetParameterValue(value);
			}
		}

		bool IOnDemandInputControl.Visible
		{
			get
			{
				return this.Visible;
			}
			set
			{
				this.Visible = value;
			}
		}

		/// <summary>
		/// These three wrappers read and write the limitation control's state, so the getter and
		/// setter above share it.
		/// </summary>
		private IList<string> SelectionNames
		{
			get
			{
				return this.inputLimitationControl.SelectionNames;
			}
			set
			{
				this.inputLimitationControl.SelectionNames = value;
			}
		}

		private bool UseActiveFilteringScheme
		{
			get
			{
				return this.inputLimitationControl.UseActiveFilteringScheme;
			}
			set
			{
				this.inputLimitationControl.UseActiveFilteringScheme = value;
			}
		}

		private int RowCountLimit
		{
			get
			{
				return this.inputLimitationControl.RowCountLimit;
			}
			set
			{
				this.inputLimitationControl.RowCountLimit = value;
			}
		}

		#endregion

		private DataManager DataManager { get; set; }

		private DataType DataType { get; set; }

		private DataTable SelectedTable
		{
			get
			{
				return this.tableComboBox.SelectedItem as DataTable;
			}
			set
			{
				this.tableComboBox.SelectedItem = value;
			}
		}

		/// <summary>
		/// The limitation control is initialized and the column predicate installed before the
		/// tables are populated. Populating selects index 0, which fires the table handler, and
		/// that handler needs both.
		/// </summary>
		public void Initialize(DataManager dataManager, bool range, InputControlSettings settings)
		{
			this.DataManager = dataManager;
			this.DataType = settings.Parameter.DataType;
			DataOnDemandFilterParameter filterParamter = settings.Parameter as DataOnDemandFilterParameter;
			if (filterParamter != null)
			{
				this.parameterColumnName = filterParamter.ColumnName;
			}
			this.inputLimitationControl.Init(dataManager);
			this.columnComboBox.ColumnIncludePredicate = this.ColumnIncludePredicate;
			// The active data table is left out of the list.
			this.PopulateTablesComboBox(settings.ActiveDataTable);
			if (settings.DefaultDataTable != null)
			{
				this.SelectedTable = settings.DefaultDataTable;
			}
			if (settings.DefaultSelections != null)
			{
				this.inputLimitationControl.SelectionNames = settings.DefaultSelections;
			}
			this.DisplayName = range ? Properties.Resources.OnDemandInputRangeFromColumn : Properties.Resources.OnDemandInputValuesFromColumn;
			this.supportsRange = range;
			// Range values cannot carry a row count limit set here, so the checkbox is disabled.
			this.inputLimitationControl.AllowRowCountLimit = !range;
			// Only named parameters offer the distinct values option.
			this.distinctValuesCheckBox.Visible = settings.Parameter is DataOnDemandNamedParameter;
			// Starts hidden; the dialog shows only the selected input control.
			this.Visible = false;

		}

		/// <summary>
		/// Returns false and changes nothing for null, a value of the wrong shape for the mode, an
		/// unqualified column, an unknown table or column, or a column the predicate rejects.
		/// </summary>
		public bool TrySetParameterValue(DataOnDemandParameterValue value)
		{
			if (value == null)
			{
				return false;
			}
			DataOnDemandParameterExpressionValue expressionValue;
			if (this.supportsRange)
			{
				DataOnDemandParameterValueRange range = value as DataOnDemandParameterValueRange;
				if (range == null)
				{
					return false;
				}
				else if (!range.TryGetRangeFromExpressionValue(out expressionValue))
				{
					return false;
				}
			}
			else
			{
				// In value mode, a non-expression value leaves this null and the method returns
				// false.
				expressionValue = value as DataOnDemandParameterExpressionValue;
			}
			QualifiedName columnName;
			DataTable table;
			DataColumn column;
			if (expressionValue != null
			   && expressionValue.TryGetQualifiedColumnName(out columnName)
			   && columnName.HasTableName
			   && this.DataManager.Tables.TryGetValue(columnName.TableName, out table)
			   && table.Columns.TryGetValue(columnName.Name, out column)
			   && this.ColumnIncludePredicate(column))
			{
				// The table is set before the column because a table change rebinds the column
				// selector through TableComboBox_SelectedIndexChanged.
				this.tableComboBox.SelectedItem = table;
				this.columnComboBox.SelectedColumn = column;
				this.SelectionNames = expressionValue.SelectionNames;
				this.UseActiveFilteringScheme = expressionValue.IncludeActiveFiltering;
				this.RowCountLimit = expressionValue.RowCountLimit;
				this.distinctValuesCheckBox.Checked = ((DataOnDemandParameterSimpleValue)expressionValue).DistinctValues;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns an empty string when valid, otherwise a localized error. The dialog's OK handler
		/// treats any non-empty text as failure.
		/// </summary>
		public string ValidateInput()
		{
			string tableName = this.columnComboBox.DataTable.Name;
			IDataColumn column = this.columnComboBox.SelectedColumn;
			if ((string.IsNullOrEmpty(tableName) || column == null))
			{
				return Properties.Resources.OnDemandNoColumnSelectedError;
			}
			return string.Empty;
		}

		/// <summary>
		/// String parameters accept every column. For any other parameter type T, a column
		/// qualifies only if its type's CastsWithoutPrecisionLoss contains T.
		/// </summary>
		private bool ColumnIncludePredicate(IDataColumn column)
		{
			return this.DataType == DataType.String || column.Properties.DataType.CastsWithoutPrecisionLoss.Contains(this.DataType);
		}

		/// <summary>
		/// Updates are batched between BeginUpdate and EndUpdate. Selecting index 0 fires the
		/// selection handler for the first remaining table; with no remaining tables, nothing is
		/// selected.
		/// </summary>
		private void PopulateTablesComboBox(DataTable excludedTable)
		{
			this.tableComboBox.BeginUpdate();
			this.tableComboBox.Items.Clear();
			foreach (var table in this.DataManager.Tables)
			{
				if (table != excludedTable)
				{
					this.tableComboBox.Items.Add(table);
				}
			}
			if (this.tableComboBox.Items.Count > 0)
			{
				this.tableComboBox.SelectedIndex = 0;
			}
			this.tableComboBox.EndUpdate();
		}

		private void TableComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.columnComboBox.DataTable = this.SelectedTable;
			// For filter parameters, this tries to preselect the column with the parameter's own
			// column name in the newly chosen table.
			if (this.parameterColumnName != null)
			{
				this.columnComboBox.TrySetSelectedColumn(this.parameterColumnName);
			}
			this.inputLimitationControl.DataTable = this.SelectedTable;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OnDemandColumnInputControl));
			this.settingsGroupBox = new GroupBox();
			this.columnLabel = new Label();
			this.columnComboBox = new ColumnSelectorComboBox();
			this.tableComboBox = new ComboBox();
			this.tableLabel = new Label();
			this.inputLimitationControl = new OnDemandInputLimitationControl();
			this.distinctValuesCheckBox = new CheckBox();
			this.settingsGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// settingsGroupBox
			// 
			this.settingsGroupBox.Controls.Add(this.distinctValuesCheckBox);
			this.settingsGroupBox.Controls.Add(this.columnLabel);
			this.settingsGroupBox.Controls.Add(this.columnComboBox);
			this.settingsGroupBox.Controls.Add(this.tableComboBox);
			this.settingsGroupBox.Controls.Add(this.tableLabel);
			this.settingsGroupBox.Controls.Add(this.inputLimitationControl);
			resources.ApplyResources(this.settingsGroupBox, "settingsGroupBox");
			this.settingsGroupBox.Name = "settingsGroupBox";
			this.settingsGroupBox.TabStop = false;
			// 
			// columnLabel
			// 
			resources.ApplyResources(this.columnLabel, "columnLabel");
			this.columnLabel.Name = "columnLabel";
			// 
			// columnComboBox
			// 
			this.columnComboBox.AllowExpression = false;
			this.columnComboBox.AllowNoneSelection = false;
			resources.ApplyResources(this.columnComboBox, "columnComboBox");
			this.columnComboBox.ColumnIncludePredicate = null;
			this.columnComboBox.Expression = null;
			this.columnComboBox.Name = "columnComboBox";
			this.columnComboBox.SelectedColumnSelectorItem = null;
			// 
			// tableComboBox
			// 
			resources.ApplyResources(this.tableComboBox, "tableComboBox");
			this.tableComboBox.DisplayMember = "Name";
			this.tableComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.tableComboBox.FormattingEnabled = true;
			this.tableComboBox.Name = "tableComboBox";
			this.tableComboBox.SelectedIndexChanged += new EventHandler(this.TableComboBox_SelectedIndexChanged);
			// 
			// tableLabel
			// 
			resources.ApplyResources(this.tableLabel, "tableLabel");
			this.tableLabel.Name = "tableLabel";
			// 
			// inputLimitationControl
			// 
			resources.ApplyResources(this.inputLimitationControl, "inputLimitationControl");
			this.inputLimitationControl.Name = "inputLimitationControl";
			// 
			// distinctValuesCheckBox
			// 
			resources.ApplyResources(this.distinctValuesCheckBox, "distinctValuesCheckBox");
			this.distinctValuesCheckBox.Name = "distinctValuesCheckBox";
			this.distinctValuesCheckBox.UseVisualStyleBackColor = true;
			// 
			// OnDemandColumnInputControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.settingsGroupBox);
			this.Name = "OnDemandColumnInputControl";
			this.settingsGroupBox.ResumeLayout(false);
			this.settingsGroupBox.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
