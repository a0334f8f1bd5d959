using System;
using System.Drawing;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.SharedComponents
{
    /// <summary>
    /// A custom color step progress bar control
    /// </summary>
    internal class CustomColorStepProgressBar : UserControl
    {
        static private readonly Color DefaultLineColor = ColorTranslator.FromHtml("#d1d4de");
        static private readonly Color DefaultBarColor = ColorTranslator.FromHtml("#7288f9");
        private const int DefaultLineThickness = 1;

        private Color barColor;
        private Color lineColor;
        private int lineThickness;

        private int noOfSteps;
        private float stepLength;

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomColorStepProgressBar"/> class.
        /// </summary>
        public CustomColorStepProgressBar()
        {
            LineColor = DefaultLineColor;
            BarColor = DefaultBarColor;
            lineThickness = DefaultLineThickness;
            // Computed from the default size. noOfSteps is 0 at this point, so stepLength stays 0
            // until NoOfSteps or a resize sets it.
            InteriorWidth = Width - (2 * lineThickness);
            
            InteriorHeight = Height - (2 * lineThickness);
            
            DoubleBuffered = true;
            CurrentPosition = 0;
            // -1 makes the first paint draw an empty frame and then set the step to 0. Advance
            // also increments the step, so the first Advance after the initial paint lands on step
            // 1.
            CurrentStep = -1;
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

                lineThickness = value;

                // Repaint.
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the current step.
        /// </summary>
        /// <value>The current step.</value>
        protected int CurrentStep { get; set; }

        /// <summary>
        /// Gets or sets the current position. Normally should be multiples of stepLength.
        /// </summary>
        /// <value>The current position.</value>
        protected float CurrentPosition { get; set; }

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
            // If noOfSteps is 0, dividing by it gives infinity or NaN rather than an exception,
            // because the division is done in float.
            stepLength = InteriorWidth / (float)noOfSteps;
            // The position is rescaled so the same step keeps its share of the new width.
            CurrentPosition = CurrentStep * stepLength;

            // Repaint.
            Invalidate();

            // Base implementation.
            base.OnSizeChanged(e);
        }

        #region Custom methods and properties

        internal int NoOfSteps
        {
            get
            {
                return noOfSteps;
            }

            set
            {
                noOfSteps = value;

                // Recalculate the step length.
                stepLength = InteriorWidth / (float)noOfSteps;
            }
        }

        /// <summary>
        /// Reset the control to its unchanged state.
        /// </summary>
        internal virtual void Reset()
        {
            CurrentPosition = 0;
            // -1 makes the next paint clear the bar, as on construction.
            CurrentStep = -1;
            Invalidate();
        }

        /// <summary>
        /// Advances the control by one step.
        /// </summary>
        internal void Advance()
        {
            // There is no upper bound. Advancing past NoOfSteps draws beyond the interior width.
            if (CurrentStep < 0)
            {
                CurrentStep = 0;
            }

            CurrentStep++;
            CurrentPosition = CurrentStep * stepLength;
            Invalidate();
        }

        /// <summary>
        /// Forces the control to end progressing.
        /// May be overridden by subclasses to provide progress-completed animation.
        /// </summary>
        internal virtual void EndProgress()
        {
            // Only sets the flag. This class never reads it; subclasses can act on it.
            ProgressEnded = true;
        }

        #endregion

        /// <summary>
        /// Paint the control.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (CurrentStep < 0)
            {
                using (Brush interiorBrush = new SolidBrush(BackColor))
                {
                    using (Pen linePen = new Pen(LineColor, lineThickness))
                    {
                        // First fill the progress bar.
                        e.Graphics.FillRectangle(interiorBrush, new RectangleF(lineThickness, lineThickness, InteriorWidth, InteriorHeight));

                        // Now only see the border.
                        if (lineThickness > 0)
                        {
                            e.Graphics.DrawRectangle(linePen,
                                                    new Rectangle(lineThickness / 2, lineThickness / 2, Width - lineThickness, Height - lineThickness));
                        }
                    }
                }
                // Changing state during paint means the step counter is 0 after the first paint
                // following a reset.
                CurrentStep = 0;
                return;
            }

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
                e.Graphics.FillRectangle(interiorBrush, new RectangleF(lineThickness, lineThickness, CurrentPosition - lineThickness, InteriorHeight));
            }

            // Use a solid brush for the blocks.
            using (Brush blockBrush = new SolidBrush(BarColor))
            {
                e.Graphics.FillRectangle(blockBrush, new RectangleF(lineThickness, lineThickness, CurrentPosition, InteriorHeight));
            }
        }
    }
}
