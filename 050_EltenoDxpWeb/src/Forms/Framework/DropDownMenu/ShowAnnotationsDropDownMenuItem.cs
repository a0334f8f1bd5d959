using Elteno.Dxp.Application;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Forms.Framework.DropDownMenu;

namespace Elteno.Dxp.Web.Forms.Framework.DropDownMenu
{
    /// <summary>
    /// DropDownMenuItem for ShowAnnotations
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class ShowAnnotationsDropDownMenuItem : DropDownMenuItem
    {
        private readonly Visual plot = null;

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="plot">The plot</param>        
        public ShowAnnotationsDropDownMenuItem(Visual plot)
            : base("ShowAnnotations", WebControlResources.ShowAnnotationsDropDownMenuItem)
        {
            // The item is edit-only, so viewers cannot toggle notes.
            this.plot = plot;
            this.EditOnly = true;
        }

        /// <summary>
        /// Will be run when user has clicked on this drop down menu item.
        /// </summary>
        public override bool OnClicked()
        {
            // A toggle, so the same item both shows and hides notes.
            plot.ShowAnnotations = !plot.ShowAnnotations;
            return true;
        }
    }
}
