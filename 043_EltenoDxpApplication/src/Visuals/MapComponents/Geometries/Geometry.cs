/*
 * Abstract base for map shapes. It holds a bounding box fixed at construction and offers Render
 * and RenderHighlight hooks that do nothing unless a subclass overrides them.
 */
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Geometries {
	[DoNotUseOutsideAssembly]
	internal abstract class Geometry {

		private BoundingBox boundingBox;

		internal Geometry(BoundingBox boundingBox) {
			this.boundingBox = boundingBox;
		}

		public BoundingBox BoundingBox {
			get { return boundingBox; }
		}

		internal virtual void Render(SfGraphics graphics, SfPen pen, SfBrush fill, SfBrush background) { }
		internal virtual void RenderHighlight(SfGraphics graphics, SfPen thickPen, SfPen thinPen) { }
	}
}
