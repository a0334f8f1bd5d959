/*
 * Holds an open line as an array of (First, Second) coordinate pairs. It computes the bounding box
 * before storing the array and draws the points as one connected polyline.
 */
using System;
using System.Linq;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Drawing;
using System.Drawing;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Geometries {
	[DoNotUseOutsideAssembly]
	internal sealed class LineGeometry : Geometry {
        private Pair<double, double>[] points;

		public LineGeometry(Pair<double, double>[] points)
			: base(CalculateBoundingBox(points)) {
			this.points = points;
		}

		/// <summary>
		/// Scans every pair once, using First as X and Second as Y. For (1,5),(3,2) it yields X
		/// 1..3 and Y 2..5.
		/// </summary>
		internal static BoundingBox CalculateBoundingBox(Pair<double, double>[] points) {
			double xMin = double.MaxValue, xMax = double.MinValue,
				yMin = double.MaxValue, yMax = double.MinValue;
			int noOfPoints = 0;
			foreach (Pair<double, double> point in points) {
				xMin = Math.Min(xMin, point.First);
				xMax = Math.Max(xMax, point.First);
				yMin = Math.Min(yMin, point.Second);
				yMax = Math.Max(yMax, point.Second);
				noOfPoints++;
			}
			// An empty array yields a default BoundingBox rather than one built from the untouched
			// MaxValue/MinValue seeds.
			return noOfPoints == 0 ? new BoundingBox() : 
                new BoundingBox(xMin, yMin, xMax, yMax);
		}

		internal override void Render(SfGraphics graphics, SfPen pen, SfBrush fill, SfBrush background) {
            PointF[] geometryPoints = new PointF[points.Length];
            for (int i = 0; i < points.Length; i++) {
                geometryPoints[i] = new PointF((float) points[i].First, (float) points[i].Second);
            }
            graphics.DrawLines(pen, geometryPoints);
		}

        public Pair<double, double>[] Points { get { return points; } }
	}
}
