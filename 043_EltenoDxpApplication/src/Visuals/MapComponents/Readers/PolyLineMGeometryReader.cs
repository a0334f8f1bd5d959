/*
 * Parses a PolyLineM record body with the polyline read order: bounding box, part and point
 * counts, part offsets, then points. SplitIntoParts groups the points per part, and each group is
 * wrapped as a LineGeometry inside a PolyLineGeometry.
 */
namespace Elteno.Dxp.Application.Visuals.MapComponents.Readers
{
    using System.Collections.Generic;

    using Elteno.Dxp.Application.Visuals.MapComponents.Geometries;
    using Elteno.Dxp.Internal;

    [DoNotUseOutsideAssemblyAttribute]
    internal sealed class PolyLineMGeometryReader : GeometryReader
    {
        protected override ShapeFileType ShapeFileType => ShapeFileType.PolyLineM;

        protected override Geometry ParseCore()
        {
            var boundingBox = this.ReadBoundingBox();

            var numParts = this.ReadInt();
            var numPoints = this.ReadInt();

            var parts = this.ReadParts(numParts);
            var points = this.ReadPoints(numPoints);

            // Each part value is the start index of its part in the point list; for example,
            // offsets 0 and 2 over 6 points give groups of 2 and 4 points.
            var partList = SplitIntoParts(parts, points);

            var lines = new List<LineGeometry>();
            foreach (var part in partList)
            {
                lines.Add(new LineGeometry(part));
            }

            return new PolyLineGeometry(lines, boundingBox);
        }
    }
}
