/*
 * A drop-down menu item that narrows the document's view to just its marked rows.
 */
using Elteno.Dxp.Application;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Forms.Framework.DropDownMenu;

namespace Elteno.Dxp.Web.Forms.Framework.DropDownMenu
{
    [DoNotUseOutsideAssembly]
    internal class MarkedRowsFilterToDropDownMenuItem : DropDownMenuItem
    {
        private readonly Document document;

        public MarkedRowsFilterToDropDownMenuItem(Document document)
            : base("FilterTo", WebControlResources.MarkedRowsFilterTo)
        {
            this.document = document;
        }

        public override bool OnClicked()
        {
            // Passing true selects the keep-marked form of FilterToRows; the filter-out item makes
            // the same call with false.
            UserActions.FilterToRows(document, true);
            return true;
        }
    }
}
