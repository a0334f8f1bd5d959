/*
 * Base for selection update arguments; each subclass passes a fixed RowSelectionUpdateReason,
 * which handlers read through UpdateReason to choose their case.
 */
namespace Elteno.Dxp.Data {
    internal abstract class SelectionUpdateArgument {

        private readonly RowSelectionUpdateReason updateReason;

        protected SelectionUpdateArgument(RowSelectionUpdateReason updateReason) {
            this.updateReason = updateReason;
        }

        public RowSelectionUpdateReason UpdateReason { get { return updateReason; } }
    }
}
