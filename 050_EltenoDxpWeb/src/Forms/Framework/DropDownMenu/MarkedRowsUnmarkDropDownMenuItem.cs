/*
 * A drop-down menu item that clears the marking from the document's rows.
 */
using Elteno.Dxp.Application;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Forms.Framework.DropDownMenu;

namespace Elteno.Dxp.Web.Forms.Framework.DropDownMenu
{
    [DoNotUseOutsideAssembly]
    internal class MarkedRowsUnmarkDropDownMenuItem : DropDownMenuItem
    {
        private readonly Document document;

        public MarkedRowsUnmarkDropDownMenuItem(Document document)
            : base("Unmark", WebControlResources.MarkedRowsUnmark)
        {
            this.document = document;
        }

        public override bool OnClicked()
        {
            // The work is delegated to the shared user action, and the click always reports itself
            // handled.
            UserActions.MarkedRowsUnmark(document);
            return true;
        }
    }
}
