/*
 * Parses a polygon record body in the fixed order bounding box, part count, point count, part
 * offsets, points. SplitIntoParts turns the flat point list into one sequence per ring for
 * PolygonGeometry. The class is left unsealed because the M and Z readers derive from it.
 */
namespace Elteno.Dxp.Application.Visuals.MapComponents.Readers
{
    using Elteno.Dxp.Application.Visuals.MapComponents.Geometries;
    using Elteno.Dxp.Internal;

    [DoNotUseOutsideAssemblyAttribute]
    internal class PolygonGeometryReader : GeometryReader
    {
        protected override ShapeFileType ShapeFileType => ShapeFileType.Polygon;

        protected override Geometry ParseCore()
        {
            var boundingBox = this.ReadBoundingBox();

            var numParts = this.ReadInt();
            var numPoints = this.ReadInt();

            var parts = this.ReadParts(numParts);
            var points = this.ReadPoints(numPoints);

            return new PolygonGeometry(SplitIntoParts(parts, points), boundingBox);
        }
    }
}
