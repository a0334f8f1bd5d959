/*
 * Parses a PointZ record body by reading x, y, z and a measure in that order, then returns a
 * PointGeometry located at x and y.
 */
namespace Elteno.Dxp.Application.Visuals.MapComponents.Readers
{
    using Elteno.Dxp.Application.Visuals.Components;
    using Elteno.Dxp.Application.Visuals.MapComponents.Geometries;
    using Elteno.Dxp.Internal;

    [DoNotUseOutsideAssemblyAttribute]
    internal sealed class PointZGeometryReader : GeometryReader
    {
        protected override ShapeFileType ShapeFileType => ShapeFileType.PointZ;

        protected override Geometry ParseCore()
        {
            var x = this.ReadDouble();
            var y = this.ReadDouble();

            var z = this.ReadDouble();
            var measure = this.ReadDouble();

            // The box is degenerate: a point at (2, 7) gets the box (2, 7, 2, 7), with zero width
            // and height.
            return new PointGeometry(x, y, new BoundingBox(x, y, x, y));
        }
    }
}
