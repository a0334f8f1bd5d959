using System;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals
{
    [DoNotUseOutsideAssembly]
    internal sealed class DragImage : IDisposable
    {
        /// <summary>
        /// The x offset from the mouse cursor.
        /// </summary>
        private readonly int x;

        /// <summary>
        /// The y offset from the mouse cursor.
        /// </summary>
        private readonly int y;

        /// <summary>
        /// The current drag image instance.
        /// </summary>
        private static DragImage SingletonInstance;

        /// <summary>
        /// The drag form.
        /// </summary>
        private DragForm dragForm;

        /// <summary>
        /// The timer used when positioning the drag form.
        /// </summary>
        private Timer dragTimer;

        /// <summary>
        /// The selected opacity value.
        /// </summary>
        private double opacity;

        /// <summary>
        /// Initializes a new instance of the <see cref="DragImage"/> class.
        /// </summary>
        /// <param name="control">The control initiating the drag.</param>
        /// <param name="image">The drag image.</param>
        /// <param name="offsetX">The x offset from the mouse cursor.</param>
        /// <param name="offsetY">The y offset from the mouse cursor.</param>
        /// <param name="opacity">The opacity of the drag image encoded as a double value between 0.0 and 1.0.</param>
        /// <param name="transparencyKey">The color to use as transparent or null if no transparent color should be used.</param>
        private DragImage(Control control, Image image, int offsetX, int offsetY, double opacity, Color? transparencyKey)
        {
            // With no image, nothing is created: no form, no timer and no shared reference, and
            // Dispose then has nothing to release.
            if (image == null)
            {
                return;
            }

            x = offsetX;
            y = offsetY;
            this.opacity = opacity;

            dragForm = new DragForm(image);
            dragForm.StartPosition = FormStartPosition.Manual;
            // Starts fully transparent so the form never flashes at a stale location; the first
            // timer tick, after positioning, raises it to the chosen opacity.
            dragForm.Opacity = 0.0d;
            if (transparencyKey != null)
            {
                dragForm.AllowTransparency = true;
                dragForm.TransparencyKey = transparencyKey.Value;
            }

            // Positions the form before it is first shown so its initial location already follows
            // the pointer.
            PositionDragForm();

            dragTimer = new Timer();
            dragTimer.Tick += OnTick;
            dragTimer.Interval = 10; // Update 100 times per second
            dragTimer.Start();

            // A later drag image replaces this reference without disposing the earlier one; each
            // caller still owns and must dispose its own instance.
            SingletonInstance = this;

            using (new DeactivationBlocker(control))
            {
                dragForm.Show();
            }
        }

        /// <summary>
        /// Initializes a drag operation by creating a drag image.
        /// </summary>
        /// <param name="control">The control initiating the drag.</param>
        /// <param name="image">The drag image.</param>
        /// <param name="offsetX">The x offset from the mouse cursor.</param>
        /// <param name="offsetY">The y offset from the mouse cursor.</param>
        /// <param name="opacity">The opacity of the drag image encoded as a double value between 0.0 and 1.0.</param>
        /// <param name="transparencyKey">The color to use as transparent or null if no transparent color should be used.</param>
        /// <returns>The created drag image.</returns>
        public static IDisposable InitDrag(Control control, Image image, int offsetX, int offsetY, double opacity, Color? transparencyKey)
        {
            // The caller must dispose the returned object when the drag ends; that stops the timer
            // and removes the form.
            return new DragImage(control, image, offsetX, offsetY, opacity, transparencyKey);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Clears the shared reference only if it still points to this instance, so
                // disposing an older drag image cannot clear a newer one.
                if (SingletonInstance == this)
                {
                    SingletonInstance = null;
                }

                // The timer is stopped before the form is released, because OnTick reads dragForm
                // without a null check and must not fire once it is gone.
                if (dragTimer != null)
                {
                    dragTimer.Stop();
                    dragTimer.Dispose();
                    dragTimer = null;
                }
                if (dragForm != null)
                {
                    // Hidden first so the image leaves the screen before its resources are
                    // released.
                    dragForm.Hide();
#pragma warning disable CA2000 // Dispose objects before losing scope
                    dragForm.Dispose();
                    dragForm = null;
#pragma warning restore CA2000 // Dispose objects before losing scope
                }
            }
        }

        private void OnTick(object obj, EventArgs e)
        {
            // Draw it as visible only when we have moved it to the correct position
            if (dragForm.Opacity < 0.01)
            {
                // Runs on every tick while the chosen opacity is below 0.01, which leaves the form
                // effectively invisible.
                dragForm.Opacity = opacity;
            }

            PositionDragForm();
        }

        private void PositionDragForm()
        {
            if (dragForm != null)
            {
                Point mousePos = Control.MousePosition;
                // Offsets are subtracted from the pointer, e.g. pointer (500, 300) with offsets
                // (10, 20) puts the form's top-left at (490, 280).
                mousePos.X -= x;
                mousePos.Y -= y;
                dragForm.Location = mousePos;
                // Keeps the image above other windows of the application while the drag moves
                // across them.
                dragForm.BringToFront();
            }
        }

        private sealed class DragForm : Form
        {
            private readonly Image image;

            /// <summary>
            /// Initializes a new instance of the <see cref="DragForm"/> class
            /// </summary>
            /// <param name="image">The image to display in the drag form.</param>
            internal DragForm(Image image) : this()
            {
                this.image = image;
                Size size = image.Size;
                Size = size;
                // Locking minimum and maximum to the image size keeps the form exactly as large as
                // the picture.
                MaximumSize = size;
                MinimumSize = size;
            }

            private DragForm()
            {
                FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
                ShowInTaskbar = false;
                DoubleBuffered = true;
                BackColor = Color.White;
                // By default white pixels of the image show through; a transparencyKey passed to
                // DragImage replaces this key.
                TransparencyKey = BackColor;
            }

            protected override bool ShowWithoutActivation
            {
                get
                {
                    return true;
                }
            }

            protected override void OnPaint(PaintEventArgs ea)
            {
                if (!ControlExtensions.CanPaintDocumentModel(this))
                {
                    return;
                }

                ea.Graphics.DrawImage(image, 0, 0, image.Width, image.Height);
            }

            protected override void WndProc(ref Message msg)
            {
                // We prevent the form from activating when clicked on
                if (msg.Msg == 0x84 /* WM_NCHITTEST */)
                {
                    // Reports the whole window as transparent to hit testing, so mouse input goes
                    // to whatever lies beneath the drag image.
                    msg.Result = new IntPtr(-1); // HTTRANSPARENT
                }
                else
                {
                    base.WndProc(ref msg);
                }
            }
        }
    }
}
