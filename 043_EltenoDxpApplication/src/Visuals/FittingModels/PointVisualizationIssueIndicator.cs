/*
 * Draws the warning marker for a reference point that has a visualization issue. The marker is a
 * half-transparent white disc with an indicator-colored ring around the point's own marker shape.
 * The panel indicator is drawn afterwards, every time.
 */
using System.Drawing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Application.Visuals.Components;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
    /// <summary>
    /// Used to render an visualization issue indicator for a ReferencePoint.
    /// </summary>
    [ImmutableAttribute()]
    internal class PointVisualizationIssueIndicator : VisualizationIssueIndicator
    {
        /// <summary>
        /// The color, location, size and shape are fixed at construction, in line with the type
        /// being immutable.
        /// </summary>
        private readonly ColorInfo color;
        private readonly PointF location;
        private readonly SizeF shapeSize;
        private readonly MarkerShape shape;

        /// <summary>
        /// Panel bounds go to the base, which the panel indicator drawn at the end of Render uses.
        /// </summary>
        public PointVisualizationIssueIndicator(RectangleF panelBounds, MarkerShape shape, ColorInfo color, PointF location, SizeF shapeSize) : base(panelBounds) 
        {
            this.shape = shape;
            this.color = color;
            this.location = location;
            this.shapeSize = shapeSize;
        }

        /// <summary>
        /// Renders an indicator whose shape in centered over the reference point for matching panel.
        /// </summary>
        public override void Render(RenderContext ctx)
        {
            // The point marker is skipped when the color is transparent, when the location is
            // (0,0) or when the size is zero. PointF.IsEmpty is true only for (0,0), so a point at
            // the origin is skipped too.
            if (!this.color.IsTransparent && !this.location.IsEmpty && !this.shapeSize.IsEmpty)
            {
                // A rectangle the size of the shape, centered on the location.
                RectangleF rect = 
                    new RectangleF(
                        this.location.X - this.shapeSize.Width / 2.0f, 
                        this.location.Y - this.shapeSize.Height / 2.0f, 
                        this.shapeSize.Width, 
                        this.shapeSize.Height);
    
                // Grows each side by 60% of the shape size, so the ring is 2.2 times the shape.
                // For a 10x10 shape at (50,50), the rectangle (45,45,10,10) becomes (39,39,22,22).
                rect.Inflate(this.shapeSize.Width * 0.6f, this.shapeSize.Height * 0.6f);

                using (ctx.UseAntiAlias(true))
                using (SfSolidBrush backgroundBrush = new SfSolidBrush(System.Drawing.Color.FromArgb(160, System.Drawing.Color.White)))
                using (SfPen pen = new SfPen(VisualizationIssueIndicator.IndicatorColor, 2.0f))
                {
                    // Fill comes before stroke so the ring stays visible. The marker is drawn
                    // last, on top of the white disc.
                    ctx.FillEllipse(backgroundBrush, rect);
                    ctx.DrawEllipse(pen, rect);

                    MarkerShapeRenderer shapeRenderer = new MarkerShapeRenderer(this.shape);
                    DrawableItemAttributes attributes = new DrawableItemAttributes(this.color, this.location, this.shapeSize);

                    shapeRenderer.Render(ctx.Graphics, attributes, ctx.Bounds);
                }
            }

            //Render the panel indicator
            new PanelVisualizationIssueIndicator(this.PanelBounds).Render(ctx);
        }
    }
}
