// A stand-in for Xilium.CefGlue's CefBrowser, CefBrowserHost and CefFrame, written from their
// callers in the Elteno.Dxp.Cef parts (CefOffScreenBrowser, CefBrowserControl, MessageBus,
// LoadHandler). A browser has one main frame. Loading a URL, on the UI thread, asks the request
// handler, fires the load handler, creates a new script context in the renderer and paints a blank
// white page of the view size that the render handler gives. An off-screen browser (windowless,
// with no parent window) also fetches its http page and runs it in the renderer (CefPage), whose
// boxes the paint draws; the main window's page calls are made from outside, as the project's
// conventions describe.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace Xilium.CefGlue
{
    public sealed class CefBrowser : IDisposable
    {
        private static int nextIdentifier;
        private readonly List<string> history = new List<string>();
        private readonly object sync = new object();
        private List<CefPageBox> boxes = new List<CefPageBox>();
        private int historyIndex = -1;
        private CefV8Context context;
        private string url;

        internal CefBrowser(CefClient client, CefWindowInfo windowInfo, CefBrowserSettings settings)
        {
            Identifier = Interlocked.Increment(ref nextIdentifier);
            Client = client;
            WindowInfo = windowInfo;
            Settings = settings;
            Host = new CefBrowserHost(this);
        }

        public int Identifier { get; }

        public bool IsLoading { get; private set; }

        public bool HasDocument { get; private set; }

        public bool CanGoBack
        {
            get { lock (sync) return historyIndex > 0; }
        }

        public bool CanGoForward
        {
            get { lock (sync) return historyIndex < history.Count - 1; }
        }

        internal CefClient Client { get; }

        internal CefWindowInfo WindowInfo { get; }

        internal CefBrowserSettings Settings { get; }

        internal CefBrowserHost Host { get; }

        internal bool IsClosed { get; private set; }

        internal string Url
        {
            get { lock (sync) return url; }
        }

        internal CefV8Context Context
        {
            get { lock (sync) return context; }
        }

        public CefBrowserHost GetHost() => Host;

        public CefFrame GetMainFrame() => new CefFrame(this);

        public CefFrame GetFocusedFrame() => new CefFrame(this);

        public void Reload()
        {
            var current = Url;
            if (!string.IsNullOrEmpty(current))
                CefRuntime.PostToUi(() => Navigate(current, false));
        }

        /// <summary>A load finishes in one step on the UI thread, so there is nothing left to stop.</summary>
        public void StopLoad()
        {
        }

        public void Dispose()
        {
        }

        internal void LoadUrl(string targetUrl)
        {
            CefRuntime.PostToUi(() => Navigate(targetUrl, true));
        }

        /// <summary>Runs on the UI thread.</summary>
        internal void Navigate(string targetUrl, bool addToHistory)
        {
            if (IsClosed || string.IsNullOrEmpty(targetUrl))
                return;

            var frame = GetMainFrame();
            var requestHandler = Client?.InvokeGetRequestHandler();
            if (requestHandler != null && requestHandler.InvokeOnBeforeBrowse(this, frame, new CefRequest(targetUrl), false, false))
                return;

            var loadHandler = Client?.InvokeGetLoadHandler();
            IsLoading = true;
            loadHandler?.InvokeOnLoadingStateChange(this, true, CanGoBack, CanGoForward);

            var newContext = new CefV8Context();
            lock (sync)
            {
                url = targetUrl;
                context = newContext;
                if (addToHistory)
                {
                    if (historyIndex < history.Count - 1)
                        history.RemoveRange(historyIndex + 1, history.Count - historyIndex - 1);
                    history.Add(targetUrl);
                    historyIndex = history.Count - 1;
                }
            }

            SetBoxes(new List<CefPageBox>());
            var renderProcessHandler = CefRuntime.App?.InvokeGetRenderProcessHandler();
            if (renderProcessHandler != null)
                CefRuntime.PostToRenderer(() => renderProcessHandler.InvokeOnContextCreated(this, new CefFrame(this), newContext));
            if (WindowInfo.WindowlessRenderingEnabled && WindowInfo.ParentHandle == IntPtr.Zero && targetUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                CefRuntime.PostToRenderer(() => CefPage.Load(this, newContext, targetUrl));

            HasDocument = true;
            Paint();
            loadHandler?.InvokeOnLoadEnd(this, frame, 200);
            IsLoading = false;
            loadHandler?.InvokeOnLoadingStateChange(this, false, CanGoBack, CanGoForward);
        }

        internal void SetBoxes(List<CefPageBox> pageBoxes)
        {
            lock (sync)
                boxes = pageBoxes;
        }

        /// <summary>
        /// Runs on the UI thread: paints the whole view as a blank white page with the page's boxes,
        /// at the view size times the device scale factor the render handler reports.
        /// </summary>
        internal void Paint()
        {
            var renderHandler = Client?.InvokeGetRenderHandler();
            if (IsClosed || renderHandler == null || !WindowInfo.WindowlessRenderingEnabled)
                return;

            renderHandler.InvokeGetViewRect(this, out var viewRect);
            var screenInfo = new CefScreenInfo();
            float scale = renderHandler.InvokeGetScreenInfo(this, screenInfo) ? screenInfo.DeviceScaleFactor : 1;
            int width = (int)(viewRect.Width * scale);
            int height = (int)(viewRect.Height * scale);
            if (width <= 0 || height <= 0)
                return;

            int size = width * height * 4;
            var pixels = new byte[size];
            for (int i = 0; i < size; i++)
                pixels[i] = 0xFF;
            List<CefPageBox> pageBoxes;
            lock (sync)
                pageBoxes = boxes;
            foreach (var box in pageBoxes)
            {
                // Pixels are B, G, R, A.
                int left = Math.Max(0, (int)(box.Left * scale)), top = Math.Max(0, (int)(box.Top * scale));
                int right = Math.Min(width, (int)((box.Left + box.Width) * scale)), bottom = Math.Min(height, (int)((box.Top + box.Height) * scale));
                for (int y = top; y < bottom; y++)
                {
                    for (int x = left; x < right; x++)
                    {
                        int i = (y * width + x) * 4;
                        pixels[i] = (byte)box.Rgb;
                        pixels[i + 1] = (byte)(box.Rgb >> 8);
                        pixels[i + 2] = (byte)(box.Rgb >> 16);
                    }
                }
            }
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.Copy(pixels, 0, buffer, size);
                renderHandler.InvokeOnPaint(this, CefPaintElementType.View, new[] { new CefRectangle(0, 0, width, height) }, buffer, width, height);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>Runs on the UI thread.</summary>
        internal void Close(bool forceClose)
        {
            if (IsClosed)
                return;
            var lifeSpanHandler = Client?.InvokeGetLifeSpanHandler();
            // DoClose returning true cancels a close that is not forced.
            if (lifeSpanHandler != null && lifeSpanHandler.InvokeDoClose(this) && !forceClose)
                return;
            IsClosed = true;
            lifeSpanHandler?.InvokeOnBeforeClose(this);
        }
    }

    public sealed class CefBrowserHost : IDisposable
    {
        private readonly CefBrowser browser;

        internal CefBrowserHost(CefBrowser browser)
        {
            this.browser = browser;
        }

        /// <summary>
        /// Creates the browser asynchronously: OnAfterCreated runs on the UI thread, then the URL
        /// loads.
        /// </summary>
        public static void CreateBrowser(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings settings, string url, CefDictionaryValue extraInfo, CefRequestContext requestContext)
        {
            if (windowInfo == null)
                throw new ArgumentNullException(nameof(windowInfo));
            CefRuntime.PostToUi(() =>
            {
                var browser = new CefBrowser(client, windowInfo, settings ?? new CefBrowserSettings());
                client?.InvokeGetLifeSpanHandler()?.InvokeOnAfterCreated(browser);
                browser.Navigate(url, true);
            });
        }

        public void CloseBrowser(bool forceClose)
        {
            CefRuntime.PostToUi(() => browser.Close(forceClose));
        }

        public void WasResized()
        {
            CefRuntime.PostToUi(browser.Paint);
        }

        public void Invalidate(CefPaintElementType type)
        {
            if (type == CefPaintElementType.View)
                CefRuntime.PostToUi(browser.Paint);
        }

        public void SetFocus(bool focus)
        {
        }

        public void SendMouseMoveEvent(CefMouseEvent mouseEvent, bool mouseLeave)
        {
        }

        /// <summary>Releasing the right button asks the context menu handler for the page menu.</summary>
        public void SendMouseClickEvent(CefMouseEvent mouseEvent, CefMouseButtonType type, bool mouseUp, int clickCount)
        {
            if (type == CefMouseButtonType.Right && mouseUp)
                CefRuntime.PostToUi(() => browser.Client?.InvokeGetContextMenuHandler()?.InvokeOnBeforeContextMenu(browser, new CefFrame(browser), new CefMenuModel()));
        }

        public void SendMouseWheelEvent(CefMouseEvent mouseEvent, int deltaX, int deltaY)
        {
        }

        /// <summary>Key events go to the keyboard handler's OnPreKeyEvent first, as in CEF.</summary>
        public void SendKeyEvent(CefKeyEvent keyEvent)
        {
            CefRuntime.PostToUi(() => browser.Client?.InvokeGetKeyboardHandler()?.InvokeOnPreKeyEvent(browser, keyEvent));
        }

        /// <summary>
        /// No PDF can be printed without Chromium: the callback reports failure.
        /// </summary>
        public void PrintToPdf(string path, CefPdfPrintSettings settings, CefPdfPrintCallback callback)
        {
            CefRuntime.PostToUi(() => callback?.Finished(path, false));
        }

        public void DragTargetDragEnter(CefDragData dragData, CefMouseEvent mouseEvent, CefDragOperationsMask allowedOps)
        {
        }

        public void DragTargetDragOver(CefMouseEvent mouseEvent, CefDragOperationsMask allowedOps)
        {
        }

        public void DragTargetDragLeave()
        {
        }

        public void DragTargetDrop(CefMouseEvent mouseEvent)
        {
        }

        public void DragSourceEndedAt(int x, int y, CefDragOperationsMask op)
        {
        }

        public void DragSourceSystemDragEnded()
        {
        }

        /// <summary>There are no developer tools without Chromium; the call does nothing.</summary>
        public void ShowDevTools(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings browserSettings, CefPoint inspectElementAt)
        {
        }

        public void Dispose()
        {
        }
    }

    public sealed class CefFrame : IDisposable
    {
        private readonly CefBrowser browser;

        internal CefFrame(CefBrowser browser)
        {
            this.browser = browser;
        }

        public bool IsMain => true;

        public string Url => browser.Url;

        public CefV8Context V8Context => browser.Context;

        public void LoadUrl(string url)
        {
            browser.LoadUrl(url);
        }

        /// <summary>Runs the script in the renderer without waiting; errors go to the console handler.</summary>
        public void ExecuteJavaScript(string code, string url, int line)
        {
            CefRuntime.PostToRenderer(() =>
            {
                var context = browser.Context;
                if (context != null && !context.TryEval(code, url, line, out _, out var exception))
                {
                    var displayHandler = browser.Client?.InvokeGetDisplayHandler();
                    CefRuntime.PostToUi(() => displayHandler?.InvokeOnConsoleMessage(browser, CefLogSeverity.Error, exception.Message, url, line));
                }
            });
        }

        /// <summary>Copying a selection needs a page; there is none here.</summary>
        public void Copy()
        {
        }

        /// <summary>
        /// Hands a copy of the message to the other side: to the render-process handler of the
        /// application on the renderer thread, or to the browser's client on the UI thread.
        /// </summary>
        public void SendProcessMessage(CefProcessId target, CefProcessMessage message)
        {
            var copy = message.Copy();
            if (target == CefProcessId.Renderer)
            {
                var handler = CefRuntime.App?.InvokeGetRenderProcessHandler();
                CefRuntime.PostToRenderer(() => handler?.InvokeOnProcessMessageReceived(browser, new CefFrame(browser), CefProcessId.Browser, copy));
            }
            else
            {
                CefRuntime.PostToUi(() => browser.Client?.InvokeOnProcessMessageReceived(browser, new CefFrame(browser), CefProcessId.Renderer, copy));
            }
        }

        public void Dispose()
        {
        }
    }
}
