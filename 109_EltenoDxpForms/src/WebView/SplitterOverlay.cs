/*
 * Shows a borderless, half-transparent, topmost form over the given bounds and draws a black bar
 * that follows a splitter drag. On load it captures the mouse. Each mouse move recomputes the bar
 * from the distance moved since the first move, snaps it to nearby offsets in the snap list,
 * clamps it to the lower and upper limits, and records the identifiers of the offsets it snapped
 * to. Releasing the mouse raises Changed and closes the form; Escape or losing capture closes it
 * without raising Changed. Afterwards callers read Displacement and SnapIdentifiers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.WebView
{
    /// <summary>
    /// <b>WARNING!</b> This class is intended for internal use by the Elteno platform
    /// only and will change or be removed. You should <em>never</em> use it in your
    /// code!
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class SplitterOverlay : Form
    {
        /// <summary>
        /// Identifiers of the offsets matched on the latest mouse move; this list is rebuilt on
        /// every move.
        /// </summary>
        private readonly List<int> currentSnapIndexList = new List<int>();
        private readonly bool isVertical;
        private readonly int lowerLimit;
        private readonly Rectangle originalRectangle;
        private readonly int originalValue;
        /// <summary>
        /// Parallel to snapList: entry i names offset i, so this list must have at least as many
        /// entries as snapList or the snapping loop throws.
        /// </summary>
        private readonly IList<int> snapIdentifiers;
        private readonly IList<int> snapList;
        private readonly int upperLimit;
        private Rectangle currentRectangle;
        private int currentValue;
        /// <summary>
        /// Set on the first mouse move rather than on mouse down; Point.Empty marks it as unset, so
        /// a first move at (0,0) leaves it unset.
        /// </summary>
        private Point mouseDownPoint;

        public SplitterOverlay(Rectangle bounds, Rectangle rectangle, bool isVertical, int lowerLimit, int upperLimit, IEnumerable<int> snapIdentifiers, IEnumerable<int> snapList)
        {
            this.originalRectangle = rectangle;
            this.isVertical = isVertical;
            // The tracked coordinate is the left edge for a vertical splitter and the top edge
            // otherwise.
            this.originalValue = isVertical ? rectangle.Left : rectangle.Top;
            this.currentValue = this.originalValue;
            this.lowerLimit = lowerLimit;
            this.upperLimit = upperLimit;
            this.snapIdentifiers = new List<int>(snapIdentifiers);
            this.snapList = new List<int>(snapList);

            this.Opacity = 0.5;
            this.FormBorderStyle = FormBorderStyle.None;
            this.ShowInTaskbar = false;
            this.BackColor = Color.White;
            // Making the white background the transparency key leaves only the painted bar
            // visible, at half opacity.
            this.TransparencyKey = this.BackColor;
            this.DoubleBuffered = true;
            this.TopMost = true;
            this.Size = bounds.Size;
            this.Location = bounds.Location;
            this.StartPosition = FormStartPosition.Manual;
        }

        public event EventHandler Changed;

        public int Displacement
        {
            // Example: original top 200, bar dragged to 230, gives 30; a negative value means the
            // bar moved left or up.
            get { return this.currentValue - this.originalValue; }
        }

        public int[] SnapIdentifiers
        {
            get { return this.currentSnapIndexList.ToArray(); }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyValue == (int)Keys.Escape)
            {
                this.End(cancel: true);
            }

            base.OnKeyDown(e);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            this.Capture = true;
            this.UpdateCursor();
        }

        protected override void OnMouseCaptureChanged(EventArgs e)
        {
            if (!Capture)
            {
                this.End(cancel: true);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            this.UpdateCursor();

            if (Control.MouseButtons != MouseButtons.Left)
            {
                this.End();
            }

            if (this.mouseDownPoint.IsEmpty)
            {
                this.mouseDownPoint = e.Location;
            }

            this.currentRectangle = this.originalRectangle;
            this.currentSnapIndexList.Clear();

            // Split value is set dependant of mouse movement
            int startValue = this.isVertical ? this.mouseDownPoint.X : this.mouseDownPoint.Y;
            int endValue = this.isVertical ? e.X : e.Y;

            // Example: startValue 100, offset 50, mouse at 145: |145 − 150| = 5 < 10, so endValue
            // becomes 150 and the offset's identifier is recorded. A later offset in range of the
            // updated value can override it and add its own identifier.
            for (int i = 0; i < this.snapList.Count; i++)
            {
                if (Math.Abs(endValue - (startValue + this.snapList[i])) < 10)
                {
                    endValue = startValue + this.snapList[i];
                    this.currentSnapIndexList.Add(this.snapIdentifiers[i]);
                }
            }

            // Ensure that min and max size is obeyed
            endValue = Math.Max(startValue - this.lowerLimit, endValue);
            endValue = Math.Min(startValue + this.upperLimit, endValue);

            this.currentValue = this.originalValue + endValue - startValue;

            if (this.isVertical)
            {
                // Keeps the bar at the same distance from the cursor as when the drag started.
                // Example: mouse started at X 105 on a bar at X 100 and is now at 150, so X
                // becomes 150 − 5 = 145.
                this.currentRectangle.X = endValue - (this.mouseDownPoint.X - this.originalRectangle.X);
            }
            else
            {
                this.currentRectangle.Y = endValue - (this.mouseDownPoint.Y - this.originalRectangle.Y);
            }

            Invalidate();

            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            this.End();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (!this.CanPaintDocumentModel())
            {
                return; // System.ArgumentOutOfRangeException accessing Document Model property while closing file
            }

            e.Graphics.FillRectangle(Brushes.Black, this.currentRectangle);

            base.OnPaint(e);
        }

        /// <summary>
        /// Raises Changed before closing, so handlers can still read Displacement and
        /// SnapIdentifiers from the live form; a cancel skips the event but still closes.
        /// </summary>
        private void End(bool cancel = false)
        {
            if (!cancel && this.Changed != null)
            {
                this.Changed(this, EventArgs.Empty);
            }

            Close();
        }

        private void UpdateCursor()
        {
            // Vertical splitters show the vertical-split cursor and horizontal ones the
            // horizontal-split cursor; this is reapplied on load and on every mouse move.
            Cursor = this.isVertical ? Cursors.VSplit : Cursors.HSplit;
        }
    }
}
