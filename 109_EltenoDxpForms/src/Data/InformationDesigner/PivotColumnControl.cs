/*
 * Shows pivot columns in a grid, optionally with an aggregation per row, and moves columns between
 * the grid and a shared pool of available columns. One of the Initiate overloads has to run before
 * the buttons are used, because both buttons read the pool and, in aggregation mode, the
 * aggregation lookup. Add opens the SelectColumn dialog and takes the picked column out of the
 * pool; Remove puts the selected rows' columns back. The pool's ItemsChanged event keeps the Add
 * button in step with its count. GetColumnIds and GetAggregations read the results back from the
 * objects stored in the cells.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Forms.Data.InformationDesigner.Cache;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.InformationDesigner
{
	[DoNotUseOutsideAssembly]
	internal partial class PivotColumnControl : UserControl
	{
		/// <summary>
		/// Set by whichever Initiate ran; chooses between three-cell rows with the aggregation
		/// dialog and two-cell rows without it.
		/// </summary>
		private bool includesAggregation;
		private ReplaceableKeyedCollection<string, IPivotableColumn> availableColumns;
		/// <summary>
		/// Keyed by AggregationType.Id so that the id stored in a PivotAggregation can be turned
		/// back into the object shown in the grid.
		/// </summary>
		private Dictionary<string, AggregationType> allAggregations;

		public event EventHandler IsEmptyChanged;

		public PivotColumnControl()
		{
			InitializeComponent();
			this.sourceColumnsGrid.AutoGenerateColumns = false;
		}

		public void Initiate(IEnumerable<PivotAggregation> aggregations, ReplaceableKeyedCollection<string, IPivotableColumn> availableColumns, Dictionary<string, IPivotableColumn> takenColumns, IEnumerable<AggregationType> allAggregations)
		{
			// Dictionary.Add throws ArgumentException if two aggregation types share an Id.
			this.allAggregations = new Dictionary<string, AggregationType>();
			foreach (var aggregationType in allAggregations)
			{
				this.allAggregations.Add(aggregationType.Id, aggregationType);
			}

            this.aggregationType.Visible = true;
			this.includesAggregation = true;
			this.availableColumns = availableColumns;
			this.availableColumns.ItemsChanged += availableColumns_ItemsChanged;
			foreach (var agg in aggregations)
			{
				IPivotableColumn column = null;
				// A referenced column found in the pool is removed from it so it can't be picked
				// twice; if it isn't there, it is looked up among the taken columns. If neither
				// has it, no row is added. For example, a reference to "Sales" found in the pool
				// adds a row and makes the pool one smaller.
				if (!availableColumns.TryGetValue(agg.ColumnReference, out column))
				{
					takenColumns.TryGetValue(agg.ColumnReference, out column);
				}
				else
				{
					availableColumns.Remove(agg.ColumnReference);
				}
				if (column != null)
				{
					// The indexer throws KeyNotFoundException when agg.AggregationType isn't among
					// allAggregations. Cell order follows the grid columns: icon, column,
					// aggregation.
					this.sourceColumnsGrid.Rows.Add(new object[] { column.Icon, column, this.allAggregations[agg.AggregationType] });
				}
			}

			// Called directly because the row events are hooked only below, so filling the grid
			// doesn't raise IsEmptyChanged once per row.
			this.UpdateRowCountDependentEnablings();
			this.UpdateAddButtonEnabling();
			this.sourceColumnsGrid.RowsAdded += this.sourceColumnsGrid_RowsAdded;
			this.sourceColumnsGrid.RowsRemoved += this.sourceColumnsGrid_RowsRemoved;
		}

		private static string KeyGetter(IPivotableColumn e)
		{
			return e.Id;
		}

		public bool IsEmpty
		{
			get
			{
				return this.sourceColumnsGrid.RowCount == 0;
			}
		}

		/// <summary>
		/// Unlike the aggregation overload, this one leaves availableColumns unchanged and only
		/// fills the grid.
		/// </summary>
		public void Initiate(IEnumerable<IPivotableColumn> columns, ReplaceableKeyedCollection<string, IPivotableColumn> availableColumns)
		{
			this.includesAggregation = false;
		    this.aggregationType.Visible = false;
            this.availableColumns = availableColumns;
            this.availableColumns.ItemsChanged += this.availableColumns_ItemsChanged;
			foreach (var column in columns)
			{
                this.sourceColumnsGrid.Rows.Add(new object[] { column.Icon, column });
			}

            this.UpdateRowCountDependentEnablings();
			this.UpdateAddButtonEnabling();
            this.sourceColumnsGrid.RowsAdded += this.sourceColumnsGrid_RowsAdded;
            this.sourceColumnsGrid.RowsRemoved += this.sourceColumnsGrid_RowsRemoved;
		}

		private void availableColumns_ItemsChanged(object sender, EventArgs e)
		{
			this.UpdateAddButtonEnabling();
		}

		private void sourceColumnsGrid_RowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e)
		{
			this.UpdateRowCountDependentEnablings();
		}

		private void sourceColumnsGrid_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
		{
			this.UpdateRowCountDependentEnablings();
		}

		private void UpdateRowCountDependentEnablings()
		{
            this.removeColButton.Enabled = this.sourceColumnsGrid.RowCount > 0;
			// Raised on every row add or remove, not only when emptiness flips, so handlers should
			// read IsEmpty.
			if (this.IsEmptyChanged != null)
			{
				this.IsEmptyChanged(this, EventArgs.Empty);
			}
		}

		private void addColButton_Click(object sender, EventArgs e)
		{
			SelectColumn selectColumnsForm = null;
		    if (this.includesAggregation)
		    {
                selectColumnsForm = new SelectColumn(this.availableColumns, this.allAggregations.Values);
            }
		    else
		    {
                selectColumnsForm = new SelectColumn(this.availableColumns);
            }

			// Cancelling leaves the grid and the pool unchanged. Removing the picked column from
			// the pool raises ItemsChanged, which disables Add once the pool is empty.
			if (selectColumnsForm.ShowDialog(this) == DialogResult.OK)
			{
                if (this.includesAggregation)
                {
                    this.sourceColumnsGrid.Rows.Add(new object[] { selectColumnsForm.ResultingColumn.Icon, selectColumnsForm.ResultingColumn, selectColumnsForm.ResultingAggregation });
                }
                else
                {
                    this.sourceColumnsGrid.Rows.Add(new object[] { selectColumnsForm.ResultingColumn.Icon, selectColumnsForm.ResultingColumn });
                }
                this.availableColumns.Remove(selectColumnsForm.ResultingColumn.Id);
            }
		}

		private void UpdateAddButtonEnabling()
		{
			this.addColButton.Enabled = this.availableColumns.Count > 0;
		}

		public ICollection<String> GetColumnIds()
		{
			var result = new List<String>();
            foreach (DataGridViewRow row in this.sourceColumnsGrid.Rows)
			{
                // Value still holds the IPivotableColumn, because CellFormatting only changes the
                // displayed text.
                result.Add(((IPivotableColumn)row.Cells[this.nameColumn.Index].Value).Id);
			}

			return result;
		}

        public ICollection<PivotAggregation> GetAggregations()
        {
            var result = new List<PivotAggregation>();
            foreach (DataGridViewRow row in this.sourceColumnsGrid.Rows)
            {
                // Every row must hold an AggregationType in the aggregation cell, as rows from the
                // aggregation overload and from Add in that mode do.
                result.Add(new PivotAggregation(((IPivotableColumn)row.Cells[this.nameColumn.Index].Value).Id, ((AggregationType)row.Cells[this.aggregationType.Index].Value).Id));
            }

            return result;
        }

		private void removeColButton_Click(object sender, EventArgs e)
		{
            this.sourceColumnsGrid.SuspendLayout();
            // The rows are collected first so that SelectedRows doesn't change while it is being
            // enumerated.
            var rowsToRemove = new List<DataGridViewRow>();
            foreach (DataGridViewRow row in this.sourceColumnsGrid.SelectedRows)
            {
                IPivotableColumn column = (IPivotableColumn)row.Cells[this.nameColumn.Index].Value;
                // Returning each column to the pool raises ItemsChanged, which re-enables Add.
                this.availableColumns.Add(column);
                rowsToRemove.Add(row);
            }

            foreach (DataGridViewRow row in rowsToRemove)
            {
                this.sourceColumnsGrid.Rows.Remove(row);
            }

            this.sourceColumnsGrid.ResumeLayout();
		}

        private void sourceColumnsGrid_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // The cells hold objects; only their Name is displayed, and e.Value is replaced just
            // for rendering. The icon column is left as it is.
            if (e.ColumnIndex == this.aggregationType.Index)
            {
                e.Value = ((AggregationType) e.Value).Name;
            }
            else if (e.ColumnIndex == this.nameColumn.Index)
            {
                e.Value = ((IPivotableColumn) e.Value).Name;
            }
        }
	}
}
