using System;
using System.Drawing;
using Elteno.Dxp.Forms.SharedComponents;
using Xunit;

namespace Elteno.Dxp.Forms.SharedComponents.Tests
{
    /// <summary>
    /// The progress bars of the splash and installer forms: how far they fill and what they accept.
    /// </summary>
    public class ProgressBarTests
    {
        [Fact]
        public void StepProgressBarFillsOneStepPerAdvance()
        {
            using (var bar = new CustomColorStepProgressBar { Size = new Size(104, 20), LineThickness = 2, BackColor = Color.White })
            {
                // 100 px interior in four steps of 25 px.
                bar.NoOfSteps = 4;
                using (var image = new Bitmap(104, 20))
                {
                    // The first paint draws the empty frame only.
                    bar.DrawToBitmap(image, new Rectangle(0, 0, 104, 20));
                    bar.Advance();
                    bar.Advance();
                    bar.DrawToBitmap(image, new Rectangle(0, 0, 104, 20));

                    Assert.Equal(bar.BarColor.ToArgb(), image.GetPixel(2 + 48, 10).ToArgb());
                    Assert.Equal(Color.White.ToArgb(), image.GetPixel(2 + 52, 10).ToArgb());
                    Assert.Equal(bar.LineColor.ToArgb(), image.GetPixel(0, 10).ToArgb());
                }
            }
        }

        [Fact]
        public void SmoothProgressBarClampsTargetsAndRejectsNegativeFrames()
        {
            using (var bar = new InspectableSmoothProgressBar())
            {
                bar.Advance(3.0f);
                Assert.Equal(1.0f, bar.Target);

                // Set is ignored until the first Advance; after it, it moves the bar directly.
                bar.Set(0.25f, 0.75f);
                Assert.Equal(0.25f, bar.Position);
                Assert.Equal(0.75f, bar.Target);

                bar.Reset();
                Assert.Equal(-1f, bar.Position);

                Assert.Throws<ArgumentOutOfRangeException>(() => bar.LineThickness = -1);
                bar.LineThickness = 0;
            }

            using (var unstarted = new InspectableSmoothProgressBar())
            {
                unstarted.Set(0.5f, 0.5f);
                Assert.Equal(0f, unstarted.Target);
            }
        }

        private sealed class InspectableSmoothProgressBar : CustomColorSmoothProgressBar
        {
            public float Position => CurrentPosition;

            public float Target => NextEndPosition;
        }
    }
}
