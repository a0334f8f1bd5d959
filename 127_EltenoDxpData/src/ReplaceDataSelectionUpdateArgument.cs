/*
 * Selection update argument for a data replacement with reason Replaced, holding the new row
 * count, whether tags are updated, and the primary-key mapping for carrying rows over. The mapping
 * may be null, because PrimaryKeyColumnsMapping.Create returns null when no key match is possible.
 */
namespace Elteno.Dxp.Data {
    internal sealed class ReplaceDataSelectionUpdateArgument : SelectionUpdateArgument {
        private readonly int newRowCount;
        private readonly bool updateTags;
        private readonly PrimaryKeyColumnsMapping primaryKeyMapping;

        public ReplaceDataSelectionUpdateArgument(PrimaryKeyColumnsMapping primaryKeyMapping, int newRowCount, bool updateTags)
            : base(RowSelectionUpdateReason.Replaced) {
            this.newRowCount = newRowCount;
            this.updateTags = updateTags;
            this.primaryKeyMapping = primaryKeyMapping;
        }

        public int NewRowCount { get { return newRowCount; } }
        public PrimaryKeyColumnsMapping PrimaryKeyMapping { get { return primaryKeyMapping; } }
        public bool UpdateTags { get { return updateTags; } }
    }
}
