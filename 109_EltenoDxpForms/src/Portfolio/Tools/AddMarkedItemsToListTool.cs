/*
 * Menu tool that finds the list panel web view for the active visual and asks it to add the marked
 * items to a list. MenuText returns the same resource text that the constructor passes to the base
 * class.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Forms.Portfolio.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Portfolio.Tools
{
    [DoNotUseOutsideAssembly]
    internal class AddMarkedItemsToListTool : PortfolioToolBase
    {
        public AddMarkedItemsToListTool()
            : base(Resources.AddMarkedItemsToListMenuText)
        {
        }

        internal override string MenuText
        {
            get
            {
                return Resources.AddMarkedItemsToListMenuText;
            }
        }

        internal override void ExecuteCore(VisualContent context)
        {
            var webView = GetListPanelWebView(context);
            // The null-conditional call makes the tool do nothing when the page has no portfolio
            // panel or no view is registered for it.
            webView?.RequestAddMarkedToList();
        }
    }
}
