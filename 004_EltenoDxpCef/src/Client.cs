using Xilium.CefGlue;

namespace Elteno.Dxp.Cef
{
    /// <summary>
    /// The CEF client of a browser control: gives CEF the handlers that forward the browser's
    /// callbacks to the control, and hands process messages to the MessageBus.
    /// </summary>
    internal sealed class Client : CefClient
    {
        private readonly ContextMenuHandler contextMenuHandler;
        private readonly DisplayHandler displayHandler;
        private readonly DownloadHandler downloadHandler;
        private readonly KeyboardHandler keyboardHandler;
        private readonly LifeSpanHandler lifeSpanHandler;
        private readonly LoadHandler loadHandler;
        private readonly RenderHandler renderHandler;
        private readonly RequestHandler requestHandler;

        public Client(CefBrowserControl owner)
        {
            contextMenuHandler = new ContextMenuHandler(owner);
            displayHandler = new DisplayHandler(owner);
            downloadHandler = new DownloadHandler(owner);
            keyboardHandler = new KeyboardHandler(owner);
            lifeSpanHandler = new LifeSpanHandler(owner);
            loadHandler = new LoadHandler(owner);
            renderHandler = new RenderHandler(owner);
            requestHandler = new RequestHandler(owner);
        }

        protected override CefContextMenuHandler GetContextMenuHandler() => contextMenuHandler;

        protected override CefDisplayHandler GetDisplayHandler() => displayHandler;

        protected override CefDownloadHandler GetDownloadHandler() => downloadHandler;

        protected override CefKeyboardHandler GetKeyboardHandler() => keyboardHandler;

        protected override CefLifeSpanHandler GetLifeSpanHandler() => lifeSpanHandler;

        protected override CefLoadHandler GetLoadHandler() => loadHandler;

        protected override CefRenderHandler GetRenderHandler() => renderHandler;

        protected override CefRequestHandler GetRequestHandler() => requestHandler;

        protected override bool OnProcessMessageReceived(CefBrowser browser, CefFrame frame, CefProcessId sourceProcess, CefProcessMessage message)
        {
            return MessageBus.OnProcessMessageReceived(browser, sourceProcess, message);
        }
    }
}
