using System.Collections.Generic;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Visuals.ConditionalColoring
{
	/// <summary>
	/// Creates a color from a list of color break points.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class GradientColorMapper
	{
		private readonly bool solidMode;

		private readonly ColorInfo[] colors;

		private readonly double[] values;

		private readonly TwoPointGradient twoPointGradient;

		/// <summary>
		/// Break points are expected in ascending value order; the segment search and the
		/// last-point checks rely on it.
		/// </summary>
		public GradientColorMapper(IList<Pair<ColorInfo, double>> orderedBreakPoints, bool useSolidScale)
		{
			solidMode = useSolidScale;

			var nEntries = orderedBreakPoints.Count;

			// With exactly two break points and gamma-corrected interpolation off, a precomputed
			// linear gradient is used and the arrays stay null.
			if(nEntries == 2 && !FeatureToggles.GammaCorrectColorInterpolation)
			{
				twoPointGradient = new TwoPointGradient(orderedBreakPoints[0].First, orderedBreakPoints[1].First, orderedBreakPoints[0].Second,
					orderedBreakPoints[1].Second);

				colors = null;
				values = null;
				return;
			}

			if(nEntries == 1)
			{
				var singleBreakColor = orderedBreakPoints[0].First;
				var singleBreakValue = orderedBreakPoints[0].Second;

				if(solidMode)
				{
					// Three copies in solid mode so the last-point branch can read colors[Length -
					// 3] without going out of range.
					colors = new[] { singleBreakColor, singleBreakColor, singleBreakColor };
					values = new[] { singleBreakValue, singleBreakValue, singleBreakValue };
				}
				else
				{
					colors = new[] { singleBreakColor, singleBreakColor };
					values = new[] { singleBreakValue, singleBreakValue };
				}
				return;
			}

			// One extra slot repeats the last break point, so the lookups at i + 1 and Length - 3
			// stay in range; for three points the arrays hold four entries.
			colors = new ColorInfo[nEntries + 1];
			values = new double[nEntries + 1];

			var index = 0;
			foreach(var breakPoint in orderedBreakPoints)
			{
				colors[index] = breakPoint.First;
				values[index] = breakPoint.Second;
				index++;
			}
			colors[index] = colors[index - 1];
			values[index] = values[index - 1];
		}

		public ColorInfo MapValueToColor(double value)
		{
			if(twoPointGradient != null)
			{
				if(solidMode)
				{
					value = twoPointGradient.ValueLow; // In solid mode the first color is always used.
				}
				else if(value < twoPointGradient.ValueLow)
				{
					value = twoPointGradient.ValueLow; // Isn't optimal. Will always be the first color if the value is below the first value
				}
				else if(value > twoPointGradient.ValueHigh)
				{
					value = twoPointGradient.ValueHigh; // Isn't optimal. Will always be the last color if the value is above the last value
				}
				return twoPointGradient.MapColor(value);
			}

			// Equal to or smaller than the value on the first break point
			if(value <= values[0])
			{
				// A duplicated value at the first break point makes the second break point's color
				// win.
				if(value != values[1])
				{
					return colors[0];
				}

				return colors[1];
			}

			// Equal to or bigger than the value on the last break point
			if(value >= values[values.Length - 1])
			{
				if(solidMode)
				{
					// In solid mode a value at or above the last point takes the color of the last
					// real break point before the final one, not the repeated entry.
					return colors[values.Length - 3];
				}

				return colors[values.Length - 1];
			}

			// Find the segment
			var i = 0;
			// Ends at the first break point not below the value; the first-point check above
			// guarantees i >= 1, and the last-point check guarantees it stops before the end.
			while(value > values[++i])
			{
			}

			// Equal to the value on a break point
			if(value == values[i])
			{
				// When two break points share a value, the later one's color is returned.
				if(value != values[i + 1])
				{
					return colors[i];
				}

				return colors[i + 1];
			}

			// Value is inside a segment

			var colorIndex1 = i - 1; // Lower color index
			var colorIndex2 = i;     // Upper color index

			if(solidMode)
			{
				return colors[colorIndex1];
			}

			var value1 = values[colorIndex1];
			var valueDelta = values[colorIndex2] - value1;

			var valueRatio = (value - value1) / valueDelta;

			// Keeps the interpolation ratio within 0 to 1; any other result falls back to the
			// lower color.
			if(valueRatio >= 0 && valueRatio <= 1)
			{
				return ColorInfo.Interpolate(colors[colorIndex1], colors[colorIndex2], valueRatio);
			}

			return colors[colorIndex1];
		}

		//This class is only used when in 2 PointMode, i.e. there are only two break points
		private class TwoPointGradient
		{
			private readonly double valueLow;
			private readonly double valueHigh;
			private readonly double redScale;
			private readonly double redOffset;
			private readonly double greenScale;
			private readonly double greenOffset;
			private readonly double blueScale;
			private readonly double blueOffset;

			public TwoPointGradient(ColorInfo color1, ColorInfo color2, double x1, double x2)
			{
				var deltaX = x2 - x1;

				this.valueLow = x1;
				this.valueHigh = x2;
				this.redScale = (color2.R - color1.R) / deltaX;
				// Adding 0.5 makes the byte cast round to nearest rather than truncate, e.g. 127.6
				// + 0.5 gives 128.
				this.redOffset = color1.R + 0.5f;
				this.greenScale = (color2.G - color1.G) / deltaX;
				this.greenOffset = color1.G + 0.5f;
				this.blueScale = (color2.B - color1.B) / deltaX;
				this.blueOffset = color1.B + 0.5f;

				//Special guard against strange rounding errors in the interpolation function
				if(MapColor(this.ValueLow) != color1 ||
				   MapColor(this.ValueHigh) != color2)
				{
					this.redScale = 0;
					this.greenScale = 0;
					this.blueScale = 0;
				}
			}

			public double ValueLow
			{
				get { return this.valueLow; }
			}

			public double ValueHigh
			{
				get { return this.valueHigh; }
			}

			public ColorInfo MapColor(double value)
			{
				var deltaX = value - this.ValueLow;
				var r = (byte)(deltaX * this.redScale + this.redOffset);
				var g = (byte)(deltaX * this.greenScale + this.greenOffset);
				var b = (byte)(deltaX * this.blueScale + this.blueOffset);

				// Packs the channels as ARGB with alpha always fully opaque.
				return new ColorInfo((r << 16) | (g << 8) | b | unchecked((int)0xFF000000));
			}
		}
	}
}
