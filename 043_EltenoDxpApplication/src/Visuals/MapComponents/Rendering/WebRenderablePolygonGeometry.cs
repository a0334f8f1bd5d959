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
	/// <summary>
	/// Filled polygon whose rings follow even-odd rules. A point that lies inside an odd number of
	/// rings is filled, so a ring inside another ring acts as a hole.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class WebRenderablePolygonGeometry : WebRenderableMultiPointBase
	{
		internal WebRenderablePolygonGeometry(List<PointD[]> polygons, Matrix2D crsToPixel, RectangleF boundingBox, GeometrySimplificationSettings simplificationSettings) : base(boundingBox)
		{
			points = polygons.ToArray();

			if (simplificationSettings.Enabled)
				Simplify(crsToPixel, simplificationSettings);
		}

		internal override FeatureType FeatureType
		{
			get { return FeatureType.Polygon; }
		}

		internal override bool Intersects(IList<PointD> polygon)
		{
			// Counts rings that contain a point of the selection polygon. An odd total with no
			// edge crossing means the selection lies inside filled area rather than only inside a
			// hole.
			int odd = 0;
			foreach (var localPolygon in points)
			{
				if (localPolygon.Any(point => PolygonCalculations.Contains(point, polygon)))
				{
					return true;
				}

				// If the polygon is created in the opposite direction, it is supposed to be a hole.
				// The intersection check for holes will still report an intersect if it is completely inside the polygon.
				// Therefore let's count the points that end up there since that should point to it being a hole.
				if (polygon.Any(point => PolygonCalculations.Contains(point, localPolygon)))
				{
					odd++;
				}

				int count = localPolygon.Length;
				for (int i = 0; i < count; i++)
				{
					PointD start = localPolygon[i];
					// The modulo closes the ring by joining the last point back to the first.
					PointD end = localPolygon[(i + 1) % count];
					if (PolygonCalculations.Intersects(start, end, polygon))
					{
						return true;
					}
				}
			}

			// At this point there was no intersection. If the count triggers odd it points to one of the polygons being fully covered by another inside opposite direction points
			return odd % 2 != 0;
		}

		internal override bool Contains(PointD point)
		{
			// Check how many polygons intersects which determines odd or even which decides if it is a hole or a filled polygon
			int odd = 0;
			foreach (var polygon in points)
			{
				if (PolygonCalculations.Contains(point, polygon))
					odd++;
			}

			return odd % 2 != 0;
		}

		internal override void Render(SfGraphics graphics, SfPen reusablePen, SfSolidBrush reusableBrush, Color penColor, float penWidth, Color fillColor, Action<PointF[]> mapCrsToGdiTransform)
		{
			using (SfGraphicsPath path = new SfGraphicsPath())
			{
				foreach (var pd in points)
				{
					var transformedPoints = GetTransformedPoints(pd, mapCrsToGdiTransform);
					
					// Rings with fewer than three points are left out of the path because they
					// cannot form an area.
					if(transformedPoints.Length >= 3)
						path.AddPolygon(transformedPoints);
				}

				try
				{
					reusableBrush.Color = fillColor;
					// The fill is drawn before the outline, so the outline stays visible on top.
					graphics.FillPath(reusableBrush, path);

					if (penWidth > 0)
					{
						reusablePen.Width = penWidth;
						reusablePen.Color = penColor;
						reusablePen.LineJoin = SfLineJoin.Round;
						reusablePen.EndCap = SfLineCap.Round;
						reusablePen.StartCap = SfLineCap.Round;

						try
						{
							graphics.DrawPath(reusablePen, path);
						}
						catch (OutOfMemoryException) //(Too big polygons can cause DrawPath to throw OOM exception)
						{
							// The fallback draws each ring on its own, so a ring that fails only
							// skips that ring. Short rings that were left out of the path are
							// still tried here.
							foreach (var pd in points)
							{
								var transformedPoints = GetTransformedPoints(pd, mapCrsToGdiTransform);
								try
								{
									graphics.DrawPolygon(reusablePen, transformedPoints);
								}
								catch (OutOfMemoryException e)
								{
									LogOutOfMemoryError(pd, e);
								}
							}
						}
					}
				}
				catch (OverflowException) { }
			}
		}

		internal override void RenderHighlight(SfGraphics graphics, SfPen thickPen, SfPen thinPen, Action<PointF[]> mapCrsToGdiTransform)
		{
			foreach (var pd in points)
			{
				try
				{
					var transformedPoints = GetTransformedPoints(pd, mapCrsToGdiTransform);
					try
					{
						// The thick pen is drawn first and the thin pen on top, giving an outlined
						// highlight. DrawLines does not close the ring, so the last edge is not
						// highlighted.
						graphics.DrawLines(thickPen, transformedPoints);
						graphics.DrawLines(thinPen, transformedPoints);
					}
					catch (OutOfMemoryException e)
					{
						LogOutOfMemoryError(pd, e);
					}
				}
				catch (OverflowException) { }
			}
		}
	}
}
