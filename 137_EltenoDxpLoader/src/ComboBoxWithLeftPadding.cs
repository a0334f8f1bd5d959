namespace Elteno.Dxp.Loader
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;


    /// <summary>
    /// The ComboBoxWithLeftPadding used in the Cache Offline Manager.
    /// </summary>
    internal class ComboBoxWithLeftPadding : ComboBox
    {
        private const int BaseIndentationMargin = 2;

        /// <summary>
        /// Gets or sets the color of the selection.
        /// </summary>
        internal Color SelectionColor { get; set; } = ColorTranslator.FromHtml("#edf0f7");

        /// <summary>
        /// Initializes a new instance of the <see cref="ComboBoxWithLeftPadding"/> class.
        /// </summary>
        public ComboBoxWithLeftPadding()
        {
            // OwnerDrawFixed makes the control raise DrawItem for each item, so every item is
            // painted by the handler below instead of by the system.
            DrawMode = DrawMode.OwnerDrawFixed;
            DrawItem += ComboBoxWithLeftPaddingDrawItem;
            // DropDownList keeps the box read-only, so the closed box shows only the drawn
            // selected item and never an edit field.
            DropDownStyle = ComboBoxStyle.DropDownList;
            DropDownExpanded = false;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the drop down is expanded.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        protected bool DropDownExpanded { get; set; }

        /// <summary>
        /// Gets or sets the left padding.
        /// </summary>
        /// <value>
        /// The left padding.
        /// </value>
        [System.ComponentModel.Browsable(false)]
        public int LeftPadding { get; set; }

        /// <summary>
        /// Self drawing the ComboBoxWithLeftPadding on this event to change Drawing Utilities behavior.
        /// </summary>
        /// <param name="sender">Object which has generated event</param>
        /// <param name="e">Arguments of OwnerDrawn Item</param>
        protected void ComboBoxWithLeftPaddingDrawItem(object sender, DrawItemEventArgs e)
        {
            // DrawItem can arrive with index -1 when the list is empty or nothing is selected;
            // there is no item to read then.
            if (e.Index < 0)
            {
                return;
            }

            var positionOffset = 0;

            if (DropDownExpanded)
            {
                // The highlight state is detected by the system colour name that WinForms puts in
                // BackColor for a selected item, and is then swapped for SelectionColor.
                if (e.BackColor.Name == "Highlight")
                {
                    // Fill Colored background for ComboBox Item
                    e.Graphics.FillRectangle(new SolidBrush(SelectionColor), e.Bounds);
                }
                else
                {
                    e.DrawBackground();
                }
            }

            // The fill with BackColor below runs only while the list is closed, so it does not
            // paint over any highlight drawn in the step above.
            using (var brush = new SolidBrush(ForeColor))
            {
                // Fill the background color of ComboBox.
                if (!DropDownExpanded)
                {
                    e.Graphics.FillRectangle(new SolidBrush(BackColor), e.Bounds);
                }

                // Drawing the ComboBox Item
                using (var stringFormat = new StringFormat())
                {
                    // Shorten the text with ellipses
                    stringFormat.Trimming = StringTrimming.EllipsisCharacter;

                    stringFormat.LineAlignment = StringAlignment.Near;
                    stringFormat.Alignment = StringAlignment.Near;

                    // The text starts at LeftPadding minus the base margin. For example, with
                    // LeftPadding 10 the text starts at x = 8, and its width is the bounds width
                    // minus 10.
                    e.Graphics.DrawString(
                        Items[e.Index].ToString(),
                        Font,
                        brush,
                        new RectangleF(LeftPadding - BaseIndentationMargin, e.Bounds.Y + 1, e.Bounds.Width - positionOffset - LeftPadding, e.Bounds.Height),
                        stringFormat);
                }
            }
        }

        /// <summary>
        /// Method to remove the event.
        /// </summary>
        protected void RemoveDrawItemEvent()
        {
            // Lets a subclass detach this handler so an item is not painted twice, once by this
            // handler and once by the subclass's own draw handler.
            DrawItem -= ComboBoxWithLeftPaddingDrawItem;
        }

        /// <summary>
        /// Raises the DropDown event.
        /// </summary>
        /// <param name="e">An EventArgs that contains the data.</param>
        protected override void OnDropDown(EventArgs e)
        {
            // This is set before the base call so that redraws triggered by opening the list
            // already use the expanded-state drawing.
            DropDownExpanded = true;
            base.OnDropDown(e);
        }

        /// <summary>
        /// Raises the SelectionChangeCommited event.
        /// </summary>
        /// <param name="e">An EventArgs that contains the data.</param>
        protected override void OnSelectionChangeCommitted(EventArgs e)
        {
            // This is cleared both on a commit and on close, so the expanded flag resets even if
            // only one of the two events occurs.
            DropDownExpanded = false;
            base.OnSelectionChangeCommitted(e);
        }

        /// <summary>
        /// Raises the DropDownClosed event.
        /// </summary>
        /// <param name="e">An EventArgs that contains the data.</param>
        protected override void OnDropDownClosed(EventArgs e)
        {
            DropDownExpanded = false;
            base.OnDropDownClosed(e);
        }
    }
}
