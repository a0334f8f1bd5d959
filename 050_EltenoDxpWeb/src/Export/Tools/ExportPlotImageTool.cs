/*
 * Exports a single visual as a PNG named after its title. A size passed to the constructor takes
 * precedence. Otherwise the size comes from the bounds of the visual's panel in the current page
 * layout.
 */
using System.Drawing;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Export.Tools
{
    [DoNotUseOutsideAssembly]
    internal sealed class ExportPlotImageTool : ExportImageTool<VisualContent>
    {
        private readonly Size imageSize;

        public ExportPlotImageTool()
            : this (Size.Empty)
        {
        }

        public ExportPlotImageTool(Size imageSize)
            : base(()=> WebControlResources.ExportPlotImageTool)
        {
            this.imageSize = imageSize;
        }

        protected override Size DetermineSize(VisualContent plot, VisualizationAreaLayout layout)
        {
            // Size.Empty, set by the parameterless constructor, means the panel is measured
            // instead.
            if (!imageSize.IsEmpty)
            {
                return imageSize;
            }

            var visual = plot.Visual;
            if (visual == null)
            {
                // With no visual, Size.Empty is passed on to the render settings.
                return Size.Empty;
            }

            // The panel is looked up on the page that contains this content, keyed by the visual
            // itself.
            var visualPanel = plot.Context.GetAncestor<Page>().VisualPanels[visual];
            return layout.GetBounds(visualPanel).Size;
        }

        protected override string GetFileName(VisualContent context)
        {
            return context.Title;
        }

        protected override RenderResult Render(VisualContent context, RenderResultSettings resultSettings, VisualRenderSettings settings)
        {
            return context.Visual.RenderSync(resultSettings, settings);
        }
    }
}
