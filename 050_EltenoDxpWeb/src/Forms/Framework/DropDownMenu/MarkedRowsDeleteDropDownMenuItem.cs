/*
 * A drop-down menu item that deletes the document's marked rows, running the deletion through the
 * progress service so the user sees a titled progress dialog while it works.
 */
using Elteno.Dxp.Application;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Forms.Framework.DropDownMenu;

namespace Elteno.Dxp.Web.Forms.Framework.DropDownMenu
{
    [DoNotUseOutsideAssembly]
    internal class MarkedRowsDeleteDropDownMenuItem : DropDownMenuItem
    {
        private readonly Document document;

        public MarkedRowsDeleteDropDownMenuItem(Document document)
            : base("Delete", WebControlResources.MarkedRowsDelete)
        {
            this.document = document;
        }

        public override bool OnClicked()
        {
            // The progress service is looked up from the document's context on each click.
            ProgressService progress = document.Context.GetService<ProgressService>();
            try
            {
                progress.ExecuteWithProgress(WebControlResources.ProgressTitle_DeleteRows,
                                         WebControlResources.ProgressDescription_DeletingRows,
                                         () => UserActions.MarkedRowsDelete(document));
            }
            catch (CanceledException)
            {
            }
            return true;
        }
    }
}
