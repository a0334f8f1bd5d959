/*
 * Stores rings of coordinate pairs as an array. Each ring is filled with either the fill or the
 * background brush depending on its winding, then outlined with the pen. Winding is computed once
 * at construction and kept in a bit array parallel to the rings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Drawing;
using System.Collections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Geometries {
	[DoNotUseOutsideAssembly]
	internal class PolygonGeometry : Geometry {
        private Pair<double, double>[][] polygons;

		private BitArray clockwise;

        internal PolygonGeometry(List<Pair<double, double>[]> polygons, BoundingBox boundingBox)
            : base(boundingBox ?? CalculateBoundingBox(polygons)) {
            this.polygons = polygons.ToArray();
			// Must run after polygons is assigned, since it sizes the bit array from it.
			ComputeClockwise();
        }

		internal override void Render(SfGraphics graphics, SfPen pen, SfBrush fill, SfBrush background) {
			// counter indexes clockwise in step with the ring being drawn.
			int counter = 0;
			foreach (var polygon in polygons) {
				System.Drawing.PointF[] points = new System.Drawing.PointF[polygon.Length];
				for (int i = 0; i < polygon.Length; i++) {
					points[i] = new System.Drawing.PointF((float)polygon[i].First, (float)polygon[i].Second);
				}
				// Catch overflow exceptions
				try {
					SfBrush currBrush = clockwise[counter] ? fill : background;
					graphics.FillPolygon(currBrush, points);
					graphics.DrawPolygon(pen, points);
				} catch (OverflowException) { }
				counter++;
			}
		}

        internal Pair<double, double>[][] Polygons {
            get { return polygons; }
        }

        internal static BoundingBox CalculateBoundingBox(List<Pair<double, double>[]> polygons) {
            double xMin = double.MaxValue, xMax = double.MinValue,
                yMin = double.MaxValue, yMax = double.MinValue;
            int noOfPoints = 0;
            foreach (Pair<double, double>[] polygon in polygons) {
                BoundingBox lineBox = LineGeometry.CalculateBoundingBox(polygon);
                xMin = Math.Min(xMin, lineBox.X.Low);
                xMax = Math.Max(xMax, lineBox.X.High);
                yMin = Math.Min(yMin, lineBox.Y.Low);
                yMax = Math.Max(yMax, lineBox.Y.High);
                noOfPoints++;
            }
            return noOfPoints == 0 ? new BoundingBox() :
                new BoundingBox(xMin, yMin, xMax, yMax);
        }

		private void ComputeClockwise() {
			clockwise = new BitArray(polygons.Length);
			for (int i = 0; i < polygons.Length; i++) {
				var currPolygon = polygons[i];
				clockwise.Set(i, IsClockwise(currPolygon));
			}
		}

		/// <summary>
		/// Shoelace sum over consecutive points, without adding the last-to-first edge; a negative
		/// sum means clockwise. For (0,0),(0,1),(1,1),(1,0) the terms are 0, -1 and -1, giving -2,
		/// so the result is true. Rings with fewer than two points sum to 0 and count as not
		/// clockwise.
		/// </summary>
		private static bool IsClockwise(Pair<double, double>[] points) {
			double sum = 0;
			for (int i = 0; i < points.Length - 1; i++) {
				sum += points[i].First * points[i + 1].Second - points[i + 1].First * points[i].Second;
			}
			return sum < 0;
		}
	}
}
