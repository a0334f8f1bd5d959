/*
 * A single (x, y) location drawn as a small ellipse. Its bounding box is either supplied or a
 * zero-size box at the point.
 */
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Drawing;
using System.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Geometries {
	[DoNotUseOutsideAssembly]
	internal sealed class PointGeometry : Geometry {
        private double x;
        private double y;
		internal PointGeometry(double x, double y, BoundingBox boundingBox)
			: base(boundingBox) {
			this.x = x;
			this.y = y;
		}

        internal PointGeometry(double x, double y) : this(x, y, 
            new BoundingBox(x, y, x, y)) {
        }

		internal double X {
			get { return x; }
		}

		internal double Y {
			get { return y; }
		}

		internal override void Render(SfGraphics graphics, SfPen pen, SfBrush fill, SfBrush background) {
            // The ellipse's top-left corner sits at (x, y) and its size is five pen widths, so a
            // 2-unit pen gives a 10×10 ellipse.
            graphics.DrawEllipse(pen, new RectangleF(new PointF((float)x, (float)y), new SizeF(pen.Width * 5, pen.Width * 5)));
		}
	}
}
