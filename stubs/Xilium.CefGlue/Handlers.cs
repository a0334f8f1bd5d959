// A stand-in for the handler base classes of Xilium.CefGlue (client, app, lifespan, load, display,
// render, request, keyboard, context menu, download and process handlers), written from the
// overrides in the Elteno.Dxp.Cef parts. The protected methods keep CefGlue's defaults; the
// internal Invoke* methods are how the stand-in browser calls them.
using System;

namespace Xilium.CefGlue
{
    public abstract class CefApp
    {
        protected virtual CefBrowserProcessHandler GetBrowserProcessHandler() => null;

        protected virtual CefRenderProcessHandler GetRenderProcessHandler() => null;

        protected virtual void OnBeforeCommandLineProcessing(string processType, CefCommandLine commandLine)
        {
        }

        internal CefBrowserProcessHandler InvokeGetBrowserProcessHandler() => GetBrowserProcessHandler();

        internal CefRenderProcessHandler InvokeGetRenderProcessHandler() => GetRenderProcessHandler();

        internal void InvokeOnBeforeCommandLineProcessing(string processType, CefCommandLine commandLine) => OnBeforeCommandLineProcessing(processType, commandLine);
    }

    public abstract class CefBrowserProcessHandler
    {
        protected virtual void OnBeforeChildProcessLaunch(CefCommandLine commandLine)
        {
        }

        internal void InvokeOnBeforeChildProcessLaunch(CefCommandLine commandLine) => OnBeforeChildProcessLaunch(commandLine);
    }

    public abstract class CefRenderProcessHandler
    {
        protected virtual void OnContextCreated(CefBrowser browser, CefFrame frame, CefV8Context context)
        {
        }

        protected virtual bool OnProcessMessageReceived(CefBrowser browser, CefFrame frame, CefProcessId sourceProcess, CefProcessMessage message) => false;

        internal void InvokeOnContextCreated(CefBrowser browser, CefFrame frame, CefV8Context context) => OnContextCreated(browser, frame, context);

        internal bool InvokeOnProcessMessageReceived(CefBrowser browser, CefFrame frame, CefProcessId sourceProcess, CefProcessMessage message) => OnProcessMessageReceived(browser, frame, sourceProcess, message);
    }

    public abstract class CefClient
    {
        protected virtual CefContextMenuHandler GetContextMenuHandler() => null;
        protected virtual CefDisplayHandler GetDisplayHandler() => null;
        /// <summary>
        /// No Invoke method reaches this getter, so this stub never asks for a download handler,
        /// whereas CEF does when a download starts.
        /// </summary>
        protected virtual CefDownloadHandler GetDownloadHandler() => null;
        protected virtual CefKeyboardHandler GetKeyboardHandler() => null;
        protected virtual CefLifeSpanHandler GetLifeSpanHandler() => null;
        protected virtual CefLoadHandler GetLoadHandler() => null;
        protected virtual CefRenderHandler GetRenderHandler() => null;
        protected virtual CefRequestHandler GetRequestHandler() => null;

        protected virtual bool OnProcessMessageReceived(CefBrowser browser, CefFrame frame, CefProcessId sourceProcess, CefProcessMessage message) => false;

        internal CefContextMenuHandler InvokeGetContextMenuHandler() => GetContextMenuHandler();
        internal CefDisplayHandler InvokeGetDisplayHandler() => GetDisplayHandler();
        internal CefKeyboardHandler InvokeGetKeyboardHandler() => GetKeyboardHandler();
        internal CefLifeSpanHandler InvokeGetLifeSpanHandler() => GetLifeSpanHandler();
        internal CefLoadHandler InvokeGetLoadHandler() => GetLoadHandler();
        internal CefRenderHandler InvokeGetRenderHandler() => GetRenderHandler();
        internal CefRequestHandler InvokeGetRequestHandler() => GetRequestHandler();
        internal bool InvokeOnProcessMessageReceived(CefBrowser browser, CefFrame frame, CefProcessId sourceProcess, CefProcessMessage message) => OnProcessMessageReceived(browser, frame, sourceProcess, message);
    }

    public abstract class CefLifeSpanHandler
    {
        protected virtual void OnAfterCreated(CefBrowser browser)
        {
        }

        protected virtual bool DoClose(CefBrowser browser) => false;

        protected virtual void OnBeforeClose(CefBrowser browser)
        {
        }

        /// <summary>
        /// Nothing in this stub calls OnBeforePopup, since no Invoke method reaches it; CEF calls
        /// it before a page opens a new window or popup.
        /// </summary>
        protected virtual bool OnBeforePopup(CefBrowser browser, CefFrame frame, string targetUrl, string targetFrameName,
            CefWindowOpenDisposition targetDisposition, bool userGesture, CefPopupFeatures popupFeatures, CefWindowInfo windowInfo,
            ref CefClient client, CefBrowserSettings settings, ref CefDictionaryValue extraInfo, ref bool noJavascriptAccess) => false;

        internal void InvokeOnAfterCreated(CefBrowser browser) => OnAfterCreated(browser);
        internal bool InvokeDoClose(CefBrowser browser) => DoClose(browser);
        internal void InvokeOnBeforeClose(CefBrowser browser) => OnBeforeClose(browser);

    }

    public abstract class CefLoadHandler
    {
        protected virtual void OnLoadingStateChange(CefBrowser browser, bool isLoading, bool canGoBack, bool canGoForward)
        {
        }

        protected virtual void OnLoadEnd(CefBrowser browser, CefFrame frame, int httpStatusCode)
        {
        }

        internal void InvokeOnLoadingStateChange(CefBrowser browser, bool isLoading, bool canGoBack, bool canGoForward) => OnLoadingStateChange(browser, isLoading, canGoBack, canGoForward);
        internal void InvokeOnLoadEnd(CefBrowser browser, CefFrame frame, int httpStatusCode) => OnLoadEnd(browser, frame, httpStatusCode);
    }

    public abstract class CefDisplayHandler
    {
        protected virtual bool OnConsoleMessage(CefBrowser browser, CefLogSeverity level, string message, string source, int line) => false;

        protected virtual void OnStatusMessage(CefBrowser browser, string value)
        {
        }

        protected virtual bool OnTooltip(CefBrowser browser, string text) => false;

        protected virtual bool OnCursorChange(CefBrowser browser, IntPtr cursorHandle, CefCursorType type, CefCursorInfo customCursorInfo) => false;

        internal bool InvokeOnConsoleMessage(CefBrowser browser, CefLogSeverity level, string message, string source, int line) => OnConsoleMessage(browser, level, message, source, line);
    }

    public abstract class CefAccessibilityHandler
    {
    }

    /// <summary>
    /// Only GetViewRect, GetScreenInfo and OnPaint are ever called in this stub; CEF also calls the
    /// root-rect, screen-point, popup, IME, scroll, drag and accelerated-paint methods.
    /// </summary>
    public abstract class CefRenderHandler
    {
        protected virtual CefAccessibilityHandler GetAccessibilityHandler() => null;

        protected virtual bool GetRootScreenRect(CefBrowser browser, ref CefRectangle rect) => false;

        protected virtual bool GetScreenInfo(CefBrowser browser, CefScreenInfo screenInfo) => false;

        protected virtual bool GetScreenPoint(CefBrowser browser, int viewX, int viewY, ref int screenX, ref int screenY) => false;

        protected abstract void GetViewRect(CefBrowser browser, out CefRectangle rect);

        protected virtual void OnAcceleratedPaint(CefBrowser browser, CefPaintElementType type, CefRectangle[] dirtyRects, IntPtr sharedHandle)
        {
        }

        protected virtual void OnImeCompositionRangeChanged(CefBrowser browser, CefRange selectedRange, CefRectangle[] characterBounds)
        {
        }

        protected abstract void OnPaint(CefBrowser browser, CefPaintElementType type, CefRectangle[] dirtyRects, IntPtr buffer, int width, int height);

        protected virtual void OnPopupShow(CefBrowser browser, bool show)
        {
        }

        protected virtual void OnPopupSize(CefBrowser browser, CefRectangle rect)
        {
        }

        protected virtual void OnScrollOffsetChanged(CefBrowser browser, double x, double y)
        {
        }

        protected virtual bool StartDragging(CefBrowser browser, CefDragData dragData, CefDragOperationsMask allowedOps, int x, int y) => false;

        protected virtual void UpdateDragCursor(CefBrowser browser, CefDragOperationsMask operation)
        {
        }

        internal void InvokeGetViewRect(CefBrowser browser, out CefRectangle rect) => GetViewRect(browser, out rect);
        internal bool InvokeGetScreenInfo(CefBrowser browser, CefScreenInfo screenInfo) => GetScreenInfo(browser, screenInfo);
        internal void InvokeOnPaint(CefBrowser browser, CefPaintElementType type, CefRectangle[] dirtyRects, IntPtr buffer, int width, int height) => OnPaint(browser, type, dirtyRects, buffer, width, height);
    }

    public abstract class CefResourceRequestHandler
    {
    }

    public abstract class CefRequestHandler
    {
        protected virtual CefResourceRequestHandler GetResourceRequestHandler(CefBrowser browser, CefFrame frame, CefRequest request, bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling) => null;

        /// <summary>
        /// This stub never asks for credentials or reports a terminated renderer, because no Invoke
        /// method reaches either callback; CEF calls both.
        /// </summary>
        protected virtual bool GetAuthCredentials(CefBrowser browser, string originUrl, bool isProxy, string host, int port, string realm, string scheme, CefAuthCallback callback) => false;

        protected virtual void OnRenderProcessTerminated(CefBrowser browser, CefTerminationStatus status)
        {
        }

        protected virtual bool OnBeforeBrowse(CefBrowser browser, CefFrame frame, CefRequest request, bool userGesture, bool isRedirect) => false;

        internal bool InvokeOnBeforeBrowse(CefBrowser browser, CefFrame frame, CefRequest request, bool userGesture, bool isRedirect) => OnBeforeBrowse(browser, frame, request, userGesture, isRedirect);
    }

    public abstract class CefKeyboardHandler
    {
        protected virtual bool OnPreKeyEvent(CefBrowser browser, CefKeyEvent keyEvent, IntPtr osEvent, out bool isKeyboardShortcut)
        {
            isKeyboardShortcut = false;
            return false;
        }

        /// <summary>
        /// The stub always passes no native OS event and discards the shortcut flag; CEF hands over
        /// the platform event and reads isKeyboardShortcut back.
        /// </summary>
        internal bool InvokeOnPreKeyEvent(CefBrowser browser, CefKeyEvent keyEvent) => OnPreKeyEvent(browser, keyEvent, IntPtr.Zero, out _);
    }

    public abstract class CefContextMenuHandler
    {
        protected virtual void OnBeforeContextMenu(CefBrowser browser, CefFrame frame, CefContextMenuParams state, CefMenuModel model)
        {
        }

        /// <summary>
        /// The handler always gets empty menu parameters, unlike CEF, whose parameters carry the
        /// click position, link and selection details.
        /// </summary>
        internal void InvokeOnBeforeContextMenu(CefBrowser browser, CefFrame frame, CefMenuModel model) => OnBeforeContextMenu(browser, frame, new CefContextMenuParams(), model);
    }

    public abstract class CefDownloadHandler
    {
        protected virtual void OnBeforeDownload(CefBrowser browser, CefDownloadItem downloadItem, string suggestedName, CefBeforeDownloadCallback callback)
        {
        }
    }
}
