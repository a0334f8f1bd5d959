/*
 * Extension methods that give a DataGridView's rows as a typed sequence, with the option to skip
 * the placeholder row the grid shows for adding a new entry.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Data.Adapters.Redshift.Controls
{
    internal static class DataGridViewExtensions
    {
        public static IEnumerable<DataGridViewRow> GetAllButNewEntryRow(this DataGridView dataGridView)
        {
            if (dataGridView.AllowUserToAddRows)
            {
                // When users may add rows, the grid keeps a placeholder row last. With RowCount 5,
                // Take(4) yields only the four real rows.
                return dataGridView.GetRows().Take(dataGridView.RowCount - 1);
            }

            return dataGridView.GetRows();
        }

        public static IEnumerable<DataGridViewRow> GetRows(this DataGridView dataGridView)
        {
            return dataGridView.Rows.Cast<DataGridViewRow>();
        }
    }
}
