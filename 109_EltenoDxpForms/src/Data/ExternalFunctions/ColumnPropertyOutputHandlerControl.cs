/*
 * Maps one output parameter of a data function to a column property: the user chooses a
 * non-external table, one of its columns and a column property, and the choice becomes a property
 * output on that column. Only the property name is restored from an existing column-class property
 * output; table and column start from the active or first table and its first column. Selection
 * changes update remembered fields and call NotifyChange.
 * TryCreateOrReplaceDataFunctionOutputMapping writes the mapping only when a column and a property
 * are chosen.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Internal;
using log4net;

namespace Elteno.Dxp.Forms.Data.ExternalFunctions
{
    [DoNotUseOutsideAssembly]
    internal class ColumnPropertyOutputHandlerControl : BaseOutputHandlerControl
    {
        /// <summary>
        /// Supplies the document; each populate method lists nothing or returns early when there is
        /// no document.
        /// </summary>
        private readonly Elteno.Dxp.Application.AnalysisApplication context;
        private string propertyName;
        private string dataTableName;
        private string dataColumnName;

        private System.ComponentModel.IContainer components;
        private Label label20;
        private ComboBox ColumnComboBox;
        private ComboBox DataTableComboBox;
        private Label label21;
        private AddSimplePropertyListControl SimplePropertyListControl;

        internal ColumnPropertyOutputHandlerControl(Elteno.Dxp.Application.AnalysisApplication context, OutputParameter outputResult, DataFunctionOutput dataFunctionOutput, DataFunctionActionLogContext logContext)
            : base(DataFunctionOutputType.None, outputResult, logContext)
        {
            InitializeComponent();
            this.context = context;

            // The combo handlers wired in InitializeComponent are detached while InitControl fills
            // the lists, so the initial selections neither refill the columns nor call
            // NotifyChange; the property list handler is attached only after initialisation.
            DataTableComboBox.SelectedIndexChanged -= DataTableComboBoxSelectedIndexChanged;
            ColumnComboBox.SelectedIndexChanged -= ColumnComboBoxSelectedIndexChanged;
            InitControl(dataFunctionOutput);
            DataTableComboBox.SelectedIndexChanged += DataTableComboBoxSelectedIndexChanged;
            ColumnComboBox.SelectedIndexChanged += ColumnComboBoxSelectedIndexChanged;
            SimplePropertyListControl.SelectedPropertyChanged += SimplePropertyListControlSelectedPropertyChanged;
        }

        private ColumnPropertyOutputHandlerControl()
        {
            InitializeComponent();
        }

        internal override bool TryCreateOrReplaceDataFunctionOutputMapping(DataFunctionOutputCollection outputCollection)
        {
            var column = (DataColumn)ColumnComboBox.SelectedItem;
            // Returns false and leaves the collection untouched unless both a column and a
            // property name are chosen.
            if (column == null || string.IsNullOrEmpty(this.propertyName))
                return false;

            outputCollection.SetPropertyOutput(OutputParameter, PropertyOutputBuilder.CreateDataColumnPropertyOutput(this.propertyName, column), this.LogContext);
            return true;
        }

        internal override void DisableUI()
        {
            // Turns off every editor in the control, including the property list through its own
            // DisableUI.
            DataTableComboBox.Enabled = false;
            ColumnComboBox.Enabled = false;
            label20.Enabled = false;
            label21.Enabled = false;
            SimplePropertyListControl.DisableUI();
        }

        private void InitControl(DataFunctionOutput dataFunctionOutput)
        {
            var outputFunctionOutput = dataFunctionOutput as PropertyOutput;
            if (outputFunctionOutput != null && outputFunctionOutput.PropertyClass == DataPropertyClass.Column)
            {
                this.propertyName = outputFunctionOutput.PropertyName;
            }
            
            // The column combo is filled explicitly here because the table handler that would
            // refill it is detached during construction.
            PopulateDataTableComboBox();
            PopulateColumnComboBox();
            PopulateSimplePropertyListControl();
        }

        private void PopulateDataTableComboBox()
        {
            // Items are cleared even when there is no document, which leaves the combo empty.
            DataTableComboBox.Items.Clear();

            if (context.Document != null)
            {
                DataTableComboBox.BeginUpdate();
                foreach (DataTable dataTable in context.Document.Data.Tables.Where(t => !t.IsExternal))
                {
                    DataTableComboBox.Items.Add(dataTable);
                    if (this.dataTableName == dataTable.Name)
                        DataTableComboBox.SelectedItem = dataTable;
                }

                if (DataTableComboBox.Items.Count > 0 && DataTableComboBox.SelectedIndex == -1)
                {
                    DataTable dataTable = context.Document.ActiveDataTableReference;
                    // The active table is used only if it is listed; an external active table is
                    // filtered out above, so in that case the first entry is chosen instead.
                    if (dataTable != null && DataTableComboBox.Items.Contains(dataTable))
                        DataTableComboBox.SelectedItem = dataTable;
                    else
                        DataTableComboBox.SelectedIndex = 0;
                }
                DataTableComboBox.EndUpdate();
            }
        }

        private void PopulateColumnComboBox()
        {
            if (context.Document == null) { return;}

            if (DataTableComboBox.SelectedIndex == -1)
                return;

            var dataTable = (DataTable)DataTableComboBox.SelectedItem;
            ColumnComboBox.BeginUpdate();
            ColumnComboBox.Items.Clear();
            foreach (DataColumn dataColumn in dataTable.Columns)
            {
                ColumnComboBox.Items.Add(dataColumn);
                if (dataColumn.Name == this.dataColumnName)
                    ColumnComboBox.SelectedItem = dataColumn;
            }


            if (ColumnComboBox.Items.Count > 0 && ColumnComboBox.SelectedItem == null)
                ColumnComboBox.SelectedIndex = 0;

            ColumnComboBox.EndUpdate();
        }

        private void PopulateSimplePropertyListControl()
        {
            if (context.Document == null) { return;}

            // Offers the column-class properties returned by the base class's
            // GetAvailableProperties, passing along the remembered property name.
            List<DataProperty> propertyList = GetAvailableProperties(context.Document.Data.Properties, DataPropertyClass.Column);
            this.SimplePropertyListControl.Initialize(propertyList, this.propertyName);
        }

        private void DataTableComboBoxSelectedIndexChanged(object sender, EventArgs e)
        {
            var dataTable = (DataTable)DataTableComboBox.SelectedItem;
            if (dataTable != null)
            {
                this.dataTableName = dataTable.Name;
                // A table change does not notify directly: refilling the column combo raises its
                // SelectedIndexChanged event, and that handler notifies once a column is selected.
                PopulateColumnComboBox();
            }
        }

        private void ColumnComboBoxSelectedIndexChanged(object sender, EventArgs e)
        {
            var dataColumn = (DataColumn)ColumnComboBox.SelectedItem;
            if (dataColumn != null)
            {
                this.dataColumnName = dataColumn.Name;
                this.NotifyChange();
            }
        }

        private void SimplePropertyListControlSelectedPropertyChanged(object sender, EventArgs e)
        {
            string propertyName = this.SimplePropertyListControl.SelectedPropertyName;
            // Empty names are ignored, so propertyName keeps the last non-empty choice.
            if (!string.IsNullOrEmpty(propertyName))
            {
                this.propertyName = propertyName;
                this.NotifyChange();
            }                    
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ColumnPropertyOutputHandlerControl));
            this.label20 = new Label();
            this.ColumnComboBox = new ComboBox();
            this.DataTableComboBox = new ComboBox();
            this.label21 = new Label();
            this.SimplePropertyListControl = new AddSimplePropertyListControl();
            this.SuspendLayout();
            // 
            // label20
            // 
            resources.ApplyResources(this.label20, "label20");
            this.label20.Name = "label20";
            // 
            // ColumnComboBox
            // 
            resources.ApplyResources(this.ColumnComboBox, "ColumnComboBox");
            this.ColumnComboBox.DisplayMember = "Name";
            this.ColumnComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.ColumnComboBox.FormattingEnabled = true;
            this.ColumnComboBox.Name = "ColumnComboBox";
            this.ColumnComboBox.SelectedIndexChanged += new EventHandler(this.ColumnComboBoxSelectedIndexChanged);
            // 
            // DataTableComboBox
            // 
            resources.ApplyResources(this.DataTableComboBox, "DataTableComboBox");
            this.DataTableComboBox.DisplayMember = "Name";
            this.DataTableComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.DataTableComboBox.FormattingEnabled = true;
            this.DataTableComboBox.Name = "DataTableComboBox";
            this.DataTableComboBox.SelectedIndexChanged += new EventHandler(this.DataTableComboBoxSelectedIndexChanged);
            // 
            // label21
            // 
            resources.ApplyResources(this.label21, "label21");
            this.label21.Name = "label21";
            // 
            // SimplePropertyListControl
            // 
            resources.ApplyResources(this.SimplePropertyListControl, "SimplePropertyListControl");
            this.SimplePropertyListControl.MinimumSize = new Size(182, 116);
            this.SimplePropertyListControl.Name = "SimplePropertyListControl";
            // 
            // ColumnPropertyOutputHandlerControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.SimplePropertyListControl);
            this.Controls.Add(this.label20);
            this.Controls.Add(this.ColumnComboBox);
            this.Controls.Add(this.DataTableComboBox);
            this.Controls.Add(this.label21);
            this.MinimumSize = new Size(209, 217);
            this.Name = "ColumnPropertyOutputHandlerControl";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
