/*
 * Adds an edit-only menu entry that logs a duplicate-visualization action and then adds a copy of
 * the visual to the page that contains it.
 */
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Application;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Framework.DropDownMenu
{
    [DoNotUseOutsideAssembly]
    internal class DuplicateVisualizationDropDownMenuItem : DropDownMenuItem
    {
        private readonly Visual plot;

        public DuplicateVisualizationDropDownMenuItem(Visual plot)
            : base("Duplicate", WebControlResources.DuplicateVisualizationDropDownMenuItem_Title, null)
        {
            this.plot = plot;
            EditOnly = true;
        }

        public override bool OnClicked()
        {
            AnalysisApplication.LogAction(AnalysisAction.DuplicateVisualization, true, null, plot.TypeId.Name, plot.Title);
            
            plot.GetAncestor<Page>().Visuals.AddDuplicate(plot);
            // Returning true marks the click as handled, so the menu control raises no
            // DropDownMenuItemClicked event for it.
            return true;
        }
    }
}
