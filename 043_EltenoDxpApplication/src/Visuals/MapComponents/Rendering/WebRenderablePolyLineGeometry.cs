/*
 * Renders one or more open lines and hit-tests them against a selection polygon. The list
 * constructor stores the lines and, when simplification is enabled, simplifies them at once
 * through the base class, while the single-line constructor stores the line as given. Drawing maps
 * each line through the shared transform, uses round joins and caps, and skips lines that can't be
 * drawn instead of failing the whole render.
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
	internal sealed class WebRenderablePolyLineGeometry : WebRenderableMultiPointBase
	{
		internal WebRenderablePolyLineGeometry(List<PointD[]> lines, Matrix2D crsToGdiMatrix, RectangleF boundingBox, GeometrySimplificationSettings simplificationSettings) : base(boundingBox)
		{
			points = lines.ToArray();

			if (simplificationSettings.Enabled)
				Simplify(crsToGdiMatrix, simplificationSettings);
		}

		internal WebRenderablePolyLineGeometry(PointD[] line, RectangleF boundingBox) : base(boundingBox)
		{
			points = new PointD[1][];
			points[0] = line;
		}

		internal override FeatureType FeatureType
		{
			get { return FeatureType.Line; }
		}

		internal override bool Intersects(IList<PointD> polygon)
		{
			foreach (var localPolygon in points)
			{
				// A vertex inside the polygon is enough to count as a hit, which also covers a
				// line lying wholly inside it.
				if (localPolygon.Any(point => PolygonCalculations.Contains(point, polygon)))
				{
					return true;
				}

				int count = localPolygon.Length;
				// Only consecutive vertices are tested as segments; a line isn't closed, so there
				// is no segment from the last vertex back to the first.
				for (int i = 0; i < count - 1; i++)
				{
					PointD start = localPolygon[i];
					PointD end = localPolygon[i + 1];
					if (PolygonCalculations.Intersects(start, end, polygon))
					{
						return true;
					}
				}
			}
			return false;
		}

		internal override bool Contains(PointD point)
		{
			throw new InvalidOperationException("A non-closed geometry cannot contain a point.");
		}

		internal override void Render(SfGraphics graphics, SfPen reusablePen, SfSolidBrush reusableBrush, Color penColor, float penWidth, Color fillColor, Action<PointF[]> mapCrsToGdiTransform)
		{
			// Lines are stroked with the fill color, as points are, and penColor is not used.
			reusablePen.Color = fillColor;
			reusablePen.Width = penWidth;
			reusablePen.LineJoin = SfLineJoin.Round;
			reusablePen.EndCap = SfLineCap.Round;
			reusablePen.StartCap = SfLineCap.Round;

			try
			{
				foreach (var l in points)
				{
					var transformedPoints = GetTransformedPoints(l, mapCrsToGdiTransform);
					// A line needs at least two points for DrawLines.
					if (transformedPoints.Length > 1)
					{
						try
						{
							graphics.DrawLines(reusablePen, transformedPoints);
						}
						catch (OutOfMemoryException e)
						{
							// An OutOfMemoryException from GDI+ is logged and the remaining lines
							// are still drawn.
							LogOutOfMemoryError(l, e);
						}
					}
				}
			}
			catch (OverflowException) { }
		}

		internal override void RenderHighlight(SfGraphics graphics, SfPen thickPen, SfPen thinPen, Action<PointF[]> mapCrsToGdiTransform)
		{
			foreach (var l in points)
			{
				try
				{
					var transformedPoints = GetTransformedPoints(l, mapCrsToGdiTransform);

					if (l.Length > 1)
					{
						try
						{
							// The thin pen is drawn over the thick one to form an outlined
							// highlight.
							graphics.DrawLines(thickPen, transformedPoints);
							graphics.DrawLines(thinPen, transformedPoints);
						}
						catch (OutOfMemoryException e)
						{
							LogOutOfMemoryError(l, e);
						}
					}
				}
				catch (OverflowException) { }
			}
		}
	}
}
