namespace Elteno.Dxp.Loader
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;


    /// <summary>
    /// The ComboBoxWithLeftPaddingAndIcon used in the Cache Offline Manager.
    /// </summary>
    internal class ComboBoxWithLeftPaddingAndIcon : ComboBoxWithLeftPadding
    {
        private const int IconWidth = 12;
        private const int RightMargin = 8;
        private const int DownArrowWidth = 16;
        private const int OutlineWidth = 1;
        private const int TextCutoffMargin = 4;
        private bool isOverAnIcon;

        /// <summary>
        /// Initializes a new instance of the <see cref="ComboBoxWithLeftPaddingAndIcon"/> class.
        /// </summary>
        public ComboBoxWithLeftPaddingAndIcon()
        {
            // The base draw handler is detached after this one is attached, so that only this
            // handler runs; it then calls the base drawing directly with narrowed bounds.
            DrawItem += ComboBoxWithLeftPaddingAndIconDrawItem;
            MouseMove += ComboBoxWithLeftPaddingAndIconMouseMove;
            RemoveDrawItemEvent();
        }

        /// <summary>
        /// Gets or sets the tool tip.
        /// </summary>
        /// <value>
        /// The tool tip.
        /// </value>
        public ToolTip ToolTip { get; set; }

        /// <summary>
        /// Draws the item.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DrawItemEventArgs"/> instance containing the event data.</param>
        private void ComboBoxWithLeftPaddingAndIconDrawItem(object sender, DrawItemEventArgs e)
        {
            if (e.Index < 0)
            {
                return;
            }

            // Every entry in Items must be a ServerComboBoxItem, or the cast throws.
            var serverComboBoxItem = (ServerComboBoxItem)Items[e.Index];

            // draw the icon
            int imageXOffset = Width - (2 * OutlineWidth) - IconWidth - RightMargin - DownArrowWidth;
            int backgroundWidth = Width - (2 * OutlineWidth) - DownArrowWidth - RightMargin - IconWidth - TextCutoffMargin - e.Bounds.X;
            // When the bounds span the full inner width, the item is in the open list, which has
            // no drop-down arrow beside it, so the icon moves right by the arrow width. For
            // example, with Width 200 the icon x is 164 closed and 180 open.
            if (e.Bounds.Width == Width - (2 * OutlineWidth))
            {
                imageXOffset = Width - (2 * OutlineWidth) - IconWidth - RightMargin;
                backgroundWidth = Width - (2 * OutlineWidth) - IconWidth - RightMargin - TextCutoffMargin - e.Bounds.X;
            }

            // Narrowed bounds stop the text, and its ellipsis trimming, before the icon column.
            var subDrawItemEventArgs = new DrawItemEventArgs(e.Graphics, e.Font, new Rectangle(e.Bounds.X, e.Bounds.Y, backgroundWidth, e.Bounds.Height), e.Index, e.State, e.ForeColor, e.BackColor);

            if (serverComboBoxItem.Image != null)
            {
                e.Graphics.DrawImage(serverComboBoxItem.Image, new RectangleF(imageXOffset, e.Bounds.Y + ((e.Bounds.Height - serverComboBoxItem.Image.Height) / 2), serverComboBoxItem.Image.Width, serverComboBoxItem.Image.Height));
            }

            ComboBoxWithLeftPaddingDrawItem(sender, subDrawItemEventArgs);
        }

        /// <summary>
        /// Handles the mouse move event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
        private void ComboBoxWithLeftPaddingAndIconMouseMove(object sender, MouseEventArgs e)
        {
            // While the list is open, the tooltip for the closed box is left unchanged.
            if (DropDownExpanded)
            {
                return;
            }

            // The hit band is the 12-pixel icon column just left of the margin and the arrow. For
            // example, with Width 200 it spans x from 163 to 175.
            isOverAnIcon = e.X >= Width - IconWidth - RightMargin - DownArrowWidth - OutlineWidth &&
                      !(e.X > Width - RightMargin - DownArrowWidth - OutlineWidth);

            // We take the selected item and then show the tooltip.
            var serverComboBoxItem = (ServerComboBoxItem)SelectedItem;
            if (serverComboBoxItem == null)
            {
                return;
            }

            string tooltip = isOverAnIcon ? serverComboBoxItem.ImageTooltip : serverComboBoxItem.DisplayNameTooltip;
            ToolTip.SetToolTip(this, tooltip);
        }
    }
}
