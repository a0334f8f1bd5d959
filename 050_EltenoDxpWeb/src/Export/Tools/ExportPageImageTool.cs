/*
 * Exports a whole page as a PNG. The image takes the full size of the current layout, the file is
 * named after the page title, and the shared visual settings are wrapped in page render settings.
 */
using System.Drawing;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Export.Tools
{
    [DoNotUseOutsideAssembly]
    internal sealed class ExportPageImageTool : ExportImageTool<Page>
    {
        public ExportPageImageTool()
            : base(() => WebControlResources.ExportPageImageTool)
        {
        }

        protected override Size DetermineSize(Page context, VisualizationAreaLayout layout)
        {
            return layout.Size;
        }

        protected override string GetFileName(Page context)
        {
            return context.Title;
        }

        protected override RenderResult Render(Page context, RenderResultSettings resultSettings, VisualRenderSettings settings)
        {
            var pageSettings = new PageRenderSettings();
            pageSettings.VisualRenderSettings = settings;

            // Rendering is synchronous, so the base class gets a finished image before it checks
            // validity.
            var image = context.RenderSync(resultSettings, pageSettings);
            return image;
        }
    }
}
