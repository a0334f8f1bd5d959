/*
 * Menu tool that finds the list panel web view for the active visual and asks it to create a new
 * list from the marked items. MenuText reads the same resource text that the constructor hands to
 * the base class.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Forms.Portfolio.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Forms.Application;

namespace Elteno.Dxp.Forms.Portfolio.Tools
{
    [DoNotUseOutsideAssembly]
    internal class CreateNewListFromMarkingTool : PortfolioToolBase
    {
        public CreateNewListFromMarkingTool()
            : base(Resources.NewListFromMarkingMenuText)
        {
        }

        internal override string MenuText
        {
            get
            {
                return Resources.NewListFromMarkingMenuText;
            }
        }

        internal override void ExecuteCore(VisualContent context)
        {
            var webView = GetListPanelWebView(context);
            // When no portfolio panel or registered view is found, webView is null and the request
            // is skipped.
            webView?.RequestNewListFromMarked();
        }
    }
}
