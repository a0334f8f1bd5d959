/*
 * Menu tool that finds the list panel web view for the active visual and asks it to remove the
 * marked items from a list. MenuText returns the same resource text that the constructor passes to
 * the base class.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Forms.Portfolio.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Forms.Application;

namespace Elteno.Dxp.Forms.Portfolio.Tools
{
    [DoNotUseOutsideAssembly]
    internal class RemoveMarkedItemsFromListTool : PortfolioToolBase
    {
        public RemoveMarkedItemsFromListTool()
            : base(Resources.RemoveMarkedItemsToListMenuText)
        {
        }

        internal override string MenuText
        {
            get
            {
                return Resources.RemoveMarkedItemsToListMenuText;
            }
        }

        internal override void ExecuteCore(VisualContent context)
        {
            var webView = GetListPanelWebView(context);
            // When no portfolio panel or registered view exists, webView is null and the request
            // is skipped.
            webView?.RequestRemoveMarkedFromList();
        }
    }
}
