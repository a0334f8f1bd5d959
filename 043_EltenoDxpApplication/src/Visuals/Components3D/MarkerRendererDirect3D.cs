/*
 * Sends marker shapes and marker instances to the Direct3D renderer. SetShapes copies each shape's
 * mesh into native vertex, normal and triangle arrays and registers them in list order between
 * BeginShapes and EndShapes. Each marker is a position, size, shape index and ARGB colour. Markers
 * are batched in a fixed 100-entry array that is flushed when full and once more by Dispose, which
 * then closes the batch with EndMarkers.
 */
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using System.Collections.Generic;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.Components3D
{
    [DoNotUseOutsideAssembly]
    internal sealed class MarkerRendererDirect3D : MarkerRenderer3D
    {
        public MarkerRendererDirect3D(RenderContext3D renderContext)
            : base(renderContext)
        {
            markers = new Marker3DNative[bufferSize];
            currentOffset = 0;
            RenderContextDirect3D.Renderer3D.BeginMarkers(bufferSize);
        }

        public RenderContextDirect3D RenderContextDirect3D
        {
            get { return RenderContext3D as RenderContextDirect3D; }
        }

        protected override void SetShapesCore(IList<Shape3D> shapes)
        {
            // BeginShapes receives the total count first, and the loop then adds every shape in
            // the list in order.
            RenderContextDirect3D.Renderer3D.BeginShapes(shapes.Count);

            foreach (Shape3D shape3D in shapes)
            {
                Mesh mesh = shape3D.Mesh;

                Point3DNative[] vertices = new Point3DNative[mesh.Vertices.Count];
                for (int i = 0; i < mesh.Vertices.Count; i++)
                    vertices[i] = new Point3DNative(mesh.Vertices[i]);

                Vector3DNative[] normals = new Vector3DNative[mesh.Normals.Count];
                for (int i = 0; i < mesh.Normals.Count; i++)
                    normals[i] = new Vector3DNative(mesh.Normals[i]);

                IndexedTriangle3DNative[] triangles = new IndexedTriangle3DNative[mesh.Triangles.Count];
                for (int i = 0; i < mesh.Triangles.Count; i++)
                    triangles[i] = new IndexedTriangle3DNative(mesh.Triangles[i]);

                // Each array is passed with its own length, since a mesh's vertex, normal and
                // triangle counts can differ.
                RenderContextDirect3D.Renderer3D.AddShape(vertices.Length, vertices, normals.Length, normals, triangles.Length, triangles);
            }

            RenderContextDirect3D.Renderer3D.EndShapes();
        }

        protected override void AddMarkerCore(Point3D point, ColorInfo color, float markerSize, int shapeIndex)
        {
            // The entry is filled in place in the next slot of the preallocated array, and that
            // array is reused across flushes.
            markers[currentOffset].Set(
                point.X, point.Y, point.Z,
                markerSize,
                shapeIndex,
                color.ToArgb());
            currentOffset++;
            if (currentOffset >= markers.Length)
            {
                Flush();
                currentOffset = 0;
            }
        }

        public void Flush()
        {
            using (Timing.BeginBlock("MarkerRendererDirect3D.Flush"))
            {
                RenderContextDirect3D.Renderer3D.AddMarkers(currentOffset, markers);
                currentOffset = 0;
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Flushing before EndMarkers sends the final partial batch, for example the last 30 of
            // 230 markers.
            Flush();

            RenderContextDirect3D.Renderer3D.EndMarkers();
        }

        private Marker3DNative[] markers;
        private const int bufferSize = 100;
        private int currentOffset;
    }
}
