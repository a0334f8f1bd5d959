using System;
using Xilium.CefGlue;

namespace Elteno.Dxp.Cef
{
    /// <summary>
    /// The browser control as the CEF handlers see it: each handler forwards its browser callback
    /// to the owning control.
    /// </summary>
    internal interface ICefBrowserControl : ICefDisposable
    {
        /// <summary>
        /// Whether the browser's own context menu is shown.
        /// </summary>
        bool BrowserContextMenuEnabled { get; }

        /// <summary>
        /// Called before a popup opens; true cancels the popup.
        /// </summary>
        bool HandleBeforePopup(string targetUrl, bool isMainFrame, string targetFrameName);

        void HandleBrowserAfterCreated(CefBrowser browser);

        void HandleBrowserBeforeClose(CefBrowser browser);

        /// <summary>
        /// Called when the browser is asked to close; false continues with the default close.
        /// </summary>
        bool HandleBrowserDoClose(CefBrowser browser);

        /// <summary>
        /// True when the control has applied the cursor itself.
        /// </summary>
        bool HandleCursorChanged(IntPtr cursorHandle, CefCursorType type, CefCursorInfo customCursorInfo);

        /// <summary>
        /// Called before a navigation; true cancels it.
        /// </summary>
        bool HandleRequestBeforeBrowse(string url, bool isMainFrame, bool isRedirect);

        /// <summary>
        /// Called when the main frame has loaded; true asks for the error page to be shown.
        /// </summary>
        bool OnLoadEnd(bool success);

        void OnNetworkLoadError();

        /// <summary>
        /// True when the control shows the tooltip itself.
        /// </summary>
        bool OnTooltip(string text);
    }
}
