/*
 * A drop-down menu item that filters the marked rows out of the document's view.
 */
using Elteno.Dxp.Application;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Forms.Framework.DropDownMenu;

namespace Elteno.Dxp.Web.Forms.Framework.DropDownMenu
{
    [DoNotUseOutsideAssembly]
    internal class MarkedRowsFilterOutDropDownMenuItem : DropDownMenuItem
    {
        private readonly Document document;

        public MarkedRowsFilterOutDropDownMenuItem(Document document)
            : base("FilterOut", Resources.MarkedRowsFilterOut)
        {
            this.document = document;
        }

        public override bool OnClicked()
        {
            // Passing false selects the filter-out form of FilterToRows; the filter-to item makes
            // the same call with true.
            UserActions.FilterToRows(document, false);
            return true;
        }
    }
}
