/*
 * Renders a set of separate points as circles and hit-tests them against a selection polygon. It
 * keeps the points in a readonly array that is set in a constructor, either from a list with its
 * box or from one point with a zero-size box at that point. Render and RenderHighlight map the
 * points through the shared transform and draw one circle per point, and Contains always throws
 * because points enclose no area.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Rendering
{
	[DoNotUseOutsideAssembly]
	internal sealed class WebRenderableMultiPointGeometry : WebRenderableGeometry
	{
		private readonly PointD[] points;

		internal WebRenderableMultiPointGeometry(PointD[] points, RectangleF boundingBox) : base(boundingBox)
		{
			this.points = points;
		}

		internal WebRenderableMultiPointGeometry(PointD point) : base(new RectangleF(point.AsPointF, new SizeF()))
		{
			this.points = new PointD[] { point };
		}

		internal override FeatureType FeatureType
		{
			get { return FeatureType.Point; }
		}

		internal override bool Intersects(IList<PointD> polygon)
		{
			// Returns on the first point that lies inside the polygon; an empty point array gives
			// false.
			for (int i = 0; i < points.Length; i++)
			{
				// If the multipoint overlaps the polygon, we return true
				if (PolygonCalculations.Contains(points[i], polygon))
					return true;
			}
			return false;
		}

		internal override bool Contains(PointD point)
		{
			throw new InvalidOperationException("A non-closed geometry cannot contain a point.");
		}

		internal override void Render(SfGraphics graphics, SfPen reusablePen, SfSolidBrush reusableBrush, Color penColor, float penWidth, Color fillColor, Action<PointF[]> mapCrsToGdiTransform)
		{
			// Points use the fill color for the pen, not penColor, so they match the fill of other
			// shapes.
			reusablePen.Color = fillColor;
			reusablePen.Width = penWidth;
			reusablePen.LineJoin = SfLineJoin.Round;

			// The circle diameter is five pen widths; for example, a pen width of 2 gives
			// halfPenWidth 5 and a 10-pixel circle centered on the point.
			float halfPenWidth = penWidth * 5 / 2;

			// Draws the multiple points
			var transformedPoints = GetTransformedPoints(points, mapCrsToGdiTransform);
			foreach (var transformedPoint in transformedPoints)
			{
				graphics.DrawEllipse(reusablePen, transformedPoint.X - halfPenWidth, transformedPoint.Y - halfPenWidth, halfPenWidth + halfPenWidth, halfPenWidth + halfPenWidth);
			}
		}

		internal override void RenderHighlight(SfGraphics graphics, SfPen thickPen, SfPen thinPen, Action<PointF[]> mapCrsToGdiTransform)
		{
			var thickPotentialSize = thickPen.Width * 5;
			var thinPotentialSize = thinPen.Width * 5;

			// Draws the multiple points
			var transformedPoints = GetTransformedPoints(points, mapCrsToGdiTransform);
			foreach (var transformedPoint in transformedPoints)
			{
				// The thick circle is drawn first so that the thin one stays visible on top of it;
				// each circle is five times its pen's width across.
				graphics.DrawEllipse(thickPen, transformedPoint.X - thickPotentialSize / 2, transformedPoint.Y - thickPotentialSize / 2, thickPotentialSize, thickPotentialSize);
				graphics.DrawEllipse(thinPen, transformedPoint.X - thinPotentialSize / 2, transformedPoint.Y - thinPotentialSize / 2, thinPotentialSize, thinPotentialSize);
			}
		}

		internal PointD[] GetPoints()
		{
			// Returns a copy, so callers can't alter the stored points.
			return points.ToArray();
		}

		protected override int ByteSizeCore
		{
			get { return SizeOfPtr; }
		}

		protected override int SizeWithChildrenCore
		{
			// Estimates eight bytes per point on top of the per-object size.
			get { return ByteSizeCore + (points.Length * 8); }
		}
	}
}
