/*
 * A label that the user can tab to and focus: it draws a focus rectangle while focused, raises
 * LabelClick when Return is pressed, takes focus on a left mouse click, and shows a hover color
 * while the mouse rests over it. Both colors start as the ForeColor at construction, so hover has
 * no visible effect until HoverColor is set.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;

namespace Elteno.Dxp.Forms.Framework
{
    internal class TabStopLabel : Label
    {
        /// <summary>
        /// Set on enter and cleared on leave; each change invalidates the control so OnPaint
        /// redraws with or without the rectangle.
        /// </summary>
        private bool paintFocusRectangle;
        /// <summary>
        /// Restored on mouse leave, so a ForeColor assigned after construction is replaced by this
        /// value once the mouse leaves.
        /// </summary>
        private Color defaultColor;
        private Color hoverColor;

        public event EventHandler LabelClick;

        public TabStopLabel()
        {
            this.SetStyle(ControlStyles.Selectable, true);
            this.TabStop = true;
            this.defaultColor = this.ForeColor;
            this.hoverColor = this.ForeColor;
        }

        internal Color HoverColor
        {
            set
            {
                this.hoverColor = value;
            }
        }

        protected override void OnEnter(EventArgs e)
        {
            //Setting the focus so the control will get the scroll wheel events
            this.Focus();
            this.paintFocusRectangle = true;
            this.Invalidate();
            base.OnEnter(e);
        }

        protected override void OnLeave(EventArgs e)
        {
            this.paintFocusRectangle = false;
            this.Invalidate();
            base.OnLeave(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                //Prevent mouse clicked at labels from removing the Activex controls which may exist behind the label
                //Removing the Activex control will cause the history step in Simple Analysis to be lost
                this.Focus();
            }

            base.OnMouseDown(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // LabelClick is raised only by the Return key here, never by mouse clicks.
            if (e.KeyCode == Keys.Return && this.LabelClick != null)
            {
                this.LabelClick(this, e);
            }

            base.OnKeyDown(e);
        }

        /// <summary>
        /// Marking Return as an input key lets it reach OnKeyDown instead of being handled as a
        /// dialog key.
        /// </summary>
        protected override void OnPreviewKeyDown(PreviewKeyDownEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                e.IsInputKey = true;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            if (this.paintFocusRectangle)
            {
                ControlPaint.DrawFocusRectangle(e.Graphics, this.ClientRectangle);
            }
        }

        protected override void OnMouseHover(EventArgs e)
        {
            this.ForeColor = this.hoverColor;
            base.OnMouseHover(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            this.ForeColor = this.defaultColor;
            base.OnMouseLeave(e);
        }
    }
}
