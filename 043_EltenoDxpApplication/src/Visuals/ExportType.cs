/*
 * Export scope: active visualization, active page, all pages or details-on-demand.
 */
namespace Elteno.Dxp.Application.Visuals
{
    internal enum ExportType
    {
        ActiveVisualization, ActivePage, AllPages, DetailsOnDemand
    }
}
