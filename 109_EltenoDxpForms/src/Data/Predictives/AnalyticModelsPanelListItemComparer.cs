/*
 * Orders ListView items for column sorting. Items whose Tag is the string "Special" compare as
 * greater. Other items compare by the selected column's sub-item text under the current culture,
 * reversed when the order is descending.
 */
using System.Collections;
using System.Windows.Forms;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Predictives
{
    [DoNotUseOutsideAssembly]
    internal class AnalyticModelsPanelListItemComparer : IComparer
    {
        readonly int columnIndexSelected;
        readonly SortOrder order;

        public AnalyticModelsPanelListItemComparer()
        {
            // A column index of -1 means no column is selected, so Compare skips the text
            // comparison.
            columnIndexSelected = -1;
            order = SortOrder.None;
        }

        public AnalyticModelsPanelListItemComparer(int columnIndex, SortOrder order)
        {
            columnIndexSelected = columnIndex;
            this.order = order;
        }

        public int Compare(object x, object y)
        {
            var listViewItemX = (ListViewItem)x;
            var listViewItemY = (ListViewItem)y;
            // Returning 1 regardless of order keeps "Special" items after the others in both sort
            // directions.
            if (listViewItemX.Tag as string == "Special")
            {
                return 1;
            }
            if (listViewItemY.Tag as string == "Special")
            {
                return -1;
            }
            // When no column is selected, this -1 is returned unchanged.
            int compareResult = -1;
            if (columnIndexSelected >= 0)
            {
                compareResult = string.Compare(listViewItemX.SubItems[columnIndexSelected].Text, listViewItemY.SubItems[columnIndexSelected].Text, System.StringComparison.CurrentCulture);
                if (order == SortOrder.Descending)
                {
                    // Negation flips the result, so "a" versus "b" goes from -1 to 1.
                    compareResult *= -1;
                }
            }

            return compareResult;
        }
    }
}
