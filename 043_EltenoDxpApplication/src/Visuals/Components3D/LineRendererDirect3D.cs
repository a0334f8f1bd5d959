/*
 * Batches coloured line segments for the Direct3D renderer in a fixed 100-entry array. The
 * constructor opens a line batch sized to that buffer, and each added line fills the next slot. A
 * full buffer is flushed to the renderer, and Dispose flushes whatever remains and then closes the
 * batch.
 */
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.Components3D
{
    [DoNotUseOutsideAssembly]
    internal sealed class LineRendererDirect3D : LineRenderer3D
    {
        public LineRendererDirect3D(RenderContext3D renderContext)
            : base(renderContext)
        {
            lines = new Line3DNative[bufferSize];
            currentOffset = 0;
            RenderContextDirect3D.Renderer3D.BeginLines(bufferSize);
        }

        public RenderContextDirect3D RenderContextDirect3D
        {
            get { return RenderContext3D as RenderContextDirect3D; }
        }

        protected override void AddLineCore(Point3D start, Point3D end, ColorInfo color)
        {
            lines[currentOffset].Set(
                start.X, start.Y, start.Z,
                end.X, end.Y, end.Z,
                color.ToArgb());
            currentOffset++;
            // For example, 250 lines are flushed here twice in groups of 100, and Dispose flushes
            // the last 50.
            if (currentOffset >= lines.Length)
            {
                Flush();
                currentOffset = 0;
            }
        }

        public void Flush()
        {
            using (Timing.BeginBlock("LineRendererDirect3D.Flush"))
            {               
                // Only the first currentOffset entries are new. The whole array is passed with
                // that count, and the count can be zero when the buffer was just emptied.
                RenderContextDirect3D.Renderer3D.AddLines(currentOffset, lines);
                currentOffset = 0;
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            Flush();

            RenderContextDirect3D.Renderer3D.EndLines();
        }

        private Line3DNative[] lines;
        private const int bufferSize = 100;
        private int currentOffset;
    }
}
