using System.Drawing;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Components
{
    /// <summary>
    /// Represents a visualization issue regarding a plot panel.
    /// </summary>
    [Immutable]
    internal class PanelVisualizationIssueIndicator : VisualizationIssueIndicator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PanelVisualizationIssueIndicator"/> class.
        /// </summary>
        /// <param name="panelBounds">The bounds of the plot panel that this issue indicator corresponds to.</param>
        public PanelVisualizationIssueIndicator(RectangleF panelBounds) : base(panelBounds) { }

        /// <summary>
        /// Render both the panel indicator and details.
        /// </summary>
        /// <param name="ctx">The Plot2dRenderContext to draw on.</param>
        public override void Render(RenderContext ctx)
        {
            var bounds = new RectangleF(PanelBounds.Location, PanelBounds.Size);
            bounds.Inflate(-2, -2);
            using (ctx.UseAntiAlias(true))
            using (var pen = new SfPen(VisualizationIssueIndicator.IndicatorColor, 3))
            {
                ctx.DrawRoundRectangle(pen, bounds, 3);
            }
        }
    }
}
