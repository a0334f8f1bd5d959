/*
 * Represents several polygons, each a list of coordinate-pair rings, kept as given. Without a
 * supplied box, the bounds are merged from every ring's box. No rendering is overridden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Geometries {
	[DoNotUseOutsideAssembly]
	internal class MultiPolygonGeometry : Geometry {
        public MultiPolygonGeometry(List<List<Pair<double, double>[]>> polygons, BoundingBox boundingBox)
            : base(boundingBox ?? CalculateBoundingBox(polygons)) {
            PolygonGeometries = polygons;
            // BoundingBoxValue keeps the argument exactly as passed, so it is null whenever the
            // base box had to be computed.
            BoundingBoxValue = boundingBox;
        }

        internal List<List<Pair<double, double>[]>> PolygonGeometries { get;  private set; }

        internal BoundingBox BoundingBoxValue { get;  private set; }

        internal static BoundingBox CalculateBoundingBox(List<List<Pair<double, double>[]>> polygons) {
            double xMin = double.MaxValue, xMax = double.MinValue,
                yMin = double.MaxValue, yMax = double.MinValue;
            int noOfPoints = 0;
            foreach (List<Pair<double, double>[]> polygon in polygons) {
                foreach(Pair<double, double>[] points in polygon) {
                    // Each ring's box comes from LineGeometry's scan and widens the running
                    // limits. Here noOfPoints counts rings, not points.
                    BoundingBox lineBox = LineGeometry.CalculateBoundingBox(points);
                    xMin = Math.Min(xMin, lineBox.X.Low);
                    xMax = Math.Max(xMax, lineBox.X.High);
                    yMin = Math.Min(yMin, lineBox.Y.Low);
                    yMax = Math.Max(yMax, lineBox.Y.High);
                    noOfPoints++;
                }
            }
            // With no rings at all, the result is a default BoundingBox.
            return noOfPoints == 0 ? new BoundingBox() :
                new BoundingBox(xMin, yMin, xMax, yMax);
        }
	}
}
