/*
 * Wraps an SKPath and builds figures the way the abstraction expects. A flag decides whether the
 * next line or arc joins the current contour or starts a new one. Pies and polygons close their
 * own shape and set the flag, so the next addition begins apart from them; lines and arcs clear it
 * again.
 */
using System.Drawing;
using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Drawing.Internal;
using Elteno.Dxp.Internal;
using SkiaSharp;

namespace Elteno.Dxp.Drawing.Skia
{
	/// <seealso cref="SfGraphicsPath"/>
	[DoNotUseOutsideAssembly]
	internal sealed class SkiaGraphicsPath : IGraphicsPathImpl, IImplOwner<SKPath>
	{
		private readonly SKPath impl;
		/// <summary>
		/// Starts false, so the first lines and arcs extend the current contour.
		/// </summary>
		private bool newContour;

		public SkiaGraphicsPath(SKPath path)
		{
			impl = path;
		}

		SKPath IImplOwner<SKPath>.Impl => impl;

		public void AddArc(float x, float y, float width, float height, float startAngle, float sweepAngle)
		{
			var rect = SKRect.Create(x, y, width, height);
			impl.ArcTo(rect, startAngle, sweepAngle, newContour);
			newContour = false;
		}

		public void AddLine(float x1, float y1, float x2, float y2)
		{
			using (var path = new SKPath())
			{
				var points = new[] { new SKPoint(x1, y1), new SKPoint(x2, y2) };
				path.AddPoly(points, false);
				// Extend joins the new segment to the current contour with a connecting line;
				// Append starts a separate contour.
				impl.AddPath(path, newContour ? SKPathAddMode.Append : SKPathAddMode.Extend);
				newContour = false;
			}
		}

		public void AddLines(PointF[] points)
		{
			using (var path = new SKPath())
			{
				path.AddPoly(points.ToSkia(), false);
				impl.AddPath(path, newContour ? SKPathAddMode.Append : SKPathAddMode.Extend);
				newContour = false;
			}
		}

		public void AddPie(float x, float y, float width, float height, float startAngle, float sweepAngle)
		{
			// A zero sweep adds nothing at all, not even the two radii.
			if (sweepAngle == default)
				return;

			using var path = new SKPath();
			path.AddArc(SKRect.Create(x, y, width, height), startAngle, sweepAngle);

			// For (0, 0, 100, 50) the center is (50, 25); the path runs from there to the arc
			// start, along the arc, and back to the center.
			var center = new SKPoint(x + width / 2, y + height / 2);
			var start = path.GetPoint(0);
			var end = path.LastPoint;

			impl.MoveTo(center);
			AddLine(center.X, center.Y, start.X, start.Y);
			impl.AddPath(path, SKPathAddMode.Extend);
			AddLine(end.X, end.Y, center.X, center.Y);
			newContour = true;
		}

		public void AddPolygon(PointF[] polygon)
		{
			// SkiaSharp closes the polygon by default, making it a finished figure of its own.
			impl.AddPoly(polygon.ToSkia());
			newContour = true;
		}

		public void CloseFigure()
		{
			impl.Close();
		}

		public void Dispose()
		{
			impl.Dispose();
		}

		public RectangleF GetBounds()
		{
			return impl.Bounds.ToSf();
		}

		public void Transform(SfMatrix matrix)
		{
			var skiaMatrix = matrix.CastToSkia();
			impl.Transform(skiaMatrix);
		}
	}
}
