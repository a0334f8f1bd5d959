/*
 * Forwards labels to the Direct3D renderer held by a RenderContextDirect3D. The constructor opens
 * a label batch with BeginLabels, each label's corners are converted to native points and passed
 * with its bitmap, and Dispose closes the batch with EndLabels.
 */
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Components3D
{
    [DoNotUseOutsideAssembly]
    internal sealed class LabelRendererDirect3D : LabelRenderer3D
    {
        public LabelRendererDirect3D(RenderContext3D renderContext)
            : base(renderContext)
        {
            RenderContextDirect3D.Renderer3D.BeginLabels();
        }

        public RenderContextDirect3D RenderContextDirect3D
        {
            get { return RenderContext3D as RenderContextDirect3D; }
        }

        protected override void AddLabelCore(Point3D topLeft, Point3D topRight, Point3D bottomLeft, Point3D bottomRight, SfBitmap bitmap)
        {
            RenderContextDirect3D.Renderer3D.AddLabel(new Point3DNative(topLeft), new Point3DNative(topRight), new Point3DNative(bottomLeft), new Point3DNative(bottomRight), bitmap);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // EndLabels runs only through Dispose, so each instance has to be disposed to pair
            // with the constructor's BeginLabels.
            RenderContextDirect3D.Renderer3D.EndLabels();
        }
    }
}
