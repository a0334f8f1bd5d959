/*
 * Carries a row selection over to a table that has gained rows. Existing rows keep their selected
 * state, and every added row is set to fillNewValues.
 */
namespace Elteno.Dxp.Data.Selections
{
    internal class AddRowsTransformSelectionVisitor : TransformSelectionVisitor
    {
        private readonly bool fillNewValues;
        private readonly DataTable dataTable;

        public AddRowsTransformSelectionVisitor(DataTable dataTable, bool fillNewValues)
        {
            this.fillNewValues = fillNewValues;
            this.dataTable = dataTable;
        }

        public override void Visit(IndexSetSelection selection)
        {
            // Expand old value
            IndexSet oldIndexSet = selection.GetIndexSetEvenIfInvalid(dataTable);
            // The old set may not be larger than the new row count, because rows are only ever
            // appended.
            if (oldIndexSet.Capacity > dataTable.RowCount)
            {
                throw new System.InvalidOperationException("Rows have been added but the selection have more rows than resulting table.");
            }

            // Create index set sized for the new row count
            var newIndexSet = new IndexSet(dataTable.RowCount, fillNewValues);

            // Copy old values
            for (int i = 0; i < oldIndexSet.Capacity; i++)
            {
                newIndexSet[i] = oldIndexSet[i];
            }

            // The new set is frozen before it is wrapped, and the old selection is passed along
            // with it.
            CommitTranslate(new IndexSetSelection(newIndexSet.SetReadOnly(), selection));
        }
    }
}
