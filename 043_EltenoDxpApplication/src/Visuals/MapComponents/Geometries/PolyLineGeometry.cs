/*
 * Combines several LineGeometry parts into one shape and draws each part in turn with the same
 * pen. Its bounding box is either supplied or merged from the parts.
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
	internal sealed class PolyLineGeometry : Geometry {
		private IList<LineGeometry> lines;

		internal PolyLineGeometry(IList<LineGeometry> lines, BoundingBox boundingBox) : base(boundingBox ?? CalculateBoundingBox(lines)) {
			// The list is kept by reference, not copied, so Lines exposes the caller's collection.
			this.lines = lines;
		}

		internal override void Render(SfGraphics graphics, SfPen pen, SfBrush fill, SfBrush background) {
			foreach (var line in lines) {
				line.Render(graphics, pen, fill, background);
			}
		}

		internal IList<LineGeometry> Lines {
			get { return lines; }
		}
        /// <summary>
        /// Recomputes each line's box from its raw Points rather than reading its stored
        /// BoundingBox, then widens the running limits. For lines spanning X 0..2 and 1..5, the
        /// result spans X 0..5.
        /// </summary>
        internal static BoundingBox CalculateBoundingBox(IList<LineGeometry> lines) {
            double xMin = double.MaxValue, xMax = double.MinValue,
                yMin = double.MaxValue, yMax = double.MinValue;
            int noOfPoints = 0;
            foreach (LineGeometry line in lines) {
                BoundingBox lineBox = LineGeometry.CalculateBoundingBox(line.Points);
                xMin = Math.Min(xMin, lineBox.X.Low);
                xMax = Math.Max(xMax, lineBox.X.High);
                yMin = Math.Min(yMin, lineBox.Y.Low);
                yMax = Math.Max(yMax, lineBox.Y.High);
                noOfPoints++;
            }
            // An empty list returns a default BoundingBox.
            return noOfPoints == 0 ? new BoundingBox() :
                new BoundingBox(xMin, yMin, xMax, yMax);
        }
	}
}
