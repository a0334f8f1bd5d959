using System;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms
{
    /// <summary>
    /// A form whose painting can be turned off while a long operation runs (see
    /// FormsProgressService). Calls nest: painting resumes when every DisablePaint has been
    /// matched by an EnablePaint. Subclasses may show a snapshot of their content meanwhile.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class SnapshotableForm : Form
    {
        private int disablePaintCount;

        /// <summary>
        /// Gets whether painting is currently turned off.
        /// </summary>
        protected bool IsPaintDisabled => disablePaintCount > 0;

        /// <summary>
        /// Turns painting off. The first call runs OnBeforeDisablePaint and suspends layout.
        /// </summary>
        public void DisablePaint()
        {
            if (disablePaintCount++ == 0)
            {
                OnBeforeDisablePaint();
                SuspendLayout();
            }
        }

        /// <summary>
        /// Turns painting back on when it matches the first DisablePaint: runs
        /// OnBeforeEnablePaint, resumes layout and repaints the form and its children.
        /// </summary>
        public void EnablePaint()
        {
            if (disablePaintCount == 0)
            {
                return;
            }
            if (--disablePaintCount == 0)
            {
                OnBeforeEnablePaint();
                ResumeLayout(true);
                if (!IsDisposed)
                {
                    Invalidate(true);
                }
            }
        }

        /// <summary>
        /// Called just before painting is turned off.
        /// </summary>
        protected virtual void OnBeforeDisablePaint()
        {
        }

        /// <summary>
        /// Called just before painting is turned back on.
        /// </summary>
        protected virtual void OnBeforeEnablePaint()
        {
        }

        /// <inheritdoc />
        protected override void OnPaint(PaintEventArgs e)
        {
            if (IsPaintDisabled && BackgroundImage != null)
            {
                return;
            }
            base.OnPaint(e);
        }

        /// <summary>
        /// Draws the control behind the given window handle into a new bitmap of the given size.
        /// Returns null when the handle names no control of this process or the size is empty.
        /// </summary>
        protected static Bitmap TakeSnapshot(IntPtr handle, Size size)
        {
            Control control = Control.FromHandle(handle);
            if (control == null || size.Width <= 0 || size.Height <= 0)
            {
                return null;
            }
            Bitmap bitmap = new Bitmap(size.Width, size.Height);
            control.DrawToBitmap(bitmap, new Rectangle(Point.Empty, size));
            return bitmap;
        }
    }
}
