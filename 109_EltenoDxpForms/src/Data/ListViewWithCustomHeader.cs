/*
 * A details-mode list view with hidden column headers, full-row selection and single selection.
 * Header rows are added as a special item type, drawn in a fixed color, that cannot stay selected.
 * SpaceTwoColumnsEqually splits the client width between the first two columns, leaving room for a
 * vertical scrollbar.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data
{
    [DoNotUseOutsideAssembly]
    internal class ListViewWithCustomHeader : ListView
    {
        #region Construction

        public ListViewWithCustomHeader()
        {
            View = View.Details;
            FullRowSelect = true;
            HeaderStyle = ColumnHeaderStyle.None;
            HideSelection = false;
            MultiSelect = false;
            ShowItemToolTips = true;
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Needs at least two columns. The scrollbar width is always subtracted, even when no
        /// scrollbar is showing. For example, a client width of 418 with a 17-pixel scrollbar
        /// leaves 401, giving 200 to the left column and 201 to the right, so the odd pixel goes to
        /// the right.
        /// </summary>
        public void SpaceTwoColumnsEqually()
        {
            int vertScrollBarWidth = SystemInformation.VerticalScrollBarWidth;
            int availableWidth = ClientSize.Width - vertScrollBarWidth;
            var leftColumnHeader = Columns[0];
            var rightColumnHeader = Columns[1];

            leftColumnHeader.Width = (int)Math.Floor(availableWidth / (decimal)2);
            rightColumnHeader.Width = availableWidth - leftColumnHeader.Width;
        }

        /// <summary>
        /// Adds a row that acts as a visual section header rather than as a selectable entry.
        /// </summary>
        public void AddHeaderListViewItem(string[] items)
        {
            Items.Add(new CustomHeaderListViewItem(items));
        }

        public void AddListViewItem(string[] items)
        {
            Items.Add(new ListViewItem(items));
        }

        #endregion

        #region Overrides

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            if (SelectedItems.Count > 0)
            {
                // The exact-type check matches only the header item type, not ordinary items.
                if (SelectedItems[0].GetType().Equals(typeof(CustomHeaderListViewItem)))
                {
                    // Deselecting the header row undoes the user's selection, and the base event
                    // is not raised for it, so listeners never see a header row selected.
                    SelectedItems[0].Selected = false;
                }
                else
                {
                    base.OnSelectedIndexChanged(e);
                }
            }
            else
            {
                base.OnSelectedIndexChanged(e);
            }
        }

        #endregion

        #region Inner Classes

        private class CustomHeaderListViewItem : ListViewItem
        {
            public CustomHeaderListViewItem(string[] items)
                : base(items)
            {
                // The fixed color is the only thing that visually sets header rows apart from
                // ordinary rows.
                ForeColor = Color.FromArgb(0, 51, 153);
            }
        }

        #endregion
    }
}
