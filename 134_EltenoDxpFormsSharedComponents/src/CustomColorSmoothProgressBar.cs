using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.SharedComponents
{
    /// <summary>A progress bar that is drawn smoothly.</summary>
    internal class CustomColorSmoothProgressBar : UserControl
    {
        private const Int32 DefaultLineThickness = 1;
        private Color barColor;
        private Color lineColor;
        private Int32 lineThickness;
        private Single stepLength;
        /// <summary>
        /// Windows Forms timers tick on the UI thread, so ticks and painting are never concurrent
        /// with each other.
        /// </summary>
        private readonly Timer AdvanceTimer;
        private readonly Stopwatch watch = new Stopwatch();
        private readonly Object lockObject;
        /// <summary>
        /// The advance timer period; Advance also uses it to turn elapsed time into a per-tick
        /// step.
        /// </summary>
        private const Int32 Interval = 100; // ms
        static readonly Color DefaultLineColor = ColorTranslator.FromHtml("#d1d4de");
        static readonly Color DefaultBarColor = ColorTranslator.FromHtml("#7288f9");

        /// <summary>
        /// Initializes a new instance of <see cref="CustomColorSmoothProgressBar" />.
        /// </summary>
        public CustomColorSmoothProgressBar()
        {
            lockObject = new Object();
            LineColor = DefaultLineColor;
            BarColor = DefaultBarColor;
            lineThickness = DefaultLineThickness;
            // These widths use the size at construction and are worked out again in OnSizeChanged.
            InteriorWidth = Width - 2 * lineThickness;
            InteriorHeight = Height - 2 * lineThickness;
            DoubleBuffered = true; //To minimize flickering
            // A negative position marks "not yet painted": the first paint draws only the empty
            // frame and sets it to 0, and the timer ignores ticks until then.
            CurrentPosition = -1; // To avoid drawing problems in detailbanner
            AdvanceTimer = new Timer();
            AdvanceTimer.Interval = Interval;
            AdvanceTimer.Tick += AdvanceTimerTick;
            // The advance timer runs from construction, so stepping starts as soon as a target and
            // a step length exist.
            AdvanceTimer.Start();
        }

        /// <summary>
        /// Gets or sets the color of the bar inside progress control.
        /// </summary>
        /// <value>The color of the bar.</value>
        internal Color BarColor
        {
            get { return barColor; }
            set
            {
                barColor = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the color of the line surrounding the bar and the background group.
        /// </summary>
        /// <value>The color of the frame.</value>
        internal Color LineColor
        {
            get { return lineColor; }
            set
            {
                lineColor = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the thickness of the frame surrounding the bar and the background group.
        /// </summary>
        /// <value>The thickness of the frame.</value>
        internal Int32 LineThickness
        {
            get { return lineThickness; }
            set
            {
                if (value < 0)
                {
                    // Zero is allowed and turns off the frame; only negative values are rejected.
                    throw new ArgumentOutOfRangeException("value", "Negative frame thickness is not allowed.");
                }
                lineThickness = value;
                Invalidate();
            }
        }

        // current position of progress bar
        protected Single CurrentPosition { get; set; }
        // next position where progress bar has to go
        protected Single NextEndPosition { get; set; }
        // width portion excluding line thickness
        protected Int32 InteriorWidth { get; set; }
        // height portion excluding line thickness
        protected Int32 InteriorHeight { get; set; }
        // progress ended
        protected Boolean ProgressEnded { get; set; }

        /// <summary>
        /// Raises the <see cref="Control.BackColorChanged" /> event.
        /// </summary>
        /// <param name="e">A <see cref="EventArgs" /> that contains the event data.</param>
        protected override void OnBackColorChanged(EventArgs e)
        {
            Invalidate();
            base.OnBackColorChanged(e);
        }

        /// <summary>
        /// Raises the <see cref="Control.SizeChanged" /> event.
        /// </summary>
        /// <param name="e">A <see cref="EventArgs" /> that contains the event data.</param>
        protected override void OnSizeChanged(EventArgs e)
        {
            // The interior leaves room for the frame on both sides: a 204 px wide control with a 2
            // px line has a 200 px interior.
            InteriorWidth = Width - 2 * lineThickness;
            InteriorHeight = Height - 2 * lineThickness;
            Invalidate();
            base.OnSizeChanged(e);
        }

        // start the progressbar animations
        internal virtual void StartProgress()
        {
            AdvanceTimer.Start();
        }

        /// <summary>
        /// Releases the resources used by the progress bar, including the advance timer.
        /// </summary>
        /// <param name="disposing">true to release managed resources as well.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                AdvanceTimer.Stop();
                AdvanceTimer.Tick -= AdvanceTimerTick;
                AdvanceTimer.Dispose();
            }
            base.Dispose(disposing);
        }

        // Reset the progressbar
        internal virtual void Reset()
        {
            // Going back to -1 makes the next paint redraw the empty frame, as on first display.
            CurrentPosition = -1;
            NextEndPosition = 0;
            Invalidate();
        }

        /// <summary>
        /// Set position between 0.0 and 1.0.
        /// </summary>
        /// <param name="nextEndPosition">bar end position between 0.0 and 1.0.</param>
        internal virtual void Advance(Single nextEndPosition)
        {
            // Targets above 1 are clamped to 1, while values below 0 are passed on unchanged.
            nextEndPosition = Math.Min(nextEndPosition, 1.0f);
            lock (lockObject)
            {
                // Start the watch
                if (!watch.IsRunning)
                {
                    watch.Start();
                    // On the first call the step equals the whole target, so the bar gets there on
                    // the next tick.
                    stepLength = nextEndPosition; // For smooth advance/retreat
                }
                else
                {
                    // Jumping to the previous target first means every earlier target is shown as
                    // reached before the new one starts.
                    CurrentPosition = NextEndPosition;
                    // How fast current position updates
                    const Single animationSpeed = 0.95f;
                    // The step grows with the last target and shrinks with the time since the
                    // watch started, since the watch is never restarted. Example: target 0.5 after
                    // 1000 ms gives 0.5 * 0.95 * 100 / 1000 = 0.0475 per tick.
                    stepLength = NextEndPosition * animationSpeed * Interval / watch.ElapsedMilliseconds;
                }
                NextEndPosition = nextEndPosition;
                Invalidate();
            }
        }

        // Animate position to desired value
        internal virtual void Set(Single currentPosition, Single nextEndPosition)
        {
            lock (lockObject)
            {
                // Until the first Advance starts the watch, calls here are ignored.
                if (watch.IsRunning)
                {
                    CurrentPosition = currentPosition;
                    NextEndPosition = nextEndPosition;
                    Invalidate();
                }
            }
        }

        // When progress end make sure that we 100% complete
        internal void EndProgress()
        {
            // EndProgress only fills the bar and leaves ProgressEnded as it was.
            CurrentPosition = 1;
            Invalidate();
        }

        /// <summary>Raises the <see cref="Control.Paint" /> event.</summary>
        /// <param name="e">A <see cref="PaintEventArgs" /> that contains the event data.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // The first paint draws only the background and frame, then sets the position to 0 so
            // the timer can start stepping.
            if (CurrentPosition < 0)
            {
                using (var blueBrush = new SolidBrush(BackColor))
                using (var blackPen = new Pen(LineColor, lineThickness))
                {
                    e.Graphics.FillRectangle(blueBrush, new RectangleF(lineThickness, lineThickness, InteriorWidth, InteriorHeight));
                    if (lineThickness > 0)
                    {
                        // A pen is centered on its path, so half the thickness is added as an
                        // offset to keep the frame inside the control.
                        e.Graphics.DrawRectangle(blackPen, new Rectangle(lineThickness / 2, lineThickness / 2, Width - lineThickness, Height - lineThickness));
                    }

                }
                CurrentPosition = 0;
                return;
            }

            // The filled width in pixels; position 0.25 on a 200 px interior fills 50 px.
            var x = CurrentPosition * InteriorWidth;
            using (var blueBrush = new SolidBrush(BackColor))
            using (var blackPen = new Pen(LineColor, lineThickness))
            {
                if (lineThickness > 0)
                {
                    e.Graphics.DrawRectangle(blackPen, new Rectangle(lineThickness / 2,
                                                                     lineThickness / 2,
                                                                     Width - lineThickness,
                                                                     Height - lineThickness));
                }

                e.Graphics.FillRectangle(blueBrush,
                                         new RectangleF(lineThickness,
                                                        lineThickness,
                                                        x - lineThickness,
                                                        InteriorHeight));
            }

            // for bar, fills from left to right in each steps
            using (Brush blueBrush = new SolidBrush(BarColor))
            {
                // The bar is drawn last so it covers the background fill started at the same left
                // edge.
                e.Graphics.FillRectangle(blueBrush,
                                         new RectangleF(lineThickness,
                                                        lineThickness,
                                                        x,
                                                        InteriorHeight));
            }
        }

        // Advance timer
        private void AdvanceTimerTick(object sender, EventArgs e)
        {
            // Nothing to advance before the first paint
            if (CurrentPosition < 0)
            {
                return;
            }
            lock (lockObject)
            {
                // step advance logic
                if (CurrentPosition < NextEndPosition)
                {
                    CurrentPosition += stepLength;

                    // Clamping to the target stops the last step from going past it.
                    if (CurrentPosition > NextEndPosition)
                    {
                        CurrentPosition = NextEndPosition;
                    }
                    Invalidate();
                }
            }
        }
    }
}
