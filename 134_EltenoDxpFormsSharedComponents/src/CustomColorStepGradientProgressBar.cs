using System;
using System.Drawing;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.SharedComponents
{
    /// <summary>
    /// A progress bar that shows a gradient image on every iteration. Used to display a moving gradient effect.
    /// </summary>
    internal class CustomColorStepGradientProgressBar : CustomColorStepProgressBar
    {
        //Timer to update the gradient image position
        private readonly Timer _marqueeTimer;
        //Gradient image to use in the progress bar
        private Bitmap _gradientImage;
        // current gradient image caret position to move in clockwise direction
        private Single _position = -1;
        // width of caret (of gradient image)
        private Int32 _caretWidth;
        // gets/sets constant speed for caret
        public Boolean ConstantSpeed { get; set; } = true;

        /// <summary>
        /// Initializes a new instance of <see cref="CustomColorStepGradientProgressBar" />.
        /// </summary>
        public CustomColorStepGradientProgressBar()
        {
            // A 1x1 placeholder keeps DrawImage from failing before a real image is assigned; with
            // it, _caretWidth stays 0 until GradientImage is set.
            _gradientImage = new Bitmap(1, 1);
            // Starting at step 1 skips the base class's empty first paint, so the first paint here
            // sets _position and starts the marquee.
            CurrentStep = 1;
            NoOfSteps = 100;
            CurrentPosition = 0;
            _marqueeTimer = new Timer();
            _marqueeTimer.Interval = 20;
            _marqueeTimer.Tick += MarqueeTimerTick;
        }

        /// <summary>
        /// This is the Bitmap Image used for painting the gradient sweep taking 1 parameter a Bitmap Image
        /// </summary>
        public Bitmap GradientImage
        {
            get { return _gradientImage; }
            set
            {
                // Images taller than the interior are squeezed to InteriorHeight so the sweep
                // never paints over the frame; the width is kept.
                if (value.Height > InteriorHeight)
                {
                    var rectPart = new Rectangle(new Point(0, 0), value.Size);

                    using (var tempBitmapImage = value.Clone(rectPart, value.PixelFormat))
                    {
                        _gradientImage = new Bitmap(tempBitmapImage, new Size(tempBitmapImage.Width, InteriorHeight));
                    }
                }
                else
                {
                    _gradientImage = value;
                }
                // The caret width always follows the stored image, so it must be set after either
                // branch.
                _caretWidth = _gradientImage.Width;
            }
        }

        /// <summary>
        /// Raises the <see cref="Control.Paint" /> event.
        /// </summary>
        /// <param name="e">A <see cref="PaintEventArgs" /> that contains the event data.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // When progress ends, we dont have to draw the bars again
            if (ProgressEnded)
            {
                return;
            }

            //Paint the gradient image on each iteration here
            if (_position < 0)  //Check if loaded for the first time
            {
                _position = 0;
                StartProgress();
                return;
            }

            // start building the marquee only if it crosses the caret width
            if (CurrentPosition < _caretWidth)
            {
                return;
            }

            //Otherwise draw the gradient image
            e.Graphics.DrawImage(GradientImage, new PointF(_position, LineThickness));
        }

        /// <summary>
        /// Start the process of setting the progress bar step by step.
        /// </summary>
        public void StartProgress()
        {
            _marqueeTimer.Start();
        }

        /// <summary>
        /// Stop the progress bar marquee
        /// </summary>
        internal override void EndProgress()
        {
            // Only the marquee is stopped here; ProgressEnded is not set, so painting still draws
            // the caret where it stopped.
            _marqueeTimer.Stop();
            Invalidate();
        }

        /// <summary>
        /// Resets the progress bar marquee and no of steps
        /// </summary>
        internal override void Reset()
        {
            // The timer is stopped before the base reset so no tick moves the caret against a
            // cleared fill.
            _marqueeTimer.Stop();
            base.Reset();
        }

        // timer tick event to update the gradient image position
        private void MarqueeTimerTick(object sender, EventArgs e)
        {
            PerformStep();
        }

        /// <summary>
        /// Releases the resources used by the progress bar, including the marquee timer.
        /// </summary>
        /// <param name="disposing">true to release managed resources as well.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _marqueeTimer.Stop();
                _marqueeTimer.Tick -= MarqueeTimerTick;
                _marqueeTimer.Dispose();
            }
            base.Dispose(disposing);
        }

        // This is basically an update event
        private void PerformStep()
        {
            // The old caret area is invalidated before moving, so the previous image is erased,
            // and the new area is invalidated after moving.
            Invalidate(new Rectangle((int) _position, LineThickness, _caretWidth, InteriorHeight));

            float constantSpeed = 1;
            if (!ConstantSpeed)
            {
                // compute caret speed based on position
                constantSpeed = (CurrentPosition / _caretWidth) / 4;
            }

            // move the caret here
            _position += constantSpeed;

            // if caret crosses the position, return to 0
            if (_position >= CurrentPosition - _caretWidth)
            {
                _position = 0;
            }

            // update the location of caret
            Invalidate(new Rectangle((int) _position, LineThickness, _caretWidth, InteriorHeight));
        }
    }
}
