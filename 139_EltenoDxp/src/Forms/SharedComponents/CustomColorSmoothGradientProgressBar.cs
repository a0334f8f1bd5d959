using System.Drawing;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.SharedComponents
{
    /// <summary>
    /// A custom color smooth gradient progress bar control
    /// </summary>
    internal class CustomColorSmoothGradientProgressBar : CustomColorSmoothProgressBar
    {
        /// <summary>
        /// This is the Windows Forms Timer, so Tick runs on the UI thread and needs no lock against
        /// painting.
        /// </summary>
        private readonly Timer marqueeTimer;
        /// <summary>
        /// -1 marks "not started". The first paint sets it to 0 and starts both timers.
        /// </summary>
        private float position = -1;
        private Bitmap gradientImage;
        private int caretWidth;
        private float currentPositionInPixels;

        public CustomColorSmoothGradientProgressBar()
        {
            // A 1x1 placeholder means painting before GradientImage is set still has a bitmap to
            // draw.
            gradientImage = new Bitmap(1, 1);
            marqueeTimer = new Timer();
            // 20 ms gives about 50 animation steps per second, separate from the base class's 100
            // ms advance timer.
            marqueeTimer.Interval = 20;
            marqueeTimer.Tick += MarqueeTimerTick;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the speed of the bar should remain constant.
        /// </summary>
        /// <value>
        /// True if speed is constant.
        /// </value>
        public bool ConstantSpeed { get; set; } = true;

        /// <summary>
        /// Gets or sets the gradient image.
        /// </summary>
        /// <value>
        /// The gradient image.
        /// </value>
        public Bitmap GradientImage
        {
            get
            {
                return gradientImage;
            }
            set
            {
                // If the gradient image will be greater than the height of the progress bar, resize.
                if (value.Height > InteriorHeight)
                {
                    // Clone the bitmap.
                    var clone = new Rectangle(new Point(0, 0), value.Size);
                    // The clone is disposed once it has been scaled. The bitmap assigned to
                    // gradientImage is a new, independent copy.
                    using (var clonedBitmap = value.Clone(clone, value.PixelFormat))
                    {
                        // Resize the cloned image.
                        gradientImage = new Bitmap(clonedBitmap, new Size(clonedBitmap.Width, InteriorHeight));
                    }
                }
                else
                {
                    // Keeps a reference to the caller's bitmap, so it must not be disposed while
                    // this control uses it.
                    gradientImage = value;
                }

                // Keep the caret width.
                caretWidth = gradientImage.Width;
            }
        }

        /// <summary>
        /// Paint the bar.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            // Invoke the base class.
            base.OnPaint(e);

            // Return if the progress has ended.
            if (ProgressEnded)
            {
                return;
            }

            // Initialize the position once.
            if (position < 0)
            {
                position = 0;
                StartProgress();
                // The first frame only starts the animation; the caret is not drawn yet.
                return;
            }

            // Wait for the bar to expand beyond the caret width before
            // attempting to draw the image.
            if (currentPositionInPixels < caretWidth)
            {
                // Until the filled width is at least one caret long, the caret has no room to
                // move.
                return;
            }

            // Draw the image.
            e.Graphics.DrawImage(GradientImage, new PointF(position, LineThickness));
        }

        /// <summary>
        /// Start progressing on the control.
        /// </summary>
        internal override void StartProgress()
        {
            marqueeTimer.Start();
            base.StartProgress();
        }

        /// <summary>
        /// Reset the control to its unchanged state.
        /// </summary>
        internal override void Reset()
        {
            // Clears the filled width so the caret is hidden again until the bar grows. The
            // marquee position itself is kept.
            currentPositionInPixels = 0;
            base.Reset();
        }

        /// <summary>
        /// Handle the tick of the marquee effect.
        /// </summary>
        private void MarqueeTimerTick(object sender, System.EventArgs e)
        {
            // Each tick moves the caret and invalidates both its old and new rectangles.
            PerformStep();
        }

        /// <summary>
        /// Perform one step in the animation
        /// </summary>
        private void PerformStep()
        {
            // Clear the image.
            this.Invalidate(new Rectangle((int)position, LineThickness, caretWidth, InteriorHeight));

            // Get the size of the bar in pixels.
            currentPositionInPixels = CurrentPosition * InteriorWidth;

            // Set a step length.
            float stepLength = 1;
            if (ConstantSpeed == false)
            {
                // The caret moves faster as the bar fills. For example, a 200 px fill with a 20 px
                // caret gives 2.5 px per tick. A caretWidth of 0 makes this infinite.
                stepLength = currentPositionInPixels / caretWidth / 4;
            }

            // Move the image.
            position = position + stepLength;

            // Check for end of control.
            if (position >= currentPositionInPixels - caretWidth)
            {
                position = 0;
            }

            // Paint the image.
            this.Invalidate(new Rectangle((int)position, LineThickness, caretWidth, InteriorHeight));
        }
    }
}
