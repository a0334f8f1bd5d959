/*
 * Menu item that jumps to one page of the page manager by index. The index, in invariant culture,
 * is the item's identifier, and the page title is its text.
 */
using System;
using System.Globalization;
using Elteno.Dxp.Application;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Forms.Framework.DropDownMenu;

namespace Elteno.Dxp.Web.Forms.Framework.DropDownMenu
{
    [DoNotUseOutsideAssembly]
    internal class PageDropDownMenuItem : DropDownMenuItem
    {
        private readonly PageManager pageManager;
        private readonly int pageNumber;

        /// <summary>
        /// The title is read from Pages[pageNumber] here, so the index has to be valid when the
        /// item is built.
        /// </summary>
        public PageDropDownMenuItem(PageManager pageManager, int pageNumber)
            : base(pageNumber.ToString(CultureInfo.InvariantCulture), pageManager.Pages[pageNumber].Title)
        {
            this.pageNumber = pageNumber;
            this.pageManager = pageManager;
        }

        public override bool OnClicked()
        {
            this.PerformNavigationToPage();
            return true;
        }

        private void PerformNavigationToPage()
        {
            Page activePage = this.pageManager.ActivePage;
            // The index is checked again at click time because the page list can change after the
            // item was built; an out-of-range index makes the click do nothing, though it still
            // returns true.
            if (this.pageNumber >= 0 && this.pageNumber < this.pageManager.Pages.Count)
            {
                this.pageManager.ActivePage = this.pageManager.Pages[this.pageNumber];
            }
        }
    }
}
