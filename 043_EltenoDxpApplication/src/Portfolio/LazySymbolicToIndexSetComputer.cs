/*
 * Converts a selection defined by a query condition into a selection of concrete row indexes,
 * doing the work only when Compute is called. The constructor stores a clone of the snapshot and
 * the selection. Compute reads the stored snapshot, builds a row-index query from the selection's
 * where clause and wraps the resulting index set in a new selection. Dispose releases the stored
 * snapshot and drops the selection.
 */
using System.Text;

using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Portfolio
{
    [DoNotUseOutsideAssembly]
    internal class LazySymbolicToIndexSetComputer : LazyUndoableComputer<Selection>
    {
        private Snapshot<DataTable> snapshot;
        private Selection selection;

        public LazySymbolicToIndexSetComputer(Snapshot<DataTable> snapshot, Selection selection)
        {
            // Dispose disposes this cloned instance, not the snapshot the caller passed in.
            this.snapshot = snapshot.Clone();
            this.selection = selection;
        }

        internal override Selection Compute()
        {
            Selection indexSetSelection = null;
            snapshot.Read((dataTable) =>
            {
                using (DisposableCollection disposer = new DisposableCollection())
                {
                    StringBuilder sb = new StringBuilder();
                    // The disposer given to GetWhereQuery is disposed when the using block ends,
                    // which is after the query has run and the selection has been built.
                    sb.AppendFormat("SELECT _InternalRowIndex() FROM {0} WHERE {1}", dataTable.NameEscapedForExpression, selection.GetWhereQuery(dataTable, disposer));
                    IndexSet indexSet = QueryExecutionUtilities.CalculateIndexSet(sb.ToString(), dataTable);
                    indexSetSelection = Selection.CreateFromIndexSet(indexSet, dataTable);
                }
            });

            // Assigned only inside the Read callback, so it is null if that callback did not run.
            return indexSetSelection;
        }

        internal override void Dispose()
        {
            // The null check and reset let Dispose be called more than once.
            if (snapshot != null)
            {
                snapshot.Dispose();
                snapshot = null;
            }
            selection = null;
        }
    }
}
