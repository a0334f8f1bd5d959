/*
 * A drop-down menu item that inverts which rows of the document are marked.
 */
using Elteno.Dxp.Application;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Forms.Framework.DropDownMenu;

namespace Elteno.Dxp.Web.Forms.Framework.DropDownMenu
{
    [DoNotUseOutsideAssembly]
    internal class MarkedRowsInvertDropDownMenuItem : DropDownMenuItem
    {
        private readonly Document document;

        public MarkedRowsInvertDropDownMenuItem(Document document)
            : base("Invert", WebControlResources.MarkedRowsInvert)
        {
            this.document = document;
        }

        public override bool OnClicked()
        {
            // The work is delegated to the shared user action, and the click always reports itself
            // handled.
            UserActions.MarkedRowsInvert(document);
            return true;
        }
    }
}
