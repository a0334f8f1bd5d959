using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.SharedComponents
{
    /// <summary>
    /// A custom color smooth progress bar control
    /// </summary>
    internal class CustomColorSmoothProgressBar : UserControl
    {
        /// <summary>
        /// The default colours apply unless a caller sets LineColor or BarColor.
        /// </summary>
        private static readonly Color DefaultLineColor = ColorTranslator.FromHtml("#d1d4de");
        private static readonly Color DefaultBarColor = ColorTranslator.FromHtml("#7288f9");
        private const int DefaultLineThickness = 1;

        private Color barColor;
        private Color lineColor;
        private int lineThickness;
        private float stepLength;
        private readonly Timer advanceTimer;
        /// <summary>
        /// Guards CurrentPosition, NextEndPosition and stepLength, which Advance/Set and the timer
        /// tick read and write together.
        /// </summary>
        private readonly object lockObject;
        /// <summary>
        /// Used both as the timer period and in the step-length calculation in Advance, so both
        /// depend on the same value.
        /// </summary>
        private const int Interval = 100;
        private readonly Stopwatch watch = new Stopwatch();

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomColorSmoothProgressBar"/> class.
        /// </summary>
        public CustomColorSmoothProgressBar()
        {
            lockObject = new object();
            LineColor = DefaultLineColor;
            BarColor = DefaultBarColor;
            lineThickness = DefaultLineThickness;
            // These values are computed from the control's default size at construction.
            // OnSizeChanged recomputes them.
            InteriorWidth = Width - (2 * lineThickness);
            InteriorHeight = Height - (2 * lineThickness);
            DoubleBuffered = true;
            // -1 makes the first paint draw the empty frame only. That paint then sets the
            // position to 0.
            CurrentPosition = -1;

            advanceTimer = new Timer();
            advanceTimer.Interval = Interval;
            advanceTimer.Tick += AdvanceTimerTick;
            // Ticks start right away, but they do nothing while CurrentPosition is below zero.
            advanceTimer.Start();
        }

        /// <summary>
        /// Gets or sets the color of the bar.
        /// </summary>
        /// <value>
        /// The color of the bar.
        /// </value>
        internal Color BarColor
        {
            get
            {
                return barColor;
            }
            set
            {
                barColor = value;

                // Repaint.
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the color of the line.
        /// </summary>
        /// <value>
        /// The color of the line.
        /// </value>
        internal Color LineColor
        {
            get
            {
                return lineColor;
            }
            set
            {
                lineColor = value;

                // Repaint.
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the line thickness. Zero means no line.
        /// </summary>
        /// <value>
        /// The line thickness.
        /// </value>
        internal int LineThickness
        {
            get
            {
                return lineThickness;
            }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("value", @"Negative frame thickness is not allowed.");
                }

                // Changing the thickness does not recompute InteriorWidth or InteriorHeight; that
                // only happens on the next resize.
                lineThickness = value;

                // Repaint.
                Invalidate();
            }
        }
        /// <summary>
        /// Gets or sets the current position. The value is between 0 and 1. Normally this value is set to 0 (or -1 initially.)
        /// You can add steps to the current position manually or by setting the NextEndPosition property.
        /// The implementaion here uses a timer to control the current position.
        /// </summary>
        /// <value>The current position.</value>
        protected float CurrentPosition { get; set; }

        /// <summary>
        /// Gets or sets the next end position. The timer moves the current position towards the next end position by the step length.
        /// </summary>
        /// <value>The next end position.</value>
        protected float NextEndPosition { get; set; }

        /// <summary>
        /// Gets or sets the width of the bar area.
        /// </summary>
        /// <value>The width of the bar area.</value>
        protected int InteriorWidth { get; set; }

        /// <summary>
        /// Gets or sets the height of the bar area.
        /// </summary>
        /// <value>The height of the bar area.</value>
        protected int InteriorHeight { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the progress bar has ended.
        /// </summary>
        protected bool ProgressEnded { get; set; }

        /// <summary>
        /// Repaints when the background color is changed.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected override void OnBackColorChanged(EventArgs e)
        {
            // Repaint.
            Invalidate();

            // Base implementation.
            base.OnBackColorChanged(e);
        }

        /// <summary>
        /// Handles the <see cref="E:SizeChanged"/> event.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected override void OnSizeChanged(EventArgs e)
        {
            // Adjust the interior to the control size.
            InteriorWidth = Width - (2 * lineThickness);
            InteriorHeight = Height - (2 * lineThickness);

            // Repaint.
            Invalidate();

            // Base implementation.
            base.OnSizeChanged(e);
        }

        /// <summary>
        /// Start progressing on the control.
        /// </summary>
        internal virtual void StartProgress()
        {
            // The timer is already started in the constructor, so starting it again has no further
            // effect.
            advanceTimer.Start();
        }

        /// <summary>
        /// Reset the control to its unchanged state.
        /// </summary>
        internal virtual void Reset()
        {
            // -1 makes the next paint draw an empty bar. The stopwatch keeps running, so step
            // timing in Advance continues from the earlier run.
            CurrentPosition = -1;
            NextEndPosition = 0;
            Invalidate();
        }

        /// <summary>
        /// Advances the control by the next end position. The movement of the control from the
        /// next end position is controlled by a timer.
        /// </summary>
        /// <param name="nextEndPosition">The next end position.</param>
        internal virtual void Advance(float nextEndPosition)
        {
            // Caps the target at 1. There is no lower bound, so a negative value is kept as is.
            nextEndPosition = Math.Min(nextEndPosition, 1);
            lock (lockObject)
            {
                if (!watch.IsRunning)
                {
                    // On the first call the bar jumps to the target in a single tick, because
                    // stepLength equals the whole target.
                    watch.Start();
                    stepLength = nextEndPosition;
                }
                else
                {
                    // The previous target is taken as reached, so any unfinished animation snaps
                    // forward.
                    CurrentPosition = NextEndPosition;
                    // The step is the per-tick share of the target rate, scaled by 0.95 so the
                    // animation slightly undershoots. For example, a target of 0.5 with 1000 ms
                    // elapsed gives 0.5*0.95*100/1000 = 0.0475 per 100 ms tick. Elapsed time is
                    // measured from the first Advance, not from the previous call.
                    stepLength = NextEndPosition * 0.95f * Interval / watch.ElapsedMilliseconds;
                }
                NextEndPosition = nextEndPosition;
                Invalidate();
            }
        }

        /// <summary>
        /// Sets the current progress position without a timer.
        /// </summary>
        /// <param name="currentPosition">The current position.</param>
        /// <param name="nextEndPosition">The next end position.</param>
        internal virtual void Set(float currentPosition, float nextEndPosition)
        {
            lock (lockObject)
            {
                // Set has no effect until Advance has been called at least once.
                if (watch.IsRunning)
                {
                    CurrentPosition = currentPosition;
                    NextEndPosition = nextEndPosition;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Forces the control to end progressing.
        /// </summary>
        internal void EndProgress()
        {
            // Only moves the position to full. ProgressEnded is not set here, and the stopwatch
            // keeps running.
            CurrentPosition = 1;
            Invalidate();
        }

        /// <summary>
        /// Paint the control.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            // While the position is negative, only the frame and background are drawn. The paint
            // then sets the position to 0, so later ticks and paints fill the bar.
            if (CurrentPosition < 0)
            {
                using (Brush interiorBrush = new SolidBrush(BackColor))
                {
                    using (Pen linePen = new Pen(LineColor, lineThickness))
                    {
                        // First fill the progress bar.
                        e.Graphics.FillRectangle(interiorBrush,
                                                 new RectangleF(lineThickness,
                                                                lineThickness,
                                                                InteriorWidth,
                                                                InteriorHeight));

                        // Now only see the border.
                        if (lineThickness > 0)
                        {
                            e.Graphics.DrawRectangle(linePen,
                                                     new Rectangle(
                                                         lineThickness / 2,
                                                         lineThickness / 2,
                                                         Width - lineThickness,
                                                         Height - lineThickness));
                        }
                    }
                }

                // Changing state inside OnPaint means the first paint after Reset always clears
                // the bar, whatever the target is.
                CurrentPosition = 0;
                return;
            }

            // Recalculate the current width of to the progress bar.
            float currentWidth = CurrentPosition * InteriorWidth;

            // Borders.
            using (Brush interiorBrush = new SolidBrush(BackColor))
            {
                using (Pen linePen = new Pen(LineColor, lineThickness))
                {
                    if (lineThickness > 0)
                    {
                        e.Graphics.DrawRectangle(linePen,
                                                 new Rectangle(
                                                     lineThickness / 2,
                                                     lineThickness / 2,
                                                     Width - lineThickness,
                                                     Height - lineThickness));
                    }
                }
                // Interior.
                e.Graphics.FillRectangle(interiorBrush, new RectangleF(lineThickness, lineThickness, currentWidth - lineThickness, InteriorHeight));
            }

            // Use a solid brush for the blocks.
            using (Brush blockBrush = new SolidBrush(BarColor))
            {
                e.Graphics.FillRectangle(blockBrush, new RectangleF(lineThickness, lineThickness, currentWidth, InteriorHeight));
            }
        }

        /// <summary>
        /// Handles the Tick event of the advanceTimer control.
        /// </summary>
        private void AdvanceTimerTick(object sender, EventArgs e)
        {
            if (CurrentPosition < 0)
            {
                return;
            }

            lock (lockObject)
            {
                // Increments stop exactly at the target, because an overshoot is clamped back to
                // it.
                if (CurrentPosition < NextEndPosition)
                {
                    CurrentPosition += stepLength;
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
