/*
 * Groups point geometries into one shape whose bounding box is either supplied or computed from
 * the points. It renders by asking each point to draw itself with the same pen and brushes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Drawing;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Geometries {
	[DoNotUseOutsideAssembly]
	internal sealed class MultiPointGeometry : Geometry {
        private List<PointGeometry> points;

        internal MultiPointGeometry(IEnumerable<PointGeometry> points, BoundingBox boundingBox)
            : base(boundingBox ?? CalculateBoundingBox(points)) {
            // Copies the points into a private list, so adding to or removing from the caller's
            // collection later does not change this shape.
            this.points = new List<PointGeometry>();
            foreach (PointGeometry point in points) this.points.Add(point);
            
        }

        internal IList<PointGeometry> Points {
            get { return points; }
        }

		internal override void Render(SfGraphics graphics, SfPen pen, SfBrush fill, SfBrush background) {
			foreach (var point in points) {
				point.Render(graphics, pen, fill, background);
			}
		}

        internal static BoundingBox CalculateBoundingBox(IEnumerable<PointGeometry> points){
            double xMin = double.MaxValue, xMax = double.MinValue,
                yMin = double.MaxValue, yMax = double.MinValue;
            int noOfPoints = 0;
            foreach (PointGeometry point in points) {
                xMin = Math.Min(xMin, point.X);
                xMax = Math.Max(xMax, point.X);
                yMin = Math.Min(yMin, point.Y);
                yMax = Math.Max(yMax, point.Y);
                noOfPoints++;
            }
            // No points gives a default BoundingBox instead of inverted MaxValue/MinValue limits.
            return noOfPoints == 0 ? new BoundingBox() :
                new BoundingBox(xMin, yMin, xMax, yMax);
        }
	}
}
