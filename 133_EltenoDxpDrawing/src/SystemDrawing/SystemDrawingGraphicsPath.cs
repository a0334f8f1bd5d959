/*
 * Wraps one GDI+ GraphicsPath that the wrapper owns from construction until Dispose. Each method
 * forwards to that path, so the geometry builds up across calls in the order they are made.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Drawing.Internal;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.SystemDrawing
{
    /// <summary>
    /// A GraphicsPath object used to draw on a System.Drawing surface
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class SystemDrawingGraphicsPath : IGraphicsPathImpl, IImplOwner<GraphicsPath>
    {
        private readonly GraphicsPath impl;

        public SystemDrawingGraphicsPath()
        {
            this.impl = new GraphicsPath();
        }

        /// <inheritdoc />
        GraphicsPath IImplOwner<GraphicsPath>.Impl => this.impl;

        /// <inheritdoc />
        public void AddArc(float x, float y, float width, float height, float startAngle, float sweepAngle)
        {
            this.impl.AddArc(x, y, width, height, startAngle, sweepAngle);
        }

        /// <inheritdoc />
        public void AddLine(float x1, float y1, float x2, float y2)
        {
            // If the current figure is still open, GDI+ joins the previous segment's end point to
            // this line's start point.
            this.impl.AddLine(x1, y1, x2, y2);
        }

        /// <inheritdoc />
        public void AddLines(PointF[] points)
        {
            this.impl.AddLines(points);
        }

        /// <inheritdoc />
        public void AddPie(float x, float y, float width, float height, float startAngle, float sweepAngle)
        {
            this.impl.AddPie(x, y, width, height, startAngle, sweepAngle);
        }

        /// <inheritdoc />
        public void AddPolygon(PointF[] polygon)
        {
            this.impl.AddPolygon(polygon);
        }

        /// <inheritdoc />
        public void CloseFigure()
        {
            // Segments added after this call start a new figure instead of joining the closed one.
            this.impl.CloseFigure();
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Releases the native path. Calling any member afterwards fails inside GDI+.
            this.impl.Dispose();
        }

        /// <inheritdoc />
        public RectangleF GetBounds()
        {
            // Reflects any earlier Transform. For example, a single AddLine(0, 0, 10, 5) gives
            // bounds of x 0, y 0, width 10, height 5.
            return this.impl.GetBounds();
        }

        /// <inheritdoc />
        public void Transform(SfMatrix matrix)
        {
            // Rewrites the stored point coordinates in place. The change is permanent and applies
            // to later GetBounds calls and to regions built from this path.
            this.impl.Transform(matrix.CastToSystemDrawing());
        }
    }
}
