using Xilium.CefGlue;

namespace Elteno.Dxp.Cef
{
    internal static class CefExtensions
    {
        public static void Resize(this CefBrowserHost host)
        {
            // WasResized alone does not trigger a paint. The invalidate below forces a first frame
            // without waiting for user input.
            host.WasResized();
            // Make sure CEF starts render process without waiting for some input.
            // https://bitbucket.org/chromiumembedded/cef/wiki/GeneralUsage.md#markdown-header-osr-event-flow
            host.Invalidate(CefPaintElementType.View);
        }
    }
}
