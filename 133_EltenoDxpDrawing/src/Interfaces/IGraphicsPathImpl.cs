/*
 * Backend path builder. Add calls append lines, arcs, pies and polygons, CloseFigure ends the
 * current figure, GetBounds measures the result, and Transform maps the path's points through an
 * SfMatrix.
 */
using System;
using System.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.Interfaces
{
	[DoNotUseOutsideAssembly]
	internal interface IGraphicsPathImpl : IDisposable
	{
		void AddArc(float x, float y, float width, float height, float startAngle, float sweepAngle);
		void AddLine(float x1, float y1, float x2, float y2);
		void AddLines(PointF[] points);
		void AddPie(float x, float y, float width, float height, float startAngle, float sweepAngle);
		void AddPolygon(PointF[] polygon);
		void CloseFigure();
		RectangleF GetBounds();
		void Transform(SfMatrix matrix);
	}
}
