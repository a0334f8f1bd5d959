using Elteno.Dxp.Application;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Forms.Framework.DropDownMenu;

namespace Elteno.Dxp.Web.Forms.Framework.DropDownMenu
{
    /// <summary>
    /// Represents a menu item in the drop down menu that handles switching between the different page navigation modes.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class PageNavigationDropDownMenuItem : DropDownMenuItem
    {
        private readonly PageNavigationMode pageNavigationMode;
        private readonly Document document;

        /// <summary>
        /// Initializes a new instance of the <see cref="PageNavigationDropDownMenuItem"/> class.
        /// </summary>
        /// <param name="document">The document</param>
        /// <param name="pageNavigationMode">The page navigation mode</param>
        /// <param name="text">The localized text to display for the <paramref name="pageNavigationMode"/>.</param>
        public PageNavigationDropDownMenuItem(Document document, PageNavigationMode pageNavigationMode, string text)
            : base(pageNavigationMode.ToString(), text)
        {
            this.document = document;
            this.pageNavigationMode = pageNavigationMode;
            // The item is shown checked only when a document exists and its current mode matches
            // this item's mode.
            this.Checked = this.document != null && this.document.PageManager.NavigationMode == this.pageNavigationMode;
        }

        /// <summary>
        /// The item is disabled without a document, which keeps OnClicked from dereferencing a null
        /// document.
        /// </summary>
        public override bool Enabled
        {
            get { return this.document != null; }
        }

        /// <summary>
        /// Will be run when user has clicked on this drop down menu item.
        /// </summary>
        public override bool OnClicked()
        {
            // Assigning the mode switches navigation right away; OnClicked assumes Enabled was
            // honoured, since a null document would throw.
            this.document.PageManager.NavigationMode = this.pageNavigationMode;
            return true;
        }
    }
}
