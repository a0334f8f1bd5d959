/*
 * Carries a row selection through a column join. Each row of the join result holds an integer row
 * index into the old table, and an output row is selected when that old row was selected. A cursor
 * walks the join result in order, and the output position advances for every result row, matched
 * or not. An empty old selection skips the walk and commits an empty set sized for the join
 * result.
 */
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Selections
{
    [DoNotUseOutsideAssembly]
    internal class ColumnJoinTransformSelectionVisitor : TransformSelectionVisitor
    {
        private readonly AddColumnsSelectionUpdateArgument updateArgument;
        private readonly DataTable dataTable;

        public ColumnJoinTransformSelectionVisitor(DataTable dataTable, AddColumnsSelectionUpdateArgument updateArgument)
        {
            this.dataTable = dataTable;
            this.updateArgument = updateArgument;
        }

        public override void Visit(IndexSetSelection selection)
        {
            IndexSet oldIndexSet = selection.GetIndexSetEvenIfInvalid(dataTable);

            // The join result is smaller or equal to the old table (or at least the result is expected to be in this case)
            var newIndexSetBuilder = new IndexSetBuilder(updateArgument.JoinResult.RowCount);
            IndexSet newIndexSet;
            if (!oldIndexSet.IsEmpty)
            {
                // Iterate the join result and create a new index set
                var cursorBuilder = new DataRowCursorBuilder(updateArgument.JoinResult.CursorContext);
                // The cursor reads each join result row's integer value, which is looked up in the
                // old index set.
                var cursor = cursorBuilder.Create<int>(updateArgument.JoinResult);
                int addIndex = 0;
                using (DataRowCursor2 rowCursor = cursorBuilder.Build())
                {
                    while (rowCursor.MoveNext())
                    {
                        int currentRowIndex = cursor.CurrentValue;

                        // Should the resulting index be selected?
                        if (oldIndexSet.HasIndex(currentRowIndex))
                        {
                            // So a one-to-one match, or the no match case?
                            if (addIndex == currentRowIndex || currentRowIndex != 0)
                            {
                                newIndexSetBuilder.AddIndex(addIndex);
                            }
                        }
                        // The output position advances for every join result row, so the new set
                        // stays aligned with the join result's rows.
                        addIndex++;
                    }
                }
            }

            newIndexSet = newIndexSetBuilder.Build().SetReadOnly();
            CommitTranslate(new IndexSetSelection(newIndexSet, selection));
        }
    }
}
