/*
 * Collects points into polylines and hands them to a backend-specific AddPolyLine or AddLine. The
 * backends are a batched native renderer (D3D), GDI+ through SfGraphics, Direct2D, and a null
 * renderer that draws nothing. Callers add points with AddLinePoint, end each polyline with
 * DrawLine or TryDrawLine, and finally dispose the renderer. For D3D, disposing also flushes
 * pending lines and ends the batch. LineRendererD3D needs a successful Init before any line is
 * added, because its lists are created there.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Drawing;

namespace Elteno.Dxp.Application.Visuals.Components
{
	internal abstract class LineRenderer : IDisposable
    {
        private RenderContext ctx;
        private List<PointF> points = new List<PointF>();
		private bool steppedLines;

		internal LineRenderer(RenderContext ctx)
        {
            this.ctx = ctx;
		}

		public RenderContext Context => ctx;

		public bool SteppedLines
		{
			get { return steppedLines; }
			set { steppedLines = value; }
		}

        public void AddLinePoint(PointF point)
        {
			// In stepped mode, a corner point at the new X and the previous Y is inserted before
			// each point after the first, so the path goes across and then up or down. For
			// example, (0,0) then (5,3) gives (0,0), (5,0), (5,3).
			if (steppedLines && points.Count > 0)
			{
				points.Add(new PointF(point.X, points[points.Count - 1].Y));
			}
            points.Add(point);
        }
        
        public void DrawLine(ColorInfo color, float width)
        {
            AddPolyLine(color, width, points);
            // Clearing the points lets the next polyline start fresh.
            points.Clear();
        }

		public bool TryDrawLine(ColorInfo color, float width, out PointF lonePoint)
		{
			// A single point cannot form a line. It is returned through lonePoint and cleared so
			// the caller can draw it another way. With zero points this still returns true, and
			// the backends shown ignore lists of fewer than two points.
			if (points.Count == 1)
			{
				lonePoint = points[0];
				points.Clear();
				return false;
			}
			lonePoint = PointF.Empty;
			DrawLine(color, width);
			return true;
		}

		public abstract void AddLine(ColorInfo color, float width, PointF p1, PointF p2);

		public abstract void AddPolyLine(ColorInfo color, float width, IList<PointF> points);

		public void Dispose()
		{
			Dispose(true);
		}

        protected virtual void Dispose(bool disposing)
        {
            // The base class only drops its context reference; subclasses release their own
            // resources before calling it.
            ctx = null;
        }
    }

    [DoNotUseOutsideAssembly]
	internal sealed class LineRendererD3D : LineRenderer
	{
		/// <summary>
		/// chunkSize is the most points that go into one batch, as returned by Renderer.BeginLines.
		/// linePoints holds all polylines' points end to end. The other three lists hold one entry
		/// per polyline, in the same order.
		/// </summary>
		private int chunkSize;
		private List<PointNative> linePoints;
		private List<int> linePointCounts;
		private List<float> lineWidths;
		private List<int> lineColors;

		internal LineRendererD3D(RenderContext ctx) : base(ctx)
		{
		}

		internal bool Init(int polyLineCount, int polyLinePointCount, RangeF widthRange)
		{
			// A chunk size of 0 means no batch could be started. Init then returns false and
			// leaves the lists null.
			chunkSize = Renderer.BeginLines(polyLineCount * polyLinePointCount, widthRange.High);
			if (chunkSize == 0)
			{
				return false;
			}
			linePoints = new List<PointNative>(chunkSize);
			// This is only a capacity estimate, with a minimum of 100. For example, chunkSize
			// 10000 with 50 points per line gives 200.
			var linesPerChunk = Math.Max(100, chunkSize / polyLinePointCount);
			linePointCounts = new List<int>(linesPerChunk);
			lineWidths = new List<float>(linesPerChunk);
			lineColors = new List<int>(linesPerChunk);
			return true;
		}

		public override void AddLine(ColorInfo color, float width, PointF p1, PointF p2)
		{
			// Pending lines are flushed before this two-point line would overflow the chunk.
			if (linePoints.Count + 2 > chunkSize)
			{
				FlushLines();
			}
			linePoints.Add(new PointNative(p1));
			linePoints.Add(new PointNative(p2));
			linePointCounts.Add(2);
			lineWidths.Add(width);
			lineColors.Add(color.ToArgb());
		}

		public override void AddPolyLine(ColorInfo color, float width, IList<PointF> points)
		{
			if (points.Count < 2)
			{
				return;
			}
			// A polyline that does not fit causes a flush first. A polyline longer than chunkSize
			// is still added whole, which leaves linePoints over chunkSize; the next flush splits
			// it.
			if (linePoints.Count + points.Count > chunkSize)
			{
				FlushLines();
			}
			for (var i = 0; i < points.Count; i++)
				{
				linePoints.Add(new PointNative(points[i]));
			}
			linePointCounts.Add(points.Count);
			lineWidths.Add(width);
			lineColors.Add(color.ToArgb());
		}

		private void FlushLines()
			{
			// In the usual case, every pending polyline goes out in one call with its own point
			// count, width and color.
			if (linePoints.Count <= chunkSize)
				{
				var points = linePoints.ToArray();
				var pointCounts = linePointCounts.ToArray();
				var colors = lineColors.ToArray();
				Renderer.AddPolyLines(linePointCounts.Count, linePoints.Count, points, pointCounts, lineWidths.ToArray(), colors);
				}
				else
				{
					// linePoints is over chunkSize only when it holds a single oversized polyline,
					// because a flush always runs before adding would overflow. That polyline is
					// sent as chunk-sized fragments.
					var fragment = new PointNative[chunkSize];
					var widths = lineWidths.ToArray();
					var colors = lineColors.ToArray();
					var index = 0;
					do
					{
					var fragmentCount = Math.Min(fragment.Length, linePoints.Count - index);
						linePoints.CopyTo(index, fragment, 0, fragmentCount);
						Renderer.AddPolyLines(1, fragmentCount, fragment, new int[] { fragmentCount }, widths, colors);
					// Each fragment starts on the last point of the one before it, so the line
					// stays continuous. For example, with chunkSize 100 and 250 points, the
					// fragments are 0-99, 99-198 and 198-249, and index ends at 249.
					index += fragmentCount - 1;
					} while (index < linePoints.Count - 1);
				}
			// All four lists are cleared after either path so they stay in step.
			linePoints.Clear();
				linePointCounts.Clear();
				lineWidths.Clear();
				lineColors.Clear();
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				// A null linePoints means Init failed or Dispose already ran. Setting it to null
				// below makes a second Dispose skip EndLines. The order is: flush what remains,
				// end the lines, then end the D3D renderer.
				if (linePoints != null)
				{
					if (linePoints.Count > 0)
					{
						FlushLines();
					}
					Renderer.EndLines();
					linePoints = null;
					RenderContext.EndRendererD3D();
				}
			}
			finally
			{
				// The base cleanup runs even if flushing or ending the batch throws.
				base.Dispose(disposing);
			}
		}
    }


    [DoNotUseOutsideAssembly]
    internal sealed class LineRendererGdiPlus : LineRenderer
    {
        private SfGraphics graphics;
        private SfPen cachedPen;

        internal LineRendererGdiPlus(RenderContext ctx, int polyLineCount, int polyLinePointCount, RangeF widthRange)
            : base(ctx)
        {
            graphics = ctx.Graphics;
            // A single pen is reused; its color and width are set again on each call.
            cachedPen = new SfPen(Color.Black);
		}

		public override void AddLine(ColorInfo color, float width, PointF p1, PointF p2)
		{
			cachedPen.Color = color.ToColor();
			cachedPen.Width = width;
			graphics.DrawLine(cachedPen, p1, p2);
		}

		public override void AddPolyLine(ColorInfo color, float width, IList<PointF> points)
        {
            if (points.Count < 2)
            {
                return;
            }

            cachedPen.Color = color.ToColor();
			cachedPen.Width = width;
			// Round joins are set for polylines only.
			cachedPen.LineJoin = Elteno.Dxp.Drawing.Enums.SfLineJoin.Round;

            PointF[] linePoints;
			
			// Polylines longer than 50 points are drawn in 50-point pieces that share their end
			// points. For example, 120 points are drawn as 0-49, 49-98 and then the rest, 98-119.
			const int maximumLinePointCount = 50;
            if (points.Count <= maximumLinePointCount)
            {
                linePoints = new PointF[points.Count];
                points.CopyTo(linePoints, 0);

                graphics.DrawLines(cachedPen, linePoints);
            }
            else
            {
				int index = 0;
                int linePointCount;

                linePoints = new PointF[maximumLinePointCount];

                do
                {
                    for (int i = 0; i < maximumLinePointCount; i++)
                    {
						linePoints[i] = points[index + i];
                    }
                    graphics.DrawLines(cachedPen, linePoints);
					index += maximumLinePointCount - 1;
				} while (index + maximumLinePointCount <= points.Count);

				linePointCount = points.Count - index;

                // A leftover of a single point is skipped, because it is already the last point of
                // the piece before.
                if (linePointCount > 1)
                {
					linePoints = new PointF[linePointCount];
					for (int i = 0; i < linePointCount; i++)
                    {
						linePoints[i] = points[index + i];
                    }

                    graphics.DrawLines(cachedPen, linePoints);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // The null check means a repeated Dispose does not dispose the pen twice.
                if (cachedPen != null)
                {
                    cachedPen.Dispose();
                    cachedPen = null;
                }
                graphics = null;
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }

    [DoNotUseOutsideAssembly]
    internal sealed class LineRendererNull : LineRenderer
    {
		/// <summary>
		/// Every line passed to this renderer is discarded.
		/// </summary>
		internal LineRendererNull(RenderContext ctx, int polyLineCount, int polyLinePointCount, RangeF widthRange)
            : base(ctx)
        {
        }

		public override void AddLine(ColorInfo color, float width, PointF p1, PointF p2)
		{
		}

		public override void AddPolyLine(ColorInfo color, float width, IList<PointF> points)
        {
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }    

	[DoNotUseOutsideAssembly]
	internal sealed class LineRendererDirect2D : LineRenderer
	{
		private readonly SharpDX.Direct2D1.SolidColorBrush brush;
		private readonly RendererDirect2D rendererDirect2D;

		internal LineRendererDirect2D(RenderContext ctx, RendererDirect2D rendererDirect2D) : base(ctx)
		{
			this.rendererDirect2D = rendererDirect2D;
			// One brush is created on the render target, recolored for each polyline, and disposed
			// with the renderer.
			brush = new SharpDX.Direct2D1.SolidColorBrush(this.rendererDirect2D.RenderTarget, SharpDX.Color4.White);
		}

		public override void AddLine(ColorInfo color, float width, PointF p1, PointF p2)
		{
			AddPolyLine(color, width, new List<PointF>() { p1, p2 });
		}

		public override void AddPolyLine(ColorInfo color, float width, IList<PointF> points)
		{
			if (points.Count < 2)
			{
				return;
			}

			var renderTarget = rendererDirect2D.RenderTarget;

			// Antialiasing follows the context's default and is set again for each polyline.
			renderTarget.AntialiasMode = Context.DefaultAntiAlias ? SharpDX.Direct2D1.AntialiasMode.PerPrimitive : SharpDX.Direct2D1.AntialiasMode.Aliased;

			var rectangle = rendererDirect2D.Bounds;

			var count = points.Count;

			brush.Color = RendererDirect2D.Color4FromArgb(color);

			// Points are made relative to the top-left of the renderer's bounds.
			var x1 = points[0].X - rectangle.Left;
			var y1 = points[0].Y - rectangle.Top;

			for (var i = 1; i < count; i++)
			{
				var x2 = points[i].X - rectangle.Left;
				var y2 = points[i].Y - rectangle.Top;

				// The stroke style depends on where the segment sits: a two-point line uses the
				// single style; otherwise the first segment uses start, the last uses end, and the
				// rest use mid. For example, 4 points give start, mid, end.
				var strokeStyle = count == 2
					? rendererDirect2D.StrokeStyleSingle
					: (i == 1
						? rendererDirect2D.StrokeStyleStart
						: (i == count - 1
							? rendererDirect2D.StrokeStyleEnd
							: rendererDirect2D.StrokeStyleMid));

				// Both ends are shifted by half a unit; in Direct2D this puts integer coordinates
				// on pixel centers.
				renderTarget.DrawLine(new SharpDX.Vector2(x1 + 0.5f, y1 + 0.5f), new SharpDX.Vector2(x2 + 0.5f, y2 + 0.5f), brush, width, strokeStyle);

				x1 = x2;
				y1 = y2;
			}
		}

		protected override void Dispose(bool disposing)
		{
			brush.Dispose();
			base.Dispose(disposing);
		}
	}
}
