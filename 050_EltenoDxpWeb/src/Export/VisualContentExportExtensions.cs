/*
 * Resolves the export context for visual content through the document's view registry, casting the
 * content to DocumentNode to reach its context. When the registry yields no context, it falls back
 * to a generic ExportContext over VisualContent.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Export
{
    [DoNotUseOutsideAssembly]
    internal static class VisualContentExportExtensions
    {
        public static ExportContext GetExportContext(this VisualContent visualContent)
        {
            var exportContext = ((DocumentNode)visualContent).Context.GetService<ViewRegistry>().CreateView<ExportContext>(visualContent);
            if (exportContext == null)
            {
                return new ExportContext<VisualContent>(visualContent);
            }

            return exportContext;
        }
    }
}
