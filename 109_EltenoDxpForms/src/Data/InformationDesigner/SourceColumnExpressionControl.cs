/*
 * Edits one ColumnExpression: the source columns it depends on and its expression text. Initiate
 * binds the control to a designer controller and an expression, fills the grid and the text box,
 * and subscribes to events, so the view is rebuilt whenever the expression or its column list
 * changes. Add copies the controller's selected columns into the expression and Remove deletes the
 * selected rows' columns; both edit only the model and leave the redraw to those events. Each
 * listed column gets a positional alias of the form %n, and every expression change is validated
 * against the column count.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

using Elteno.Dxp.Application;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Forms.Data.InformationDesigner.Cache;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Forms.Data.InformationDesigner
{
    /// <summary>
    /// UI for editing expressions which create dependency to data source columns.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class SourceColumnExpressionControl : UserControl
    {
        /// <summary>
        /// The expression being edited; it is replaced on each Initiate and is null until the first
        /// call.
        /// </summary>
        private ColumnExpression expression;
        /// <summary>
        /// Supplies the selected-nodes event, the column selection and error display; it is null
        /// until Initiate, which the handlers below rely on.
        /// </summary>
        private NodeDesignerPanelControlBase controller;

        /// <summary>
        /// Passed to ExpressionUtilities.ValidateExpression on every expression change; the
        /// constructor sets it to true.
        /// </summary>
        private bool validateColumnsUsedInExpression;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button addButton;
        private System.Windows.Forms.Label sourceColumnsLabel;
        private System.Windows.Forms.Button removeButton;
        private System.Windows.Forms.TextBox expressionTextBox;
        private System.Windows.Forms.Label expressionLabel;
        private System.Windows.Forms.DataGridView dataGridView;
        private System.Windows.Forms.DataGridViewImageColumn imageColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn nameColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn aliasColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn pathColumn;
        
        /// <summary>
        /// Creates a source columns control
        /// </summary>
        public SourceColumnExpressionControl()
        {
            InitializeComponent();

            validateColumnsUsedInExpression = true;
        }

        /// <summary>
        /// Gets or sets the value indicating whether a check whether source columns are used in the expression or not should be performed
        /// </summary>
        public bool ValidateColumnsUsedInExpression
        {
            get
            {
                return validateColumnsUsedInExpression;
            }
            set
            {
                validateColumnsUsedInExpression = value;
            }
        }

        /// <summary>
        /// Used to reset the control - removes all content
        /// </summary>
        /// <param name="controller">The controller since this control is not directly connected to a model element</param>        
        internal void Clear(NodeDesignerPanelControlBase controller)
        {
            // Rebinds to a new, empty ColumnExpression, which empties the grid and the text box.
            Initiate(controller, new ColumnExpression());
        }

        /// <summary>
        /// Initiates the control
        /// </summary>
        /// <param name="controller">The controller since this control is not directly connected to a model element</param>        
        /// <param name="expression">The <see cref="ColumnExpression"/></param>        
        internal void Initiate(NodeDesignerPanelControlBase controller, ColumnExpression expression)
        {
            // Unhooks handlers from any previous controller and expression first; otherwise their
            // events would keep updating this control after it is rebound.
            DeregisterTriggers();

            this.controller = controller;
            this.expression = expression;

            // The controller must be non-null here because it is dereferenced at once.
            this.controller.Controller.SelectedNodesChanged += controller_SelectedNodesChanged;

            UpdateSourceGridView();
            UpdateExpressionTextbox();

            // Subscribing after the initial fill means these handlers are not run during it.
            this.expression.ExpressionChanged += expression_CalculationChanged;
            this.expression.Columns.ItemsChanged += SourceColumns_ItemsChanged;
            this.expression.Columns.ItemChanged += SourceColumns_ItemChanged;

            UpdateAddButtonEnabling();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null) components.Dispose();
                // Releases the subscriptions on the controller and the expression, which hold
                // references to this control through its handlers.
                DeregisterTriggers();
            }
            base.Dispose(disposing);
        }

        private void DeregisterTriggers()
        {
            if (controller != null) controller.Controller.SelectedNodesChanged -= controller_SelectedNodesChanged;
            if (expression != null)
            {
                expression.ExpressionChanged -= expression_CalculationChanged;
                expression.Columns.ItemsChanged -= SourceColumns_ItemsChanged;
                expression.Columns.ItemChanged -= SourceColumns_ItemChanged;
            }
        }

        private void SourceColumns_ItemChanged(object sender, EventArgs e)
        {
            UpdateSourceGridView();
        }

        private void SourceColumns_ItemsChanged(object sender, EventArgs e)
        {
            UpdateSourceGridView();
            UpdateAddButtonEnabling();
        }

        private void expression_CalculationChanged(object sender, EventArgs e)
        {
            UpdateExpressionTextbox();
            
            string errorMessage = String.Empty;
            // The error message from validation goes to the controller's SetError for the text
            // box.
            ExpressionUtilities.ValidateExpression(expression.Expression, expression.Columns.Count, ValidateColumnsUsedInExpression, out errorMessage);
            controller.SetError(expressionTextBox, errorMessage, ErrorIconAlignment.MiddleLeft);
        }

        private void expressionTextBox_TextChanged(object sender, EventArgs e)
        {
            expression.Expression = expressionTextBox.Text;
        }

        private void UpdateExpressionTextbox()
        {
            expressionTextBox.Text = expression.Expression;
        }

        private void UpdateSourceGridView()
        {
            // Remembers the selection by column object so it survives the rebuild, even when the
            // row positions change.
            Set<CachedDataSourceColumn> selected = new Set<CachedDataSourceColumn>();
            foreach (DataGridViewRow row in dataGridView.SelectedRows)
            {
                selected.Add((CachedDataSourceColumn)row.Tag);
            }

            dataGridView.SuspendLayout();
            // Detached during the rebuild so that clearing and re-adding rows does not fire the
            // handler for each row; the remove button is updated once at the end.
            dataGridView.SelectionChanged -= dataGridView_SelectionChanged;

            dataGridView.Rows.Clear();

            int id = 1;
            foreach (CachedDataSourceColumn dataSourceColumn in expression.Columns)
            {
                // The alias is the column's 1-based position, so three columns get %1, %2 and %3,
                // and removing the first one renumbers the others.
                dataGridView.Rows.Add(new object[] { dataSourceColumn.Icon, dataSourceColumn.Name, '%' + id.ToString(), dataSourceColumn.Path});
                // Row id - 1 is the row just added, because rows are added in the same order as
                // expression.Columns.
                dataGridView.Rows[id - 1].Selected = selected.Contains(dataSourceColumn);
                dataGridView.Rows[id - 1].Tag = dataSourceColumn;
                id++;
            }

            dataGridView.SelectionChanged += dataGridView_SelectionChanged;            
            dataGridView.ResumeLayout();

            UpdateSourceColumnsSelectionDependents();
        }

        private void addSourceColumnButton_Click(object sender, EventArgs e)
        {
            // Only columns that are not already in the expression are added, so a column is never
            // listed twice.
            expression.Columns.AddRange(controller.Controller.GetSelectedColumns(c => !expression.Columns.Contains(c)));
        }

        private void removeSourceColumnsButton_Click(object sender, EventArgs e)
        {
            Set<CachedDataSourceColumn> remove = new Set<CachedDataSourceColumn>();
            foreach (DataGridViewRow row in dataGridView.SelectedRows)
            {
                // The row index equals the index in expression.Columns because the grid is rebuilt
                // in that order. The columns are collected first so the removal does not shift
                // indices while the rows are still being read.
                remove.Add(expression.Columns[row.Index]);
            }
            expression.Columns.RemoveAll(c => remove.Contains(c));
        }

        private void dataGridView_SelectionChanged(object sender, EventArgs e)
        {
            UpdateSourceColumnsSelectionDependents();
        }

        private void UpdateSourceColumnsSelectionDependents()
        {
            removeButton.Enabled = dataGridView.SelectedRows.Count > 0;
        }

        private void UpdateAddButtonEnabling()
        {
            // Add is enabled only if the controller has at least one selected column that is not
            // already in the expression.
            addButton.Enabled = controller.Controller.IsAtLeastOneColumnSelected(c => !expression.Columns.Contains(c));
        }

        private void controller_SelectedNodesChanged(object sender, EventArgs e)
        {
            UpdateAddButtonEnabling();
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SourceColumnExpressionControl));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            this.addButton = new System.Windows.Forms.Button();
            this.sourceColumnsLabel = new System.Windows.Forms.Label();
            this.removeButton = new System.Windows.Forms.Button();
            this.expressionTextBox = new System.Windows.Forms.TextBox();
            this.expressionLabel = new System.Windows.Forms.Label();
            this.dataGridView = new System.Windows.Forms.DataGridView();
            this.imageColumn = new System.Windows.Forms.DataGridViewImageColumn();
            this.nameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.aliasColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.pathColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // addButton
            // 
            resources.ApplyResources(this.addButton, "addButton");
            this.addButton.Name = "addButton";
            this.addButton.UseVisualStyleBackColor = true;
            this.addButton.Click += new System.EventHandler(this.addSourceColumnButton_Click);
            // 
            // sourceColumnsLabel
            // 
            resources.ApplyResources(this.sourceColumnsLabel, "sourceColumnsLabel");
            this.sourceColumnsLabel.Name = "sourceColumnsLabel";
            // 
            // removeButton
            // 
            resources.ApplyResources(this.removeButton, "removeButton");
            this.removeButton.Name = "removeButton";
            this.removeButton.UseVisualStyleBackColor = true;
            this.removeButton.Click += new System.EventHandler(this.removeSourceColumnsButton_Click);
            // 
            // expressionTextBox
            // 
            resources.ApplyResources(this.expressionTextBox, "expressionTextBox");
            this.expressionTextBox.Name = "expressionTextBox";
            this.expressionTextBox.TextChanged += new System.EventHandler(this.expressionTextBox_TextChanged);
            // 
            // expressionLabel
            // 
            resources.ApplyResources(this.expressionLabel, "expressionLabel");
            this.expressionLabel.Name = "expressionLabel";
            // 
            // dataGridView
            // 
            this.dataGridView.AllowUserToAddRows = false;
            this.dataGridView.AllowUserToDeleteRows = false;
            this.dataGridView.AllowUserToResizeRows = false;
            resources.ApplyResources(this.dataGridView, "dataGridView");
            this.dataGridView.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.dataGridView.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dataGridView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.dataGridView.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dataGridView.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.imageColumn,
            this.nameColumn,
            this.aliasColumn,
            this.pathColumn});
            this.dataGridView.Name = "dataGridView";
            this.dataGridView.ReadOnly = true;
            this.dataGridView.RowHeadersVisible = false;
            this.dataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView.StandardTab = true;
            // 
            // imageColumn
            // 
            this.imageColumn.HeaderText = Forms.Properties.Resources.EmptyCellText;
            this.imageColumn.Name = "imageColumn";
            this.imageColumn.ReadOnly = true;
            this.imageColumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            resources.ApplyResources(this.imageColumn, "imageColumn");
            // 
            // nameColumn
            // 
            this.nameColumn.FillWeight = 50F;
            resources.ApplyResources(this.nameColumn, "nameColumn");
            this.nameColumn.Name = "nameColumn";
            this.nameColumn.ReadOnly = true;
            this.nameColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // aliasColumn
            // 
            resources.ApplyResources(this.aliasColumn, "aliasColumn");
            this.aliasColumn.Name = "aliasColumn";
            this.aliasColumn.ReadOnly = true;
            this.aliasColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // pathColumn
            // 
            this.pathColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.pathColumn.FillWeight = 4.228288F;
            resources.ApplyResources(this.pathColumn, "pathColumn");
            this.pathColumn.Name = "pathColumn";
            this.pathColumn.ReadOnly = true;
            this.pathColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // SourceColumnExpressionControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.dataGridView);
            this.Controls.Add(this.expressionLabel);
            this.Controls.Add(this.expressionTextBox);
            this.Controls.Add(this.removeButton);
            this.Controls.Add(this.sourceColumnsLabel);
            this.Controls.Add(this.addButton);
            this.Name = "SourceColumnExpressionControl";
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
