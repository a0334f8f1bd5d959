/*
 * Re-maps each index-set selection onto a table from which rows were removed, keeping selections
 * already sized to the new table and compacting old-sized ones. Any index set of another size
 * marks the visitor invalid, and GetTransformedSelection then returns null instead of a
 * transformed tree.
 */
using System;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Selections {
	using Elteno.Dxp.Data;

	/// <summary>
	/// Visits the selections and performs a RemoveRowsTransform on indexsets.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class RemoveRowsTransformSelectionVisitor : TransformSelectionVisitor
	{
		private readonly DataTable dataTable;
		private readonly RemoveRowsSelectionUpdateArgument rr;
		/// <summary>
		/// Set by any mismatched index set and never cleared, so one bad leaf voids the whole
		/// result.
		/// </summary>
		private bool invalid;

		public RemoveRowsTransformSelectionVisitor(DataTable dataTable, RemoveRowsSelectionUpdateArgument rr)
		{
			this.dataTable = dataTable;
			this.rr = rr;
			this.invalid = false;
		}

		public override void Visit(IndexSetSelection selection)
		{
			Selection newSelection;
			IndexSet indexSet = selection.GetIndexSetEvenIfInvalid(this.dataTable);
			// A capacity equal to the current row count means the selection already fits the
			// shrunken table.
			if (indexSet.Capacity == this.dataTable.RowCount && this.rr.RemovedRows.Count > 0)
			{
				newSelection = selection;
			}
			else if (indexSet.Capacity == this.rr.RemovedRows.Capacity)
			{
				if (indexSet.Capacity < this.dataTable.RowCount)
				{
					throw new InvalidOperationException("Rows have been removed but the selection have less rows than resulting table.");
				}
				// Kept rows are packed in order; e.g. capacity 5 with rows 1 and 3 removed copies
				// the old bits 0, 2, 4 into new positions 0, 1, 2.
				IndexSet groundWork = new IndexSet(this.dataTable.RowCount, false);
				IndexSet not = new IndexSet(this.rr.RemovedRows).Not();
				int j = 0;
				foreach (int originalIndex in not)
				{
					groundWork[j] = indexSet[originalIndex];
					j++;
				}
				newSelection = new IndexSetSelection(groundWork.SetReadOnly(), selection);
			}
			else
			{
				// Unmatched sizes cannot be mapped, so the selection is kept but flagged.
				this.invalid = true;
				newSelection = selection;
			}
			this.CommitTranslate(newSelection);
		}

		public override Selection GetTransformedSelection()
		{
			return invalid ? null : base.GetTransformedSelection();
		}
	}
}
