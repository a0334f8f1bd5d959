/*
 * Shows a multi-select streaming list in a two-column grid. `Init` clears the grid and rebuilds it
 * with the caller's attribute column followed by a category column.
 */
using System.Windows.Forms;

using Elteno.Dxp.Application.Visuals;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
    internal class ScaleDockListView : MultiSelectStreamingListView<CategoryKey, StreamingListViewValues<CategoryKey>>
    {
        public ScaleDockListView()
        {
        }

        public void Init(DataGridViewColumn attributeColumn)
        {
            try
            {
                // `initGrid` stays true while the grid is rebuilt. It is cleared in `finally`, and
                // layout is resumed there too, even if adding a column throws.
                initGrid = true;
                grid.SuspendLayout();

                grid.BorderStyle = BorderStyle.None;
                grid.CellBorderStyle = DataGridViewCellBorderStyle.None;

                grid.RowCount = 0;
                grid.Columns.Clear();
                grid.Columns.Add(attributeColumn);
                grid.Columns.Add(SchemeListControl.CreateCategoryColumn());
            }
            finally
            {
                initGrid = false;
                grid.Invalidate();
                grid.ResumeLayout();
            }
        }

        /// <summary>
        /// Overriding this to false means a full selection is never shown symbolically in this
        /// list.
        /// </summary>
        protected override bool RepresentAllSelectedSymbolicly { get { return false; } }
    }
}
