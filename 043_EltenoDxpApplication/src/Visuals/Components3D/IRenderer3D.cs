/*
 * Defines three abstract batch renderers for a 3D scene: labels as textured quads, coloured line
 * segments, and markers drawn from a registered shape list. Each one wraps a RenderContext3D and
 * forwards its public Add or SetShapes calls to a protected abstract Core method that a backend
 * implements. Dispose() calls the virtual Dispose(true), which does nothing here. Subclasses
 * override it to finish their batch, so a renderer must be disposed once drawing is done.
 */
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Components3D
{
    [DoNotUseOutsideAssembly]
    internal abstract class LabelRenderer3D : System.IDisposable
    {
        private RenderContext3D renderContext3D;
        protected LabelRenderer3D(RenderContext3D renderContext3D)
        {
            this.renderContext3D = renderContext3D;
        }

        public RenderContext3D RenderContext3D
        {
            get { return renderContext3D; }
        }

        /// <summary>
        /// The corners are the quad's four 3D points in the order top-left, top-right, bottom-left,
        /// bottom-right, as BillboardLabels passes them from its billboard.
        /// </summary>
        public void AddLabel(Point3D topLeft, Point3D topRight, Point3D bottomLeft, Point3D bottomRight, SfBitmap bitmap)
        {
            AddLabelCore(topLeft, topRight, bottomLeft, bottomRight, bitmap);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected abstract void AddLabelCore(Point3D topLeft, Point3D topRight, Point3D bottomLeft, Point3D bottomRight, SfBitmap bitmap);

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    [DoNotUseOutsideAssembly]
    internal abstract class LineRenderer3D : System.IDisposable
    {
        private RenderContext3D renderContext3D;
        protected LineRenderer3D(RenderContext3D renderContext3D)
        {
            this.renderContext3D = renderContext3D;
        }

        public RenderContext3D RenderContext3D
        {
            get { return renderContext3D; }
        }

        public void AddLine(Point3D start, Point3D end, ColorInfo color)
        {
            AddLineCore(start, end, color);
        }

        /// <summary>
        /// A convenience overload that unpacks the Line3D's Start and End into the same core call.
        /// </summary>
        public void AddLine(Line3D line, ColorInfo color)
        {
            AddLineCore(line.Start, line.End, color);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected abstract void AddLineCore(Point3D start, Point3D end, ColorInfo color);

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    [DoNotUseOutsideAssembly]
    internal abstract class MarkerRenderer3D : System.IDisposable
    {
        private RenderContext3D renderContext3D;
        protected MarkerRenderer3D(RenderContext3D renderContext3D)
        {
            this.renderContext3D = renderContext3D;
        }

        public RenderContext3D RenderContext3D
        {
            get { return renderContext3D; }
        }

        /// <summary>
        /// Registers the shapes that AddMarker's shapeIndex chooses from; MarkerRendererDirect3D
        /// adds them in list order.
        /// </summary>
        public void SetShapes(System.Collections.Generic.IList<Shape3D> shapes)
        {
            SetShapesCore(shapes);
        }

        public void AddMarker(Point3D point, ColorInfo color, float markerSize, int shapeIndex)
        {
            AddMarkerCore(point, color, markerSize, shapeIndex);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected abstract void SetShapesCore(System.Collections.Generic.IList<Shape3D> shapes);

        protected abstract void AddMarkerCore(Point3D point, ColorInfo color, float markerSize, int shapeIndex);

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
