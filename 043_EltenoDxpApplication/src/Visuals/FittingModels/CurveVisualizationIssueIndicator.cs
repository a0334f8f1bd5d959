/*
 * Draws a scatter-plot curve issue indicator: when a color and positive width are set, each stored
 * polyline segment is stroked twice with anti-aliasing, first with a wider black pen and then with
 * the styled pen, after which the panel-level indicator is drawn for the same bounds.
 */
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
	/// <summary>
	/// Visualization issue indicator for a line in the scatter plot visualization.
	/// </summary>
	[Immutable]
	internal class CurveVisualizationIssueIndicator : VisualizationIssueIndicator
	{
		private readonly List<IList<PointF>> segments;
		private readonly ColorInfo color;
		private readonly float width;
		private readonly LineStyle lineStyle;

		public CurveVisualizationIssueIndicator(RectangleF panelBounds, IList<IList<PointF>> segments, ColorInfo color, float width, LineStyle lineStyle) : base(panelBounds)
		{
			// Copies the outer list, so later changes to the caller's list do not change which
			// segments are drawn.
			this.segments = new List<IList<PointF>>(segments);
			this.color = color;
			this.width = width;
			this.lineStyle = lineStyle;
		}

		public override void Render(RenderContext ctx)
		{
			// Only the curve is skipped for a default color or non-positive width; the panel
			// indicator below is still drawn.
			if (color != default(ColorInfo) && width > 0)
			{
				using (ctx.UseAntiAlias(true))
				{
					using (SfPen outlinePen = new SfPen(Color.Black, width + 4))
					using (SfPen pen = LineStyleRenderer.CreatePen(color, width, lineStyle))
					{
						foreach (List<PointF> segment in segments)
						{
							using (SfGraphicsPath gPath = new SfGraphicsPath())
							{
								gPath.AddLines(segment.ToArray());
								// Black goes first so the styled stroke sits on top; for width 2
								// the outline is 6 wide, leaving a 2-unit border on each side.
								ctx.DrawPath(outlinePen, gPath);
								ctx.DrawPath(pen, gPath);
							}
						}
					}
				}
			}
			new PanelVisualizationIssueIndicator(this.PanelBounds).Render(ctx);
		}
	}
}
