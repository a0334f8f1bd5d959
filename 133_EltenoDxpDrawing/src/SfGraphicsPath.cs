/*
 * Path builder whose figure data lives in a backend path that GraphicsFactory.Current creates at
 * construction. Shapes are appended in call order, and CloseFigure closes the current figure. The
 * finished path can be handed to SfGraphics.DrawPath or FillPath, measured with GetBounds, or
 * moved with Transform. Disposing releases the backend path and then runs the base cleanup.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using Elteno.Dxp.Drawing.Interfaces;

namespace Elteno.Dxp.Drawing
{
	internal sealed class SfGraphicsPath : SfDisposableObject<SfGraphicsPath>, IImplOwner<IGraphicsPathImpl>
	{
		private readonly IGraphicsPathImpl impl;

		public SfGraphicsPath()
		{
			// The backend comes from whichever factory is current at construction, and this path
			// keeps that backend object for its whole lifetime.
			impl = GraphicsFactory.Current.CreatePath();
		}

		IGraphicsPathImpl IImplOwner<IGraphicsPathImpl>.Impl => impl;

		/// <seealso href="http://msdn.microsoft.com/en-us/library/ms115355.aspx">System.Drawing.Drawing2D.GraphicsPath.AddArc(System.Single, System.Single, System.Single, System.Single, System.Single, System.Single)</seealso>
		public void AddArc(float x, float y, float width, float height, float startAngle, float sweepAngle)
		{
			impl.AddArc(x, y, width, height, startAngle, sweepAngle);
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/ms127322.aspx">System.Drawing.Drawing2D.GraphicsPath.AddLine(System.Drawing.PointF, System.Drawing.PointF)</seealso>
		public void AddLine(float x1, float y1, float x2, float y2)
		{
			impl.AddLine(x1, y1, x2, y2);
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/ms127487.aspx">System.Drawing.Drawing2D.GraphicsPath.AddLines(System.Drawing.PointF[])</seealso>
		public void AddLines(PointF[] points)
		{
			impl.AddLines(points);
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/ms128154.aspx">System.Drawing.Drawing2D.GraphicsPath.AddPie(System.Single, System.Single, System.Single, System.Single, System.Single, System.Single)</seealso>
		public void AddPie(float x, float y, float width, float height, float startAngle, float sweepAngle)
		{
			impl.AddPie(x, y, width, height, startAngle, sweepAngle);
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/ms127487.aspx">System.Drawing.Drawing2D.GraphicsPath.AddPolygon(System.Drawing.PointF[])</seealso>
		public void AddPolygon(PointF[] polygon)
		{
			impl.AddPolygon(polygon);
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/0a0e1199.aspx">System.Drawing.Drawing2D.GraphicsPath.CloseFigure()</seealso>
		public void CloseFigure()
		{
			impl.CloseFigure();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The backend path is released before the base cleanup, so disposables registered
				// with AddDisposable are disposed after it.
				impl?.Dispose();
			}
			// The base disposes the registered objects and the tracker, then marks the path
			// disposed.
			base.Dispose(disposing);
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/ms127568.aspx">System.Drawing.Drawing2D.GraphicsPath.GetBounds(): RectangleF</seealso>
		public RectangleF GetBounds()
		{
			// Bounds are computed by the backend from the path's current points, so they reflect
			// every shape and Transform applied so far.
			return impl.GetBounds();
		}

		/// <seealso href="http://msdn.microsoft.com/en-us/library/ms128161.aspx">System.Drawing.Drawing2D.GraphicsPath.Transform(Matrix)</seealso>
		public void Transform(SfMatrix matrix)
		{
			// The method returns nothing, so the matrix is applied to this path's own points, as
			// with GraphicsPath.Transform in System.Drawing.
			impl.Transform(matrix);
		}
	}
}
