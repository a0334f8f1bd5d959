/*
 * Parses a MultiPointM record body with the same sequence as the plain multipoint reader: bounding
 * box, point count, then that many points. The result is returned as a MultiPointGeometry holding
 * the original box.
 */
namespace Elteno.Dxp.Application.Visuals.MapComponents.Readers
{
    using Elteno.Dxp.Application.Visuals.MapComponents.Geometries;
    using Elteno.Dxp.Internal;

    [DoNotUseOutsideAssemblyAttribute]
    internal sealed class MultiPointMGeometryReader : GeometryReader
    {
        protected override ShapeFileType ShapeFileType => ShapeFileType.MultiPointM;

        protected override Geometry ParseCore()
        {
            var boundingBox = this.ReadBoundingBox();
            var numPoints = this.ReadInt();

            return new MultiPointGeometry(this.ReadPoints(numPoints), boundingBox);
        }
    }
}
