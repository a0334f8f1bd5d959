/*
 * Base for issue markers that subclasses draw into a render context; each marker keeps the panel
 * bounds given at construction and shares one fixed black color.
 */
namespace Elteno.Dxp.Application.Visuals.Components
{
	using System.Drawing;
	using Elteno.Dxp.Framework.DocumentModel;

	[Immutable]
	internal abstract class VisualizationIssueIndicator
	{
		private readonly RectangleF panelBounds;

		public VisualizationIssueIndicator(RectangleF panelBounds)
		{
			this.panelBounds = panelBounds;
		}

		public abstract void Render(RenderContext ctx);

		public RectangleF PanelBounds
		{
			get { return this.panelBounds; }
		}

		protected static Color IndicatorColor
		{
			get { return Color.Black; }
		}
	}
}
