/*
 * Menu item that toggles whether the page containing a visual shows its active visual maximized.
 * Its caption is worked out once, at construction, from the page's current state, so it reads as a
 * restore action when the page is already maximized and as a maximize action otherwise.
 */
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Forms.Framework.DropDownMenu;

namespace Elteno.Dxp.Web.Forms.Framework.DropDownMenu
{
    [DoNotUseOutsideAssembly]
    internal class MaximizeVisualizationDropDownMenuItem : DropDownMenuItem
    {
        private readonly VisualContent visualContent;

        public MaximizeVisualizationDropDownMenuItem(VisualContent visualContent)
            : base("MaximizeVisualization",
                   GetMenuItemText(visualContent))
        {
            this.visualContent = visualContent;
            // Offered outside edit mode as well, unlike the items that set EditOnly to true.
            EditOnly = false;
            ImageUrl = "Images/ToolBar/Maximize.png";
        }

        public override bool OnClicked()
        {
            // The page is found by walking up from the visual's context each time the item is
            // clicked.
            Page page = this.visualContent.Context.GetAncestor<Page>();
            page.ShowActiveVisualMaximized = !page.ShowActiveVisualMaximized;
            return true;
        }

        private static string GetMenuItemText(VisualContent visualContent)
        {
            var page = visualContent.Context.GetAncestor<Page>();
            return page.ShowActiveVisualMaximized ? WebControlResources.MaximizedVisualButtonRestore
                                                  : WebControlResources.MaximizeMenuItemTitle;
        }
    }
}
