/*
 * Carries the indexes of removed rows with a selection update whose reason is RowsRemoved, so
 * handlers can adjust selections to match.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data {
    [DoNotUseOutsideAssembly]
    internal sealed class RemoveRowsSelectionUpdateArgument : SelectionUpdateArgument {

        private readonly IndexSet removedRows;

        public RemoveRowsSelectionUpdateArgument(IndexSet removedRows)
            : base(RowSelectionUpdateReason.RowsRemoved) {
            this.removedRows = removedRows;
        }

        public IndexSet RemovedRows { get { return removedRows; } }
    }
}
