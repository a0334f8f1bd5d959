using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations.Internals.ProbabilityDistributions;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.Styles;

namespace Elteno.Dxp.Application.Visuals {
	/// <exclude/>
	/// <summary>
	/// Readonly class representing the Tukey Kramer circles.<br />
	/// Only internal users should use this.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class TukeyKramerCircles {
		/// <summary>
		/// Constructor of tukey kramer circles.
		/// </summary>
		/// <param name="boxElements">The boxes.</param>
		/// <param name="deviceMapper">The device mapper.</param>
		/// <param name="alphaLevel">The confidence level.</param>
		/// <param name="markedRowsInPanel">True if there are marked values in the panel.</param>
		/// <param name="defaultXPosition"></param>
		/// <param name="panelBounds">The panel bounds.</param>
		/// <param name="useRelativeScale"></param>
		/// <param name="deviceWidth">The device width of a value axis</param>
		public TukeyKramerCircles(IList<BoxPlot.BoxElement> boxElements, DeviceMapper deviceMapper, double alphaLevel, bool markedRowsInPanel, float defaultXPosition, RectangleF panelBounds, bool useRelativeScale, float deviceWidth) {
			// Calculate the q-value
			CalculateParameters(boxElements, alphaLevel);
			// CalculateParameters must run first, because PopulateCircles reads Q and StdError to
			// size every circle.
			PopulateCircles(boxElements, panelBounds, defaultXPosition, deviceMapper, markedRowsInPanel, useRelativeScale, deviceWidth);
		}

		/// <summary>
		/// Returns the circles.
		/// </summary>
		public ImmutableDictionary<int, ComparisonCircle> Circles { get; private set; }

		/// <summary>
		/// Returns the displaytext of the tukey kramer circle.
		/// </summary>
		public string InfoText { get; private set; }

		/// <summary>
		/// Returns the text infobox rectangle.
		/// </summary>
		public RectangleF InfoTextAreaBounds { get; set; }
		/// <summary>
		/// Q value.
		/// </summary>
		public double Q { get; private set; }

		/// <summary>
		/// Standard Error.
		/// </summary>
		public double StdError { get; private set; }

		/// <summary>
		/// Pools the within-group variance across all boxes, then derives the critical value Q.
		/// Groups with one value or a NaN standard deviation add nothing to either total.
		/// </summary>
		private void CalculateParameters(IEnumerable<BoxPlot.BoxElement> boxes, double alphaLevel) {
			double withinSquaredSum = 0;
			int numberOfPosGroupsWithMoreThanOne = 0;
			int numberOfNonNullObs = 0;
			Q = 0;
			StdError = 0;
			foreach (BoxPlot.BoxElement box in boxes) {
				var count = (int)box.Measures.GetMeasureValue("Count");
				// A single-value group has no within-group variance. It would add zero degrees of
				// freedom, so it is skipped.
				if (count > 1) {
					count -= 1;
					var stdDev = box.Measures.GetMeasureValue("StdDev");
					if (stdDev.CompareTo(Double.NaN) != 0) {
						// Each group adds (n-1)*s^2 to the pooled sum of squares. For example, n=5
						// and s=2 adds 4*4=16.
						withinSquaredSum += count * stdDev * stdDev;
						numberOfNonNullObs += count;
						numberOfPosGroupsWithMoreThanOne++;
					}
				}
			}

			// The studentized range lookup needs at least two groups and more pooled degrees of
			// freedom than groups. Otherwise Q stays 0 and every radius becomes 0.
			if (numberOfPosGroupsWithMoreThanOne >= 2 && numberOfNonNullObs >= 3 && (numberOfNonNullObs > numberOfPosGroupsWithMoreThanOne)) {
				var pAlpha = DataValue.Create(alphaLevel);
				var criticalValue = DataValue.Create(0.0, false);
				var criticalValidator = new StudentRangeDistribution(numberOfNonNullObs, numberOfPosGroupsWithMoreThanOne, 1.0);

				criticalValidator.CalculateInversePValue(pAlpha, criticalValue);

				// A null critical value leaves Q at 0 rather than failing.
				Q = criticalValue.IsNullValue ? 0 : criticalValue.ValidValue;
				// Dividing by sqrt(2) lets each circle radius be compared against the distance
				// between means directly. For example, a critical value of 3.5 gives Q of about
				// 2.47.
				Q = Q / Math.Sqrt(2);
			}
			// With no usable group the pooled variance stays 0, which avoids dividing by zero.
			if (numberOfNonNullObs != 0) {
				StdError = withinSquaredSum / numberOfNonNullObs;
			}

			// StdError holds a variance, so it is square-rooted for display. Q is multiplied back
			// by sqrt(2) so the text shows the original critical value.
			string text = Localization.Format(Resources.TukeyKramerInfoFormat, alphaLevel, Math.Sqrt(StdError), Math.Sqrt(2) * Q);

			InfoText = text;

		}

		private void PopulateCircles(IEnumerable<BoxPlot.BoxElement> boxes, RectangleF bounds, float defaultXPosition, DeviceMapper deviceMapper, bool markedRowsInPanel, bool useRelativeScale, float deviceWidth) {

			// A zero-width device or numeric range cannot map values to pixels, so an empty set of
			// circles is published instead.
			if (deviceMapper.IsDegenerateDeviceRange || deviceMapper.IsDegenerateNumericRange) {
				Circles = new ImmutableDictionary<int, ComparisonCircle>();
				return;
			}
			Dictionary<int, ComparisonCircle> circles = new Dictionary<int, ComparisonCircle>();
			double startElementAverage = 0;
			double startElementRadius = 0;

			foreach (BoxPlot.BoxElement box in boxes) {
				var circle = new ComparisonCircle(box);
				box.ComparisonCircle = circle;
				var count = (int)box.Measures.GetMeasureValue("Count");
				if (count > 1) {
					// The radius is Q times the standard error of that group's mean. For example,
					// Q=2, variance 9 and n=4 gives 2*sqrt(9/4)=3.
					circle.Radius = Q * Math.Sqrt(StdError / count);
					if (box.Marked && markedRowsInPanel) {
						circle.Selected = true;
						// If several marked boxes qualify, the last one in iteration order becomes
						// the reference for significance.
						startElementAverage = circle.Avg;
						startElementRadius = circle.Radius;
					}
				}
				// Every box gets an entry keyed by XCategoryIndex, even when it is hidden or
				// empty. A duplicate index makes Dictionary.Add throw.
				circle.Visible = box.IntersectsBox(bounds);
				circles.Add(box.XCategoryIndex, circle);
			}

			// Relative scale replaces the mapper, so the numeric range spans the circles
			// themselves instead of the axis.
			if (useRelativeScale && circles.Values.Any(c => !c.Empty)) {
				// Can only scale down the Tukey Kramer circles since they cannot be cut off
				double maxRadius = circles.Values.Where(c => !c.Empty).Max(c => c.Radius);
				double upperCircleMax = circles.Values.Where(c => !c.Empty).Max(c => c.Avg + c.Radius);
				double lowerCircleMin = circles.Values.Where(c => !c.Empty).Min(c => c.Avg - c.Radius);
				double plotSpan = upperCircleMax - lowerCircleMin;
				// Take deviceWidth minus a 15% proportional slack to avoid touching the edge
				deviceWidth = (float)Math.Max(deviceWidth * 0.85, 5);
				float circleRadiusInPixels = deviceWidth;
				float minimumScaleFactor = circleRadiusInPixels / Math.Abs(deviceMapper.DeviceRange.Span);
				// This is the share of the numeric span taken by the largest diameter. If it
				// exceeds the pixel share allowed, the span is widened around its centre so the
				// largest circle fits.
				double scaleFactor = 2 * maxRadius / plotSpan;
				if (scaleFactor > minimumScaleFactor) {
					plotSpan = plotSpan * scaleFactor / minimumScaleFactor;
					// Adjust center accordingly
					double plotCenter = (upperCircleMax + lowerCircleMin) / 2;
					lowerCircleMin = plotCenter - plotSpan / 2;
					upperCircleMax = plotCenter + plotSpan / 2;
				}
				if (plotSpan > 0) {
					deviceMapper = new DeviceMapper(new Data.Range(lowerCircleMin, upperCircleMax), deviceMapper.DeviceRange);
				}
			}

			double numericalCenter = 0;
			// Radii are lengths, not positions, so each one is mapped as its distance from the
			// mapped zero point.
			float deviceCenter = deviceMapper.MapToRawDevice(numericalCenter);
			foreach (var circle in circles.Values) {
				// The radius is clamped to at least 1 pixel so that a zero radius still has a
				// visible size.
				circle.DeviceRadius = Math.Max(Math.Abs(deviceMapper.MapToRawDevice(circle.Radius) - deviceCenter), 1);
				circle.Y = deviceMapper.MapToDevice(circle.Avg);
				circle.X = defaultXPosition;
			}

			foreach (var circle in circles.Values) {
				if (circle.Selected) {
					circle.DrawMode = ComparisonCircle.ComparisonCircleDrawMode.Selected;
				}
				else {
					var radius = circle.Radius;
					var avg = circle.Avg;
					// Two means count as not significantly different when their distance is within
					// the root-sum-square of both radii. For example, radii of 3 and 4 allow a gap
					// of up to 5. Without a marked reference, every circle is drawn as
					// significantly different.
					if (startElementRadius > 0 && Math.Abs(startElementAverage - avg) <= Math.Sqrt(startElementRadius * startElementRadius + radius * radius)) {
						circle.DrawMode = ComparisonCircle.ComparisonCircleDrawMode.NotSignificantlyDifferent;
					}
					else {
						circle.DrawMode = ComparisonCircle.ComparisonCircleDrawMode.SignificantlyDifferent;
					}
				}
			}
			Circles = new ImmutableDictionary<int, ComparisonCircle>(circles);
		}

		/// <summary>
		/// Circle representation.
		/// </summary>
		internal class ComparisonCircle {
			private readonly BoxPlot.BoxElement boxElement;
			public enum ComparisonCircleDrawMode {
				SignificantlyDifferent,
				Selected,
				NotSignificantlyDifferent,
				None
			}

			public ComparisonCircle(BoxPlot.BoxElement boxElement) {
				this.DrawMode = ComparisonCircleDrawMode.SignificantlyDifferent;
				this.boxElement = boxElement;
				// Boxes with fewer than two values keep Avg at 0 and are flagged Empty, so they
				// are skipped when drawn.
				if ((int)boxElement.Measures.GetMeasureValue("Count") > 1) {
					this.Avg = boxElement.Measures.GetMeasureValue("Avg");
					this.Empty = false;
				}
				else {
					this.Empty = true;
				}
			}

			public DataView2 AggregatedView { get { return boxElement.AggregatedView; } }

			public int AggregatedViewRowIndex { get { return boxElement.AggregatedViewRowIndex; } }

			/// <summary>
			/// Used in calculations for determining which circles are significantly difference from a selected box or each other.
			/// </summary>
			public double Avg { get; private set; }

			/// <summary>
			/// Visual distance to the closest point on the circle.
			/// </summary>
			/// <param name="point">Point to calculate the distance to.</param>
			public float DistanceToPoint(PointF point) {
				float dX = point.X - X;
				float dY = point.Y - Y;

				// This is the distance to the outline, not the centre, so a point exactly at the
				// centre returns DeviceRadius.
				return Math.Abs((float)Math.Sqrt(dX * dX + dY * dY) - DeviceRadius);
			}

			/// <summary>
			/// Returns the radius scaled to the visual (i.e. 10 pixels radius)
			/// </summary>
			public float DeviceRadius { get; set; }

			/// <summary>
			/// Returns true if this circle is "empty", i.e. the box in this circle only consist of null-values.
			/// </summary>
			public bool Empty { get; private set; }

			/// <summary>
			/// Returns the radius.
			/// </summary>
			public double Radius { get; set; }

			/// <summary>
			/// Returns the rectangle representing the circle.
			/// </summary>
			private RectangleF CircleRectangle {
				get {
					var size = 2 * DeviceRadius;
					return new RectangleF(this.X - DeviceRadius, this.Y - DeviceRadius, size, size);
				}
			}

			/// <summary>
			/// Returns true if the box is selected.
			/// </summary>
			public bool Selected { get; set; }

			/// <summary>
			/// The visual X coordinate of the circle.
			/// </summary>
			public float X { get; set; }

			/// <summary>
			/// The visual Y coordinate of the circle.
			/// </summary>
			public float Y { get; set; }

			/// <summary>
			/// Returns true if the circle is visible.
			/// </summary>
			public bool Visible { get; set; }

			/// <summary>
			/// Gets/sets DrawMode state for drawing the circle.
			/// </summary>
			public ComparisonCircleDrawMode DrawMode { get; set; }

			/// <summary>
			/// Draws the circle.
			/// </summary>
			public void Draw(RenderContext ctx, Color color, float width) {
				//no circle if box doesn't have at least two values
				if (Empty) {
					return;
				}
				using (SfPen pen = new SfPen(color, width)) {
					ctx.DrawArc(pen, this.CircleRectangle, 0, 360);
				}
			}

			/// <summary>
			/// Draws the circles background (a light colored fill).
			/// </summary>
			public void DrawBackground(RenderContext ctx, ColorInfo visualBackground) {
				//no circle if box doesn't have at least two values
				if (Empty) {
					return;
				}

				// Bright backgrounds are lightened by 0.95 and dark ones by 1.3.
				visualBackground = visualBackground.MakeLightColor(visualBackground.Brightness > 0.4 ? 0.95f : 1.3f);
				ctx.FillPie(visualBackground, this.CircleRectangle, 0, 360);
			}

			/// <summary>
			/// Draws the circle highlighted. E.g. if the mouse is hovering it.
			/// </summary>
			public void DrawHighlight(RenderContext ctx, Box box) {
				var circleRectangle = CircleRectangle;
				// A zero-size rectangle is skipped. Unlike Draw, this method does not check Empty.
				if (FloatingPoint.AlmostEqual(circleRectangle.Width, 0) || FloatingPoint.AlmostEqual(circleRectangle.Height, 0)) {
					return;
				}
				// The wide secondary-colour arc is drawn first, so the thin outline sits on top of
				// it.
				using (SfPen cutOut = new SfPen(box.SecondaryColor.ToColor(), 3)) {
					using (SfPen outline = new SfPen(box.Color.ToColor())) {
						ctx.DrawArc(cutOut, circleRectangle, 0, 360);
						ctx.DrawArc(outline, circleRectangle, 0, 360);
					}
				}
			}
		}
	}
}
