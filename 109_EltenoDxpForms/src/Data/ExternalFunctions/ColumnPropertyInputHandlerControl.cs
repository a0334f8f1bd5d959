/*
 * Edits a data function input that refers to a property of one column: the user picks a table, a
 * column of it and a column property, and the choice is written as a column-property expression.
 * The constructor restricts the property selector to single-select column properties of the
 * allowed data types, restores table, column and property from an existing input when it parses as
 * one, and subscribes to changes of the document's column properties. Table and column changes
 * push their selection into the property selector and call SetInput. SetInputCore sets the input,
 * or removes it when either part is missing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Forms.Visuals.HtmlTextAreaSupport;
using Elteno.Dxp.Internal;
using log4net;

namespace Elteno.Dxp.Forms.Data.ExternalFunctions
{
	[DoNotUseOutsideAssembly]
	internal class ColumnPropertyInputHandlerControl : BaseInputHandlerControl
    {
        private string dataTableName;
        private string dataColumnName;

        private System.ComponentModel.IContainer components;
        private ComboBox ColumnComboBox;
        private Label label21;
        private ComboBox DataTableComboBox;
        private Label label20;
        private PropertySelectorControl ColumnPropertySelectorControl;
        private Label label1;

        internal ColumnPropertyInputHandlerControl(
            DataFunction dataFunction, 
            InputParameter inputArgument,
	        DataFunctionActionLogContext logContext)
	        : base(dataFunction, inputArgument, logContext)
        {
			InitializeComponent();

            IsUpdating = true;
            DataManager dataManager = Document.Data;
            ColumnPropertySelectorControl.Init(dataManager, DataPropertyClass.Column);
            ColumnPropertySelectorControl.Options.ShowDocumentProperties = false;
            ColumnPropertySelectorControl.Options.ShowTableProperties = false;
            ColumnPropertySelectorControl.Options.ShowColumnProperties = true;
            ColumnPropertySelectorControl.Options.MultiSelect = false;
            // Offers only properties whose data type the parameter accepts.
            ColumnPropertySelectorControl.Options.DataTypeFilter = InputParameter.AllowedDataTypes;
            ColumnPropertySelectorControl.RefreshPropertyList();
            ColumnPropertySelectorControl.SelectionChanged += ColumnPropertySelectorControl_SelectionChanged;

            QualifiedName name;
            DataFunctionInput input = null;
            string propertyName;
            // The table combo is filled first because its SelectedIndexChanged handler fills the
            // column combo and sets the selector's DataTable and ColumnName. Only after that is
            // the saved property name matched, ignoring case, against the listed properties; if
            // nothing matches, no property is selected.
            if (dataFunction.Inputs.TryGetValue(inputArgument, out input) && input.TryGetSimpleColumnPropertyName(out name, out propertyName))
            {
                dataColumnName = name.Name;
                dataTableName = name.TableName;
                PopulateDataTableComboBox();

                foreach (PropertySelector.PropertyDisplayItem item in ColumnPropertySelectorControl.Properties)
                {
                    if (item.Name.Equals(propertyName, StringComparison.OrdinalIgnoreCase))
                    {
                        ColumnPropertySelectorControl.SelectedProperty = item;
                        break;
                    }
                }
            }
            else
            {
                // Without a parseable input both names are null, so the table falls back to the
                // valid active table or the first one.
                PopulateDataTableComboBox();
            }

            // When the document's column properties change, UpdateProperties refreshes the
            // selector's list.
            EventManager.AddEventHandler(UpdateProperties, Trigger.CreatePropertyTrigger(Document.Data.Properties, DataPropertyRegistry.PropertyNames.ColumnProperties));
            IsUpdating = false;
	    }

        private ColumnPropertyInputHandlerControl()
        {
            InitializeComponent();
        }

        protected override void SetInputCore()
        {
            PropertySelector.PropertyDisplayItem selectedProperty = ColumnPropertySelectorControl.SelectedProperty;

            DataColumn dataColumn = (DataColumn)ColumnComboBox.SelectedItem;
            // Both a property and a column are needed; if either is missing the expression is
            // empty and the input is removed below.
            string text = selectedProperty == null || dataColumn == null ? string.Empty : ExpressionUtilities.CreateColumnPropertyExpressionWithoutPreprocessor(dataColumn, selectedProperty.Name);
            if (string.IsNullOrEmpty(text))
            {
                DataFunction.Inputs.Remove(InputParameter);
                return;
            }
            // Column-property inputs are set without active filtering and without row selections.
            DataFunction.Inputs.SetInput(InputParameter, text, false, DataFunctionInputType.ColumnProperty, LogContext);
        }

        private void UpdateProperties()
        {
            // Refreshing may raise SelectionChanged; while this flag is set that handler returns
            // without writing the input.
            IsUpdating = true;
            ColumnPropertySelectorControl.RefreshPropertyList();
            IsUpdating = false;
        }

        private void PopulateDataTableComboBox()
        {
            DataTableComboBox.BeginUpdate();
            DataTableComboBox.Items.Clear();
            foreach (DataTable dataTable in GetValidInputTables())
            {
                DataTableComboBox.Items.Add(dataTable);
                if (dataTableName == dataTable.Name)
                    DataTableComboBox.SelectedItem = dataTable;
            }

            // Same fallback as at start-up: the remembered table, then the valid active table,
            // then the first entry.
            if (DataTableComboBox.Items.Count > 0 && DataTableComboBox.SelectedIndex == -1)
            {
                DataTable dataTable = GetValidActiveTable();
                if (dataTable != null)
                    DataTableComboBox.SelectedItem = dataTable;
                else
                    DataTableComboBox.SelectedIndex = 0;
            }

            DataTableComboBox.EndUpdate();
        }

        private void PopulateColumnComboBox()
        {
            if (DataTableComboBox.SelectedIndex == -1)
                return;

            var dataTable = (DataTable)DataTableComboBox.SelectedItem;
            ColumnComboBox.BeginUpdate();
            ColumnComboBox.Items.Clear();
            // Unlike the property list, the column list is not filtered by data type: every column
            // of the table is offered, with the remembered name reselected or else the first
            // column.
            foreach (DataColumn dataColumn in dataTable.Columns)
            {
                ColumnComboBox.Items.Add(dataColumn);
                if (dataColumn.Name == dataColumnName)
                    ColumnComboBox.SelectedItem = dataColumn;
            }

            if (ColumnComboBox.Items.Count > 0 && ColumnComboBox.SelectedItem == null)
                ColumnComboBox.SelectedIndex = 0;

            ColumnComboBox.EndUpdate();
        }

        private void DataTableComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            var dataTable = (DataTable)DataTableComboBox.SelectedItem;
            if (dataTable != null)
            {
                dataTableName = dataTable.Name;
                ColumnPropertySelectorControl.DataTable = dataTable;
                PopulateColumnComboBox();
                // Also runs during construction whenever populating selects a table, so SetInput
                // is then called while IsUpdating is still true.
                SetInput();
            }
        }

        private void ColumnComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            var dataColumn = (DataColumn)ColumnComboBox.SelectedItem;
            if (dataColumn != null)
            {
                dataColumnName = dataColumn.Name;
                // A column change updates the selector and the remembered name, then writes the
                // input.
                ColumnPropertySelectorControl.ColumnName = dataColumn.Name;
                SetInput();
            }
        }

        private void ColumnPropertySelectorControl_SelectionChanged(object sender, EventArgs e)
        {
            // Selection changes made by construction or by UpdateProperties are ignored here, so
            // only user choices rewrite the input.
            if (IsUpdating)
                return;
            SetInput();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ColumnPropertyInputHandlerControl));
            this.ColumnComboBox = new ComboBox();
            this.label21 = new Label();
            this.DataTableComboBox = new ComboBox();
            this.label20 = new Label();
            this.ColumnPropertySelectorControl = new PropertySelectorControl();
            this.label1 = new Label();
            this.SuspendLayout();
            // 
            // ColumnComboBox
            // 
            resources.ApplyResources(this.ColumnComboBox, "ColumnComboBox");
            this.ColumnComboBox.DisplayMember = "Name";
            this.ColumnComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.ColumnComboBox.FormattingEnabled = true;
            this.ColumnComboBox.Name = "ColumnComboBox";
            this.ColumnComboBox.SelectedIndexChanged += new EventHandler(this.ColumnComboBox_SelectedIndexChanged);
            // 
            // label21
            // 
            resources.ApplyResources(this.label21, "label21");
            this.label21.Name = "label21";
            // 
            // DataTableComboBox
            // 
            resources.ApplyResources(this.DataTableComboBox, "DataTableComboBox");
            this.DataTableComboBox.DisplayMember = "Name";
            this.DataTableComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.DataTableComboBox.FormattingEnabled = true;
            this.DataTableComboBox.Name = "DataTableComboBox";
            this.DataTableComboBox.SelectedIndexChanged += new EventHandler(this.DataTableComboBox_SelectedIndexChanged);
            // 
            // label20
            // 
            resources.ApplyResources(this.label20, "label20");
            this.label20.Name = "label20";
            // 
            // ColumnPropertySelectorControl
            // 
            resources.ApplyResources(this.ColumnPropertySelectorControl, "ColumnPropertySelectorControl");
            this.ColumnPropertySelectorControl.Name = "ColumnPropertySelectorControl";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // ColumnPropertyInputHandlerControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.ColumnPropertySelectorControl);
            this.Controls.Add(this.label20);
            this.Controls.Add(this.ColumnComboBox);
            this.Controls.Add(this.DataTableComboBox);
            this.Controls.Add(this.label21);
            this.MinimumSize = new Size(206, 207);
            this.Name = "ColumnPropertyInputHandlerControl";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
	}
}
