/*
 * Menu tool that finds the list panel web view for the active visual, then looks up its controller
 * in the web view registry by the view's id. It asks that controller to update its search from the
 * marked items.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Forms.Portfolio.Properties;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Forms.Application;

namespace Elteno.Dxp.Forms.Portfolio.Tools
{
    [DoNotUseOutsideAssembly]
    internal class SearchMarkedItemsInListsTool : PortfolioToolBase
    {
        public SearchMarkedItemsInListsTool()
            : base(Resources.SearchMarkedItemsInListsMenuText)
        {
        }

        internal override string MenuText
        {
            get
            {
                return Resources.SearchMarkedItemsInListsMenuText;
            }
        }

        internal override void ExecuteCore(VisualContent context)
        {
            var webView = GetListPanelWebView(context);

            // The registry is reached through the visual content's services, and the controller is
            // matched by the web view's Id.
            context.GetService<WebViewRegistry>().TryGetController(webView.Id, out ListPanelWebViewController controller);

            // The null-conditional call skips the update when the lookup leaves controller null.
            controller?.UpdateSearchFromMarked();
        }
    }
}
