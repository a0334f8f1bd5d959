/*
 * Edits one column-type input of a data function: the user picks a table, then one of that table's
 * columns that the input parameter allows, plus a rows selection, and each change is written back
 * to the function's inputs. The constructor reads any existing input to restore the filtering
 * flag, row selections and qualified column name, then fills the table combo and then the column
 * combo. Selecting a table refreshes the rows selector and refills the column list. Selecting a
 * column or changing rows calls SetInput, and SetInputCore either replaces the input with a column
 * expression or removes it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using log4net;

namespace Elteno.Dxp.Forms.Data.ExternalFunctions
{
	[DoNotUseOutsideAssembly]
	internal class ColumnInputHandlerControl : BaseInputHandlerControl
	{
	    /// <summary>
	    /// Remembered names used to reselect the matching table and column whenever the combo boxes
	    /// are refilled; they keep their values across a table change, so a column with the same
	    /// name in the new table is picked again.
	    /// </summary>
	    private string dataTableName;
	    private string dataColumnName;

        private System.ComponentModel.IContainer components;
        private Label label3;
        private ComboBox ColumnComboBox;
        private ComboBox DataTableComboBox;
        private Label label4;
        private RowsSelectorControl RowsSelector;

        /// <summary>
        /// Creates an editor that allows selection of columns
        /// </summary>
        /// <param name="dataFunction">The data function with input to edit.</param>
        /// <param name="inputArgument">The input argument name to edit.</param>
        /// <param name="logContext">An action log context.</param>
	    internal ColumnInputHandlerControl(
            DataFunction dataFunction, 
            InputParameter inputArgument,
	        DataFunctionActionLogContext logContext)
	        : base(dataFunction, inputArgument, logContext)
	    {
			InitializeComponent();

            // Held true for the whole set-up; the combo boxes' SelectedIndexChanged handlers are
            // wired in InitializeComponent, so the selection changes raised while filling them
            // below happen with this flag set.
            IsUpdating = true;
            DataFunctionInput dataFunctionInput;
            
            bool includeActiveFiltering = false;
            if (dataFunction.Inputs.TryGetValue(InputParameter, out dataFunctionInput))
            {
                includeActiveFiltering = dataFunctionInput.IncludeActiveFiltering;
               
            }
            IEnumerable<DataSelection> selection = new List<DataSelection>();
            if (dataFunction.Inputs.TryGetValue(InputParameter, out dataFunctionInput))
            {
                selection = dataFunctionInput.Selections;
            }
            // The rows selector starts from the existing input's selections and filtering flag, or
            // from an empty list and false when the function has no input for this parameter.
            RowsSelector.Initialize(dataFunction.Context.GetService<Elteno.Dxp.Application.AnalysisApplication>(), selection, includeActiveFiltering);

	        RowsSelector.DataSelectionChanged += RowsSelector_DataSelectionChanged;
            QualifiedName name;
           
            DataFunctionInput input = null;
	        // Only an input that resolves to a simple column name restores the selection;
	        // otherwise both names stay null and the combos fall back to their defaults.
	        if (dataFunction.Inputs.TryGetValue(inputArgument, out input) && input.TryGetSimpleColumnName(out name))
	        {
	            dataColumnName = name.Name;
	            dataTableName = name.TableName;
	        }

	        PopulateDataTableComboBox();
            PopulateColumnComboBox();

	        IsUpdating = false;
	    }

		private ColumnInputHandlerControl()
		{
			InitializeComponent();
		}

	    protected override void SetInputCore()
        {
            IEnumerable<DataSelection> rowsDataSelection = RowsSelector.RowsDataSelection;
            bool includeFilters = RowsSelector.IncludeActiveFiltering;
            string columnExpression = string.Empty;
               
            DataColumn column = (DataColumn)ColumnComboBox.SelectedItem;
            
            if (column != null)
            {
                dataColumnName = column.Name;
                columnExpression = ExpressionUtilities.CreateQualifiedExpression(column);
            }

            // With no selected column the expression stays empty, and the input is removed rather
            // than set to an empty expression.
            if (string.IsNullOrEmpty(columnExpression))
            {
                DataFunction.Inputs.Remove(InputParameter);
                return;
            }

            // The rows selection is copied into a new array at this point, so later changes in the
            // selector reach the input only through another SetInput call.
            DataFunction.Inputs.SetInput(InputParameter, columnExpression, includeFilters, DataFunctionInputType.Column, LogContext, new List<DataSelection>(rowsDataSelection).ToArray());
	    }

        private void RowsSelector_DataSelectionChanged(object sender, EventArgs e)
        {
            SetInput();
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
               

                // Fallback order is the table named by dataTableName, then the valid active table,
                // then the first entry; for example, if the saved table is no longer among the
                // valid tables, the active table is chosen when it is valid.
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

        /// <summary>
        /// Also runs during PopulateDataTableComboBox, because setting SelectedItem there raises
        /// this event; the column combo is refilled on every table change.
        /// </summary>
        private void DataTableComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            var dataTable = (DataTable)DataTableComboBox.SelectedItem;
            if (dataTable != null)
            {
                RowsSelector.UpDateRowsSelection(dataTable);
                dataTableName = dataTable.Name;
            }
            PopulateColumnComboBox();
        }

        private void PopulateColumnComboBox()
        {
            if (DataTableComboBox.SelectedIndex == -1)
                return;

            var dataTable = (DataTable)DataTableComboBox.SelectedItem;
            ColumnComboBox.BeginUpdate();
                ColumnComboBox.Items.Clear();
                // Only columns the parameter accepts are listed; a column matching dataColumnName
                // is reselected, otherwise the first column is, so switching tables keeps a
                // same-named column when the new table has one.
                foreach (DataColumn dataColumn in InputParameter.GetAllowedDataColumns(dataTable.Columns))
                {
                    ColumnComboBox.Items.Add(dataColumn);
                    if (dataColumn.Name == dataColumnName)
                        ColumnComboBox.SelectedItem = dataColumn;
                }


                if (ColumnComboBox.Items.Count > 0 && ColumnComboBox.SelectedItem == null)
                    ColumnComboBox.SelectedIndex = 0;

            ColumnComboBox.EndUpdate();
        }

        private void ColumnComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ColumnInputHandlerControl));
            this.label3 = new Label();
            this.ColumnComboBox = new ComboBox();
            this.DataTableComboBox = new ComboBox();
            this.label4 = new Label();
            this.RowsSelector = new RowsSelectorControl();
            this.SuspendLayout();
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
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
            // DataTableComboBox
            // 
            resources.ApplyResources(this.DataTableComboBox, "DataTableComboBox");
            this.DataTableComboBox.DisplayMember = "Name";
            this.DataTableComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.DataTableComboBox.FormattingEnabled = true;
            this.DataTableComboBox.Name = "DataTableComboBox";
            this.DataTableComboBox.SelectedIndexChanged += new EventHandler(this.DataTableComboBox_SelectedIndexChanged);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // RowsSelector
            // 
            resources.ApplyResources(this.RowsSelector, "RowsSelector");
            this.RowsSelector.MinimumSize = new Size(100, 136);
            this.RowsSelector.Name = "RowsSelector";
            // 
            // ColumnInputHandlerControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.RowsSelector);
            this.Controls.Add(this.ColumnComboBox);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.DataTableComboBox);
            this.MinimumSize = new Size(150, 260);
            this.Name = "ColumnInputHandlerControl";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
	}
}
