using Xilium.CefGlue;

namespace Elteno.Dxp.Cef
{
    /// <summary>
    /// Clears the browser context menu when the owner has disabled it.
    /// </summary>
    internal sealed class ContextMenuHandler : CefContextMenuHandler
    {
        /// <summary>
        /// Initialize a new ContextMenuHandler.
        /// </summary>
        /// <param name="owner">The CefBrowserControl that owns this ContextMenuHandler instance.</param>
        public ContextMenuHandler(ICefBrowserControl owner)
        {
            if (owner == null)
            {
                throw new System.ArgumentNullException("owner");
            }

            this.owner = owner;
        }

        /// <summary>
        /// Called before a context menu is displayed.
        /// </summary>
        /// <param name="browser">The browser instance.</param>
        /// <param name="frame">The frame instance.</param>
        /// <param name="state">Additional information about the context menu params (selected link, frame, etc ).</param>
        /// <param name="model">The context menu model.</param>
        protected override void OnBeforeContextMenu(CefBrowser browser, CefFrame frame, CefContextMenuParams state, CefMenuModel model)
        {
            // The enabled flag is checked on every menu, so changing it takes effect the next time
            // a menu opens.
            if (!this.owner.BrowserContextMenuEnabled)
            {
                // Clearing the model stops the menu from showing while the browser event still
                // completes normally.
                model.Clear();
            }
        }

        /// <summary>
        /// The CEF control owning the context menu.
        /// </summary>
        private readonly ICefBrowserControl owner;
    }
}
