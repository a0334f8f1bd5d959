/*
 * Draws a single marker shape into the given bounds. It builds a temporary scatter marker from the
 * item's location, size and color and lets that marker draw itself into an export render context,
 * which is disposed afterwards.
 */
using System.Drawing;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
    internal sealed class MarkerShapeRenderer
    {
        MarkerShape markerShape;

        public MarkerShapeRenderer(MarkerShape shape)
        {
            markerShape = shape;
        }

		public void Render(SfGraphics g, DrawableItemAttributes attributes, RectangleF bounds)
		{
			Robustness.ValidateArgumentNotNull("attributes", attributes);

			using (RenderContext context = new RenderContext(g, false, bounds, null, RenderPurpose.Export))
			{
				var marker = new ScatterLayer.Marker(null, null);
				marker.X = attributes.Location.X;
				marker.Y = attributes.Location.Y;
				// Only the height of the attributes is used as the marker size.
				marker.Size = attributes.Size.Height;
				marker.Color = attributes.Color;
				marker.SetShape(0, markerShape);
				marker.Draw(context);
			}
		}
    }
}
