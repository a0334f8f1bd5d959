using System;
using System.Drawing;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.SharedComponents
{
    /// <summary>
    /// Provides a progress bar that can be divided to steps.
    /// </summary>
    internal class CustomColorStepProgressBar : UserControl
    {
        private const Int32 DefaultLineThickness = 1;
        private Color barColor;
        private Color lineColor;
        private Int32 lineThickness;
        private Int32 noOfSteps;
        private Single stepLength;
        static readonly Color DefaultLineColor = ColorTranslator.FromHtml("#d1d4de");
        static readonly Color DefaultBarColor = ColorTranslator.FromHtml("#7288f9");

        /// <summary>
        /// Initializes a new instance of <see cref="CustomColorStepProgressBar" />.
        /// </summary>
        public CustomColorStepProgressBar()
        {
            LineColor = DefaultLineColor;
            BarColor = DefaultBarColor;
            lineThickness = DefaultLineThickness;
            InteriorWidth = Width - 2 * lineThickness;
            InteriorHeight = Height - 2 * lineThickness;
            DoubleBuffered = true; //To minimize flickering
            CurrentPosition = 0;
            // Step -1 marks "not yet painted": the first paint draws only the empty frame and sets
            // the step to 0.
            CurrentStep = -1;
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
                    throw new ArgumentOutOfRangeException("value", "Negative frame thickness is not allowed.");
                }
                lineThickness = value;
                Invalidate();
            }
        }

        // current step to perform
        protected Int32 CurrentStep { get; set; }
        // current progress bar position based on step
        protected Single CurrentPosition { get; set; }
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
            InteriorWidth = Width - 2 * lineThickness;
            InteriorHeight = Height - 2 * lineThickness;
            // The step length is worked out again with the new width, so steps keep matching the
            // resized bar: 200 px and 100 steps give 2 px per step.
            stepLength = InteriorWidth / (Single)noOfSteps;
            // The filled width is scaled again to the new size from the current step.
            CurrentPosition = CurrentStep * stepLength;
            Invalidate();
            base.OnSizeChanged(e);
        }

        /// <summary>
        /// Gets or sets the no of steps.
        /// </summary>
        /// <value>
        /// The no of steps.
        /// </value>
        internal Int32 NoOfSteps
        {
            get { return noOfSteps; }
            set
            {
                noOfSteps = value;
                // This uses the InteriorWidth known at the time; when the width changes,
                // OnSizeChanged works the step length out again.
                stepLength = InteriorWidth / (Single)noOfSteps;
            }
        }

        // Reset progress bar to begining
        internal virtual void Reset()
        {
            CurrentPosition = 0;
            // Going back to -1 makes the next paint redraw the empty frame, as on first display.
            CurrentStep = -1;
            Invalidate();
        }

        // advance increment position
        internal void Advance()
        {
            // Each call moves exactly one step and is not capped at NoOfSteps, so extra calls go
            // past the interior width.
            if (CurrentStep < 0)
            {
                CurrentStep = 0;
            }
            CurrentStep++;
            CurrentPosition = CurrentStep * stepLength;
            Invalidate();
        }

        // Mark the progress as ended
        internal virtual void EndProgress()
        {
            ProgressEnded = true;
        }

        /// <summary>Raises the <see cref="Control.Paint" /> event.</summary>
        /// <param name="e">A <see cref="PaintEventArgs" /> that contains the event data.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // The first paint draws only the background and frame, then sets the step to 0.
            if (CurrentStep < 0)
            {
                using (Brush blueBrush = new SolidBrush(BackColor))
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
                CurrentStep = 0;
                return;
            }

            using (Brush blueBrush = new SolidBrush(BackColor))
            using (var blackPen = new Pen(LineColor, lineThickness))
            {
                if (lineThickness > 0)
                {
                    e.Graphics.DrawRectangle(blackPen, new Rectangle(lineThickness / 2, lineThickness / 2, Width - lineThickness, Height - lineThickness));
                }
                e.Graphics.FillRectangle(blueBrush, new RectangleF(lineThickness, lineThickness, CurrentPosition - lineThickness, InteriorHeight));
            }

            // for bar, fills from left to right in each steps
            using (Brush blueBrush = new SolidBrush(BarColor))
            {
                // The bar is drawn last so it covers the background fill; CurrentPosition is
                // already in pixels here.
                e.Graphics.FillRectangle(blueBrush, new RectangleF(lineThickness, lineThickness, CurrentPosition, InteriorHeight));
            }
        }
    }
}
