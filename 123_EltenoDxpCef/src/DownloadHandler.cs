/*
 * Accepts every download and lets the user choose where it is saved.
 */
using Xilium.CefGlue;

namespace Elteno.Dxp.Cef
{
    internal sealed class DownloadHandler : CefDownloadHandler
    {
        public DownloadHandler(ICefBrowserControl owner)
        {
            this.owner = owner;
        }

        protected override void OnBeforeDownload(
            CefBrowser browser,
            CefDownloadItem downloadItem,
            string suggestedName,
            CefBeforeDownloadCallback callback)
        {
            // A null path with true asks CEF to show the save dialog.
            callback.Continue(null, true);
        }

        private readonly ICefBrowserControl owner;
    }
}
