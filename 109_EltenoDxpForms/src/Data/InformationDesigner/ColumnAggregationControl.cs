/*
 * Edits a cached column's aggregation keys and its drillable flag, showing the keys in a
 * one-column grid and the flag in a check box. Initiate stores the controller and column, removes
 * handlers from any column shown before, rebuilds the grid and subscribes to the column's
 * aggregation and drillable events so model changes redraw the view. The add and delete buttons
 * change the column's Aggregations collection directly and rely on those events to refresh the
 * grid. The selected row drives the embedded expression editor. Initiate must run before any
 * handler here, since every handler reads the column field.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Forms.Data.InformationDesigner.Cache;
using Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Data.InformationDesigner
{
    /// <summary>
    /// Control for editing the aggregation keys of a column
    /// </summary>
	[DoNotUseOutsideAssembly]
    internal sealed partial class ColumnAggregationControl : UserControl
    {
        /// <summary>
        /// Column being edited; null until Initiate, and the handlers dereference it without a
        /// check.
        /// </summary>
        CachedColumnElement column;
        /// <summary>
        /// Passed on to the embedded expression editor whenever a key is shown or cleared.
        /// </summary>
        NodeDesignerPanelControlBase controller;

        /// <summary>
        /// Constructs the control
        /// </summary>
        public ColumnAggregationControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initiates the control
        /// </summary>
        /// <param name="controller">The controller</param>
        /// <param name="column">The column node</param>
        public void Initiate(NodeDesignerPanelControlBase controller, CachedColumnElement column)
        {
            this.controller = controller;
            // Handlers must be removed while the field still holds the old column; doing it after
            // the assignment would leave the old column calling into this control.
            DeregisterTriggers();
            this.column = column;
            UpdateKeysList();
            this.column.Aggregations.ItemsChanged += Aggregations_ItemsChanged;
            this.column.Aggregations.ItemChanged += Aggregations_ItemChanged;
            UpdateDrillable();
            this.column.DrillableChanged += column_DrillableChanged;
        }

        /// <summary>
        /// Releases the unmanaged resources used by the UserControl and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                // Removes this control's handlers from the column so the column no longer calls
                // into a disposed control.
                DeregisterTriggers();
            }
            base.Dispose(disposing);
        }

        private void DeregisterTriggers()
        {
            // Covers Dispose, or a first Initiate, before any column was set.
            if (column != null)
            {
                column.Aggregations.ItemsChanged -= Aggregations_ItemsChanged;
                column.Aggregations.ItemChanged -= Aggregations_ItemChanged;
                column.DrillableChanged -= column_DrillableChanged;
            }
        }

        void Aggregations_ItemChanged(object sender, EventArgs args)
        {
            this.UpdateKeysList();
        }

        void column_DrillableChanged(object sender, EventArgs e)
        {
            UpdateDrillable();
        }

        private void UpdateDrillable()
        {
            // Setting Checked raises CheckedChanged only when the value differs, and that handler
            // writes the same value back to the column.
            drillableCheckBox.Checked = column.Drillable;
        }

        void Aggregations_ItemsChanged(object sender, EventArgs e)
        {
            UpdateKeysList();
        }

        private void newKeyButton_Click(object sender, EventArgs e)
        {
            // The next line assumes the Add has already rebuilt the grid through
            // Aggregations_ItemsChanged, so the last row holds the new key.
            column.Aggregations.Add(new ColumnExpression());
            keysGridView.Rows[keysGridView.Rows.Count - 1].Selected = true;
        }

        private void UpdateKeysList()
        {
            // Keys selected before the rebuild, read from each row's Tag, so the same keys can be
            // reselected afterwards.
            Set<ColumnExpression> selected = new Set<ColumnExpression>();
            foreach (DataGridViewRow row in this.keysGridView.SelectedRows)
            {
                selected.Add((ColumnExpression)row.Tag);
            }

            keysGridView.SuspendLayout();
            // Detached while rows are cleared and re-added so the expression editor is not
            // re-initiated row by row; it is updated once at the end.
            keysGridView.SelectionChanged -= dataGridView1_SelectedIndexChanged;
            keysGridView.Rows.Clear();
            int i = 0;
            foreach (ColumnExpression agg in column.Aggregations)
            {
                List<string> columns = new List<string>();
                foreach (CachedDataSourceColumn col in agg.Columns)
                {
                    columns.Add(col.Name);
                }
                // A key with no expression shows the resource placeholder; otherwise the
                // expression is converted using the names of the key's columns, in their listed
                // order.
                keysGridView.Rows.Add(new object[] { (string.IsNullOrEmpty(agg.Expression) ? Resources.IsColumnAggregationEmptyKey : ExpressionUtilities.ConvertToNamedExpression(agg.Expression, columns)) });
                // Index i matches the new row because the grid was cleared and each Add appends
                // exactly one row.
                keysGridView.Rows[i].Tag = agg;
                keysGridView.Rows[i].Selected = selected.Contains(agg);
                i++;
            }

            // When no remembered key survives, the first row is selected instead. Example: keys A
            // and B with B selected; B is deleted, nothing matches, so A is selected.
            if ((keysGridView.SelectedRows.Count == 0) && keysGridView.Rows.Count > 0)
            {
                keysGridView.Rows[0].Selected = true;
            }
            keysGridView.SelectionChanged += dataGridView1_SelectedIndexChanged;
            keysGridView.ResumeLayout();

            // Called directly because the selection handler was detached during the rebuild.
            UpdateKeysSelectionDependents();
        }

        private void deleteButton_Click(object sender, EventArgs e)
        {
            // Reference equality removes only the exact instances held by the selected rows, even
            // if another key compares equal.
            Set<ColumnExpression> removed = new Set<ColumnExpression>(ReferenceEqualityComparer<ColumnExpression>.Default);
            foreach (DataGridViewRow row in this.keysGridView.SelectedRows)
            {
                removed.Add((ColumnExpression)row.Tag);
            }
            // Grid rows are not touched here; the grid refreshes through the collection's change
            // events.
            column.Aggregations.RemoveAll(exp => removed.Contains(exp));
        }


        private void dataGridView1_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateKeysSelectionDependents();
        }

        private void UpdateKeysSelectionDependents()
        {
            bool selected = this.keysGridView.SelectedRows.Count > 0;
            settingsGroupBox.Enabled = selected;
            deleteButton.Enabled = selected;

            if (selected)
            {
                // MultiSelect is off, so at most one row is selected and index 0 is that row.
                this.sourceColumnExpressionControl.Initiate(controller, (ColumnExpression)this.keysGridView.SelectedRows[0].Tag);
            }
            else
            {
                this.sourceColumnExpressionControl.Clear(controller);
            }
        }

        private void drillableCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Writes the flag to the model; no loop follows, because the check box is only updated
            // when the model value differs.
            column.Drillable = drillableCheckBox.Checked;
        }

    }
}
