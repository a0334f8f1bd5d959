/*
 * Tracks a map label while the user drags it: it keeps the label's starting centre, the point
 * where it was picked up and the latest pointer position. The constructor copies everything from a
 * MovedMapLabel, and UpdatePosition changes only the pointer position. From that pointer position,
 * Render draws the label text with a glow, and TryGetMovedGeoCenterPoint converts the dragged
 * centre back into a geographic point through the MapLayout.
 */
using System;
using System.Drawing;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Labels;
using Elteno.Dxp.Application.Visuals.MapComponents;
using Elteno.Dxp.Application.Visuals.MapComponents.Geometries;
using Elteno.Dxp.Application.Visuals.MapComponents.Rendering;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.Styles;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
    internal class MapLabel
    {
        /// <summary>
        /// Vector from the label centre to the pick point, so the label keeps the same grip under
        /// the pointer while it moves.
        /// </summary>
        private readonly PointF pickOffset;
        private readonly PointF initialPoint;
        private readonly string labelText;
        private readonly CategoryKey labelKey;
        private readonly SfFont font;
        private readonly MapLayout mapLayout;
        private readonly PointF labelCenterPoint;
        private readonly RectangleF bounds;
        private readonly ColorInfo textColor;
        private readonly ColorInfo glowColor;

        private PointF currentPoint;

        public MapLabel(MovedMapLabel label)
        {
            currentPoint = label.PickPoint;
            initialPoint = label.PickPoint;
            labelCenterPoint = label.CenterPoint;
            // Example: centre (100,50) picked at (110,55) gives an offset of (10,5).
            pickOffset = new PointF(label.PickPoint.X - label.CenterPoint.X,
                                    label.PickPoint.Y - label.CenterPoint.Y);
            labelText = label.LabelText;
            labelKey = label.LabelKey;
            font = label.Font;
            mapLayout = label.MapLayout;
            // Bounds start at the origin, so points are tested in the map panel's own pixel space
            // and not in the map's screen position.
            bounds = new RectangleF(0, 0, label.MapBounds.Width, label.MapBounds.Height);
            textColor = label.TextColor;
            glowColor = label.GlowColor;
        }

        internal CategoryKey LabelKey
        {
            get { return labelKey; }
        }

        /// <summary>
        /// Shifts the original centre by how far the pointer has moved since pick-up. The result is
        /// constrained by the helper, and if it still lies outside the panel bounds the method
        /// returns false with a default point. Otherwise the pixel centre is converted to a
        /// geographic point.
        /// </summary>
        internal bool TryGetMovedGeoCenterPoint(out Elteno.Dxp.Application.Visuals.MapComponents.Geometries.Point movedPoint)
        {
            // Dragging from (110,55) to (130,60) gives a delta of (20,5), moving centre (100,50)
            // to (120,55).
            var delta = new SizeF(currentPoint.X - initialPoint.X, currentPoint.Y - initialPoint.Y);
            var newCenter = PointF.Add(labelCenterPoint, delta);
            newCenter = LabelCalculationHelper.GetConstrainedPointInsidePanelBounds(bounds, newCenter);
            if (!bounds.Contains(newCenter))
            {
                movedPoint = default(Elteno.Dxp.Application.Visuals.MapComponents.Geometries.Point);
                return false;
            }
            var geoPoint = mapLayout.PixelPointToGeoPoint(newCenter);
            movedPoint = geoPoint;
            return true;
        }

        internal void UpdatePosition(PointF newPoint)
        {
            currentPoint = newPoint;
        }

        internal void Render(RenderContext ctx)
        {
            using (ctx.UseFont(font))
            using (ctx.UseNewStringFormat(false))
            {
                var size = Size.Ceiling(ctx.MeasureString(labelText, 0));
                // Pointer minus pick offset equals the original centre plus the drag delta, the
                // same centre TryGetMovedGeoCenterPoint computes. With the example numbers:
                // (130,60) - (10,5) = (120,55).
                var constrainedPoint = LabelCalculationHelper.GetConstrainedPointInsidePanelBounds(bounds, new PointF(currentPoint.X - pickOffset.X, currentPoint.Y - pickOffset.Y));
                // Centres the measured text box on that point. The size was rounded up by
                // Size.Ceiling, so the text is not clipped.
                var upperLeftPoint = new PointF(constrainedPoint.X - size.Width / 2, constrainedPoint.Y - size.Height / 2);
                var rectangle = new Rectangle(System.Drawing.Point.Round(upperLeftPoint), Size.Round(size));
                ctx.DrawStringWithGlow(textColor, glowColor, labelText, rectangle);
            }
        }
    }
}
