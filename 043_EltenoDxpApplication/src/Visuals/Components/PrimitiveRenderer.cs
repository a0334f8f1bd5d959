/*
 * Turns vertex arrays into drawn primitives behind one abstract AddPrimitives call on a shared
 * RenderContext. The Direct3D variant copies vertices into a buffer sized by
 * Renderer.BeginPrimitives. It sends them to Renderer.AddPrimitives when the buffer fills, when
 * Init is called again, and on Dispose. Init must succeed before the first AddPrimitives call, and
 * disposal ends the primitive batch. The GDI+ variant draws each call at once with a reused pen
 * and brush, and the null variant discards everything.
 */
using System;
using System.Drawing;

using Color = System.Drawing.Color;
using Point = System.Drawing.Point;
using Pen = System.Drawing.Pen;
using Bitmap = System.Drawing.Bitmap;
using TextureBrush = System.Drawing.TextureBrush;

using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Components
{
	[DoNotUseOutsideAssembly]
    internal abstract class PrimitiveRenderer : IDisposable
    {
        RenderContext ctx;

        /// <summary>
        /// Receives the vertices of one batch plus the number of primitives they form; the Direct3D
        /// variant sums these counts across calls.
        /// </summary>
        internal abstract void AddPrimitives(Renderer.Vertex[] vertices, int primitiveCount);

        internal PrimitiveRenderer(RenderContext ctx)
        {
            this.ctx = ctx;
        }

        internal RenderContext Context
        {
            get { return ctx; }
        }

        /// <summary>
        /// Releases all resources associated with this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Performs the needed release of all resources associated with this instance.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // After disposal, Context returns null.
            this.ctx = null;
        }
    }

	[DoNotUseOutsideAssembly]
    internal sealed class PrimitiveRendererD3D : PrimitiveRenderer
    {
        private Renderer.Vertex[] currentVertices;
        private Renderer.PrimitiveType primitiveType;
        /// <summary>
        /// -1 means the buffer is empty; the number of buffered vertices is lastAddedIndex + 1.
        /// </summary>
        private int lastAddedIndex = -1;
        private int currentPrimitiveCount = 0;

        internal PrimitiveRendererD3D(RenderContext ctx)
            : base(ctx)
        {
        }

        /// <summary>
        ///  Must be called with the number of vertices
        /// </summary>
        /// <returns>Returns false nothing can be rendered, due to too big a primitive.</returns>
        internal bool Init(int vertexCount, Renderer.PrimitiveType primitiveType, int maxNumberOfVerticesPerAddCall)
        {
            // Sends pending vertices first so they are drawn with the previous primitive type,
            // before the type changes below.
            Flush();

            this.primitiveType = primitiveType;
            var allocatedSpace = Renderer.BeginPrimitives(vertexCount);
            // After a flush the whole buffer is free, so one AddPrimitives call of up to
            // allocatedSpace vertices always fits. Anything smaller cannot guarantee that, so the
            // method returns false.
            if (allocatedSpace < maxNumberOfVerticesPerAddCall)
            {
                return false;
            }

            lastAddedIndex = -1;
            currentPrimitiveCount = 0;
            currentVertices = new Renderer.Vertex[allocatedSpace];
            return true;
        }

        internal override void AddPrimitives(Renderer.Vertex[] vertices, int primitiveCount)
        {
            // Flushes when the new vertices would run past the end. With a buffer of 100 and
            // lastAddedIndex 95, four vertices fit (95 + 4 = 99) in slots 96 to 99, but five
            // trigger a flush (95 + 5 = 100).
            if (lastAddedIndex + vertices.Length >= currentVertices.Length)
            {
                Flush();
            }
            foreach (Renderer.Vertex vertex in vertices)
            {
                currentVertices[++lastAddedIndex] = vertex;
            }
            currentPrimitiveCount += primitiveCount;
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Only when Init allocated a buffer are the pending vertices flushed and the batch
                // ended.
                if (currentVertices != null)
                {
                    Flush();
                    Renderer.EndPrimitives();
                    currentVertices = null;
                    RenderContext.EndRendererD3D();
                }
            }
            finally
            {
                // Runs even if flushing throws, so the context reference is always dropped.
                base.Dispose(disposing);
            }
        }

        private void Flush()
        {
            if (lastAddedIndex > -1)
            {
                // Passes the filled length, lastAddedIndex + 1, not the whole array.
                Renderer.AddPrimitives(lastAddedIndex + 1, currentVertices, currentPrimitiveCount, primitiveType);
                currentPrimitiveCount = 0;
                lastAddedIndex = -1;
            }
        }
    }

	[DoNotUseOutsideAssembly]
    internal class PrimitiveRendererGdiPlus : PrimitiveRenderer
    {
        private readonly Renderer.PrimitiveType primitiveType;
        /// <summary>
        /// One brush and one pen are reused for every call and recoloured from the first vertex
        /// each time. Per-vertex colours are therefore ignored.
        /// </summary>
        private SfSolidBrush cachedBrush = null;
        private SfPen cachedPen = null;
        private SfGraphics graphics;

        public PrimitiveRendererGdiPlus(RenderContext ctx, Renderer.PrimitiveType primitiveType)
            : base(ctx)
        {
            this.primitiveType = primitiveType;
            this.graphics = ctx.Graphics;
            cachedPen = new SfPen(Color.Black);
            cachedBrush = new SfSolidBrush(Color.Black);
        }

        internal override void AddPrimitives(Renderer.Vertex[] vertices, int primitiveCount)
        {
            // Returning here also keeps vertices[0] below from being read on an empty array.
            // primitiveCount is never used, and any other primitive type draws nothing.
            if (vertices.Length == 0)
                return;

            if (primitiveType == Renderer.PrimitiveType.TriangleFan)
            {
                this.cachedBrush.Color = Color.FromArgb(vertices[0].color);

                PointF[] points = GetPoints(vertices);

                graphics.FillPolygon(cachedBrush, points);
            }
            else if (primitiveType == Renderer.PrimitiveType.LineStrip)
            {
                this.cachedPen.Color = Color.FromArgb(vertices[0].color);

                PointF[] points = GetPoints(vertices);

                graphics.DrawLines(cachedPen, points);
            }
            else if (primitiveType == Renderer.PrimitiveType.TriangleList)
            {
                cachedBrush.Color = Color.FromArgb(vertices[0].color);

                PointF[] points = GetPoints(vertices);

                PointF[] triangle = new PointF[3];

                // Integer division drops leftover vertices; for example, 7 vertices give 2
                // triangles and the 7th is ignored.
                for (int i = 0; i < points.Length / 3; i++)
                {
                    int index = i*3;
                    triangle[0] = points[index + 0];
                    triangle[1] = points[index + 1];
                    triangle[2] = points[index + 2];
                    graphics.FillPolygon(cachedBrush, triangle);
                }
            }
            else if (primitiveType == Renderer.PrimitiveType.LineList)
            {
                cachedPen.Color = Color.FromArgb(vertices[0].color);

                PointF[] points = GetPoints(vertices);

                // Vertices are consumed in pairs, so the array must hold an even count.
                for (int i = 0; i < points.Length; i += 2)
                {
                    graphics.DrawLine(cachedPen, points[i], points[i + 1]);
                }
            }
        }

        /// <summary>
        /// Performs the needed release of all resources associated with this instance.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (cachedBrush != null)
                {
                    cachedBrush.Dispose();
                    // ReSharper disable once RedundantAssignment
                    cachedBrush = null;
                }
                if (cachedPen != null)
                {
                    cachedPen.Dispose();
                    // ReSharper disable once RedundantAssignment
                    cachedPen = null;
                }
                // Only the reference to the graphics object is dropped; the object itself is not
                // disposed here.
                this.graphics = null;
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Copies only the x and y of each vertex; colour is read separately from the first vertex.
        /// </summary>
        private static PointF[] GetPoints(Renderer.Vertex[] vertices)
        {
            PointF[] points = new PointF[vertices.Length];
            for (int i = 0; i < vertices.Length; i++)
            {
                points[i] = new PointF(vertices[i].x, vertices[i].y);
            }

            return points;
        }
    }

	/// <summary>
	/// Accepts and discards all primitives while keeping the same lifecycle as the other renderers.
	/// </summary>
	[DoNotUseOutsideAssembly]
    internal class PrimitiveRendererNull : PrimitiveRenderer
    {
        public PrimitiveRendererNull(RenderContext ctx)
            : base(ctx)
        {
        }

        internal override void AddPrimitives(Renderer.Vertex[] vertices, int primitiveCount)
        {
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
