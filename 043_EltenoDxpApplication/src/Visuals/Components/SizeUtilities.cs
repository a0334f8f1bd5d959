/*
 * Converts marker sizes between relative values on a 0 to 100 scale, absolute size ranges and
 * track bar positions. A square-root curve gives small sizes more track bar steps.
 */
using Elteno.Dxp.Data;
using System;
using System.Drawing;

namespace Elteno.Dxp.Application.Visuals.Components
{
    internal static class SizeUtilities
    {
        private const float maxSize = 100f;

        /// <summary>
        /// Example: marker size 20 on a 400x300 panel gives a maximum of 20*300/100 = 60. The
        /// minimum is 3, or 15 with interval scale. Both ends are at least 3 and are rounded.
        /// </summary>
        public static Range CalculateSizeRange(float markerSize, SizeF panelSize, bool useIntervalScale)
        {
            const double ScaledRenderSizeMinimum = 3;

            double size = Math.Min(panelSize.Width, panelSize.Height);
            double maxValue = Math.Max((markerSize * size) / maxSize, ScaledRenderSizeMinimum);
            double minValue = ScaledRenderSizeMinimum;

            if (useIntervalScale)
            {
                minValue = Math.Max(maxValue / 4, ScaledRenderSizeMinimum);
            }

            return new Range(Math.Round(minValue), Math.Round(maxValue));
        }

        public static int RelativeSizeToTrackBarValue(double size, int minimum, int maximum)
        {
            // Example: size 25 on a 0 to 100 track bar gives 100*sqrt(0.25) = 50, and
            // TrackBarValueToRelativeSize turns 50 back into 25.
            return (int)Math.Round((maximum - minimum) * Math.Sqrt(size / maxSize) + minimum);
        }

        public static double TrackBarValueToRelativeSize(int minimum, int maximum, int value)
        {
            int range = maximum - minimum;
            return Math.Pow((double)(value - minimum) / range, 2) * maxSize;
        }

        public static int AbsoluteSizeToTrackBarValue(float size, int minimum, int maximum)
        {
            int rangeMinAndMax = maximum - minimum;
            // Example: with minimum 1, maximum 101 and size 26, the result is 100*sqrt(0.25)+1 =
            // 51, and TrackBarValueToAbsoluteSize maps 51 back to 26.
            return (int)Math.Round(rangeMinAndMax * Math.Sqrt((size - minimum) / rangeMinAndMax) + minimum);
        }

        public static float TrackBarValueToAbsoluteSize(int minimum, int maximum, int value)
        {
            int rangeMinAndMax = maximum - minimum;
            return ((float)Math.Pow((value - minimum) / (double)rangeMinAndMax, 2) * rangeMinAndMax) + minimum;
        }
    }
}
