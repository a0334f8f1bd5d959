/*
 * Parses a point record body as two consecutive doubles, x first and then y, and returns a
 * PointGeometry built from them; swapping the two reads would transpose the coordinates.
 */
namespace Elteno.Dxp.Application.Visuals.MapComponents.Readers
{
    using Elteno.Dxp.Application.Visuals.MapComponents.Geometries;
    using Elteno.Dxp.Internal;

    [DoNotUseOutsideAssemblyAttribute]
    internal sealed class PointGeometryReader : GeometryReader
    {
        protected override ShapeFileType ShapeFileType => ShapeFileType.Point;

        protected override Geometry ParseCore()
        {
            var x = this.ReadDouble();
            var y = this.ReadDouble();

            return new PointGeometry(x, y);
        }
    }
}
