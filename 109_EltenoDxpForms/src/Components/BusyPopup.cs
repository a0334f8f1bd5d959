/*
 * A borderless, non-activating popup that fades in over the centre of an owner control and fades
 * back out, driven by a 50 ms timer. ShowPopup and HidePopup marshal to the UI thread, set the
 * shared showing/hiding flags and a start tick, then start the timer. OnTick derives opacity from
 * the elapsed time, recentres the popup and ends the fade by clearing the flags. OnPaint draws a
 * bordered gradient square with the busy animation, clipped to an optional clip owner, and brushes
 * are recreated lazily after a hide disposes them.
 */
using Elteno.Dxp.Internal.Diagnostics;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Components
{
	[DoNotUseOutsideAssembly]
	internal sealed class BusyPopup : Form
	{
		private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(BusyPopup));
		private const double FadeInTime = 0.3;
		private const double FadeOutTime = 0.2;
		private int startTick;
		private Timer timer;
		/// <summary>
		/// At most one of showing and hiding is true at a time; OnTick checks hiding first.
		/// </summary>
		private bool showing;
		private bool hiding;
		private readonly Control busyCenterOwner;
		private readonly Func<Control> busyClipOwnerAccessor;

		// Brushes.
		private Brush backgroundBrush;
		private Pen backgroundPen;
		private Brush busyBrush;

        private delegate void SafeShowPopupDelegate(int milliSeconds);

        private BusyPopup()
        {
        }

		/// <summary>
		/// Creates a new BusyPopup instance.
		/// </summary>
		/// <param name="busyCenterOwner">The control this busy popup belongs to, this controls center determines the popup location.</param>
		/// <param name="busyClipOwnerAccessor">Callback accessor for the control this busypopup should be clipped to. Can be null.</param>
		public BusyPopup(Control busyCenterOwner, Func<Control> busyClipOwnerAccessor)
		{
			Robustness.ValidateArgumentNotNull("busyCenterOwner", busyCenterOwner);
			this.busyCenterOwner = busyCenterOwner;
			this.busyClipOwnerAccessor = busyClipOwnerAccessor;

			SetStyle(ControlStyles.Selectable, false);
			AutoScaleMode = AutoScaleMode.None;
            FormBorderStyle = FormBorderStyle.None;
            ControlBox = false;
            ShowInTaskbar = false;
			StartPosition = FormStartPosition.Manual;
            AllowTransparency = true;
            // Pixels left in the magenta background become transparent, so areas excluded by the
            // owner clip in OnPaint are see-through.
            BackColor = Color.Magenta;
            TransparencyKey = Color.Magenta;
            Opacity = 0;
			DoubleBuffered = true;

            timer = new Timer();
            timer.Interval = 50;
            timer.Tick += OnTick;

            Font = FontGlobals.DefaultFont.ConvertToSystemDrawing();

			// Uses the form's default size here; each timer tick recentres after Size becomes
			// 48x48.
			UpdateLocation();
        }

		private void UpdateLocation()
		{
            Rectangle screenRect = busyCenterOwner.RectangleToScreen(busyCenterOwner.ClientRectangle);
            Location = new Point(screenRect.Left + (screenRect.Width - Width) / 2, screenRect.Top + (screenRect.Height - Height) / 2);
		}

		public void ShowPopup(int delayMilliseconds)
		{
			if(InvokeRequired)
			{
				TraceLogger.Trace(Logger, "ShowPopup requires invoke.");
				// The popup may be requested from a worker thread, but opacity, timer and
				// visibility must change on the UI thread.
				Invoke((SafeShowPopupDelegate)SafeShowPopup, new object[] { delayMilliseconds });
				return;
			}
			SafeShowPopup(delayMilliseconds);
		}

		private void SafeShowPopup(int delayMilliseconds)
		{
			// Dispose nulls the timer, so a request arriving after disposal is ignored.
			if(IsDisposed || timer == null)
			{
				return;
			}

			Invalidate();

			// An already shown or fading-in popup is left as is, but a popup that is fading out is
			// turned around and fades back in.
			if(Visible && !hiding)
			{
				return;
			}

            timer.Stop();

            double remainingFadeOutTime = FadeOutTime * Opacity;
			// The delay moves startTick into the future so elapsed time stays negative at first.
			// For example, delay 500 and Opacity 0 gives startTick = now + 500; a tick at now +
			// 650 yields 0.15 / 0.3 = opacity 0.5.
			startTick = Environment.TickCount - (int)(remainingFadeOutTime * 1000) + delayMilliseconds;

            showing = true;
			hiding = false;

			Visible = true;

			// Size must be set before CreateBrushes, which takes its gradient bounds from
			// ClientRectangle.
			Size = new Size(48,48);

			// Asynch show, and periodically update our position according to owner location
			timer.Start();

			CreateBrushes();
        }
		
		private void CreateBrushes()
		{
			DisposeBrushes();

			Rectangle bounds = ClientRectangle;
			// The shrink by one pixel keeps the right and bottom border lines inside the client
			// area.
			bounds.Width -= 1;
			bounds.Height -= 1;

            backgroundBrush = new LinearGradientBrush(bounds,
                            Color.FromArgb(0xFF, 0xFF, 0xFF),
                            Color.FromArgb(0xF3, 0xF3, 0xF3),
                            LinearGradientMode.Vertical);
			backgroundPen = new Pen(Color.FromArgb(0xCC, 0xCC, 0xCC));
            busyBrush = new SolidBrush(Color.FromArgb(0x99, 0x99, 0x99));
		}

		private void DisposeBrushes()
		{
			// All three brushes are created and disposed together, so backgroundBrush alone marks
			// whether they exist.
			if(backgroundBrush == null)
			{
				return;
			}

            backgroundBrush.Dispose();
			backgroundBrush = null;
            backgroundPen.Dispose();
            backgroundPen = null;
            busyBrush.Dispose();
            busyBrush = null;
		}

        public void HidePopup()
        {
            if (InvokeRequired)
            {
                Invoke((MethodInvoker)HidePopup);
                return;
            }

            if (!Visible || hiding)
            {
                return;
            }

            timer.Stop();

            // Backdating startTick lets the fade-out continue from the current opacity. At Opacity
            // 0.5, startTick = now - 100, so a tick 0 ms later computes 1 - 0.1 / 0.2 = 0.5.
            double remainingFadeInTime = FadeOutTime * (1 - Opacity);
            startTick = Environment.TickCount - (int)(remainingFadeInTime * 1000);

            showing = false;
            hiding = true;

            // Asynch hide
            timer.Start();
        }

        /// <summary>
        /// The popup appears without taking focus from the owner form.
        /// </summary>
        protected override bool ShowWithoutActivation
        {
            get
            {
                return true;
            }
        }

        private void OnTick(object sender, EventArgs e)
		{
			UpdateLocation();

			Invalidate();

			double elapsedTime = (Environment.TickCount - startTick) / 1000.0;

			if (hiding)
			{
				// Reaching exactly 0 ends the hide, hides the form and frees the brushes until the
				// next show or paint.
				Opacity = Math.Max(0, 1 - elapsedTime / FadeOutTime);
				if (Opacity == 0)
				{
					// Done hiding
                    timer.Stop();
					Visible = false;
					hiding = false;
					DisposeBrushes();
				}
			}
			else if (showing)
			{
				Opacity = Math.Min(1, elapsedTime / FadeInTime);
				if (Opacity == 1) 
				{
					// Done showing
					showing = false;
				}
			}
		}

        protected override void OnPaint(PaintEventArgs e)
        {
			if(!this.CanPaintDocumentModel())
			{
				return;
			}

			// Draw backdrop and border.
			Rectangle rect = ClientRectangle;
			rect.Width -= 1;
			rect.Height -= 1;

			// Brushes are disposed after a hide, so a repaint before the next show recreates them.
			if(backgroundBrush == null)
			{
				CreateBrushes();
			}

			// Clip to owner (if any).
			Control owner = busyClipOwnerAccessor != null ? busyClipOwnerAccessor() : null;
			if(owner != null)
			{
				Rectangle ownerScreen = owner.RectangleToScreen(owner.ClientRectangle);
				// The clip is the overlap of both client areas in screen coordinates, converted
				// back to popup client coordinates.
				ownerScreen.Intersect(RectangleToScreen(ClientRectangle));
				e.Graphics.SetClip(RectangleToClient(ownerScreen));
			}

            e.Graphics.FillRectangle(backgroundBrush, rect);
            e.Graphics.DrawRectangle(backgroundPen, rect);

			e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
			// With the 48x48 size the animation gets a 29x29 area inset 9 pixels from the border.
			BusyAnimation.PaintForeground(e.Graphics, Rectangle.Inflate(rect, -9, -9));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeBrushes();

                if (timer != null)
                {
                    timer.Dispose();
                    timer = null;
                }
            }
            base.Dispose(disposing);
        }
    }
}
