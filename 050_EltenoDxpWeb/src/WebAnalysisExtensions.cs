/*
 * Extension helpers for a web analysis. One asks the license manager whether any author-licensed
 * feature is enabled; the other builds a relative path for a tool result.
 */
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web
{
    internal static class WebAnalysisExtensions
    {
        public static bool CanEnterAuthorMode(this IWebAnalysis webAnalysis)
        {
            return webAnalysis.RequireService<Framework.License.LicenseManager>().IsEnabled(
                Framework.Licenses.AnyAuthorLicensedFeature.Instance);
        }

        public static string GetToolResultUrl(this IWebAnalysis webAnalysis, Elteno.Dxp.Application.Tools.ExportResult result)
        {
            // The placeholders take, in order, the analysis id, view id, result id and main-part
            // URI, separated by slashes.
            return "ToolResult/{0}/{1}/{2}/{3}".Printf(webAnalysis.Id, webAnalysis.ViewId, result.Id, result.MainPartSafeUri);
        }
    }
}
