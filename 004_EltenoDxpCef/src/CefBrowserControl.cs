/*
 * Hosts a windowless Chromium browser inside a WinForms control and bridges its callbacks to the
 * control. OnHandleCreated creates the browser and blocks on browserLock until
 * HandleBrowserAfterCreated stores it and pulses. Rendered frames arrive in HandleViewPaint, which
 * copies the dirty region into a bitmap guarded by bitmapLock, and OnPaint then draws it.
 * PerformResize works as a handshake: it sets pendingResize, asks the host to resize, and waits on
 * targetSizeLock until the next HandleViewPaint clears the flag. Browser callbacks that touch UI
 * state go through ControlExtensions.SafeBeginInvoke, and drag and drop is translated between
 * WinForms effects and CEF operation masks in both directions.
 */
using Elteno.Dxp.Cef.Internal;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xilium.CefGlue;
using System.Collections.Specialized;

namespace Elteno.Dxp.Cef
{
    /// <summary>
    /// Three locks split the shared state: bitmapLock guards bitmap and bitmapDisposed, browserLock
    /// guards browser creation and disposal, and targetSizeLock guards targetSize and
    /// pendingResize.
    /// </summary>
    internal class CefBrowserControl : CefForwardingControl, ICefBrowserControl
    {
        public CefBrowserControl()
        {
            // Double buffering and AllPaintingInWmPaint let OnPaint draw the whole frame in one
            // pass, and Selectable lets the control take focus for keyboard input.
            DoubleBuffered = true;
            Text = "CefBrowserControl";
            // Without AllowDrop the OnDragEnter, OnDragOver, OnDragLeave and OnDragDrop overrides
            // would never be called for external drags.
            AllowDrop = true;
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.Selectable | ControlStyles.AllPaintingInWmPaint, true);
            // This registration is paired with Instances.OnDispose in Dispose, which is called
            // only when a browser host was created.
            Instances.OnControlCreated(this);
        }

        public event EventHandler DocumentCompleted;
        public event EventHandler NetworkLoadError;
        /// <summary>
        /// NewWindow and BrowserNavigate carry a Handled flag whose final value is returned to the
        /// browser callback that raised them.
        /// </summary>
        public event EventHandler<NewWindowEventArgs> NewWindow;
        public event EventHandler<NavigationEventArgs> BrowserNavigate;
        public event EventHandler<PreKeyEventArgs> BrowserPreKeyEvent;

        public bool BrowserContextMenuEnabled { get; set; }

        /// <summary>
        /// The setter invalidates the whole control, so the FPS overlay appears or disappears at
        /// the next paint rather than waiting for the browser to send a new frame.
        /// </summary>
        public bool ShowPerformanceInfo
        {
            get => showPerformanceInfo;
            set
            {
                showPerformanceInfo = value;
                Invalidate();
            }
        }

        /// <summary>
        /// The latest frame from the browser. It is read or replaced only under bitmapLock, because
        /// paint callbacks and UI painting can run at the same time.
        /// </summary>
        private Bitmap bitmap;
        private readonly object bitmapLock = new object();
        /// <summary>
        /// Set in Dispose so that a paint arriving afterwards does not allocate a new bitmap.
        /// </summary>
        private bool bitmapDisposed;
        private CefBrowser browser;
        private readonly object browserLock = new object();
        /// <summary>
        /// Set once under browserLock. OnHandleCreated and HandleBrowserAfterCreated both check it
        /// so that a disposed control never gains a browser.
        /// </summary>
        private bool browserDisposed;
        private CefBrowserHost browserHost;
        /// <summary>
        /// The effect last reported by UpdateDragCursor; OnDragOver applies it to each DragOver
        /// event.
        /// </summary>
        private DragDropEffects currentDropEffect;
        /// <summary>
        /// Non-null only while DoDragDrop runs for a drag started by the page, so GetDragData can
        /// hand the page its own drag data back.
        /// </summary>
        private CefDragData currentInternalDragData;
        /// <summary>
        /// Copy of Handle that GetScreenOffset uses; reset to zero in OnHandleDestroyed.
        /// </summary>
        private IntPtr handle;
        private InputMethodEditor inputMethodEditor;
        private Popup popup;
        private bool showPerformanceInfo;
        /// <summary>
        /// URL passed to CreateBrowser. Only the Url setter writes it, and only while no browser
        /// exists.
        /// </summary>
        private string startUrl;
        private readonly object targetSizeLock = new object();
        /// <summary>
        /// Size reported to the browser through GetViewRect and GetScreenRect. PerformResize keeps
        /// each side at least 1.
        /// </summary>
        private Size targetSize;
        private TextTooltip toolTip;

        protected override CefBrowserHost BrowserHost => browserHost;

        private bool IsPopupVisible => popup != null && popup.Visible;

        /// <summary>
        /// Creates the popup on first use. The Closed handler clears the field, so the next access
        /// builds a fresh popup.
        /// </summary>
        private Popup Popup
        {
            get
            {
                if (popup == null)
                {
                    popup = new Popup(FindForm(), this, BrowserHost);
                    popup.Closed += delegate
                    {
                        popup = null;
                    };
                }
                return popup;
            }
        }

        /// <summary>
        /// Before the browser exists, the getter returns startUrl and the setter stores it for
        /// OnHandleCreated. Afterwards, both go through the main frame, and startUrl is no longer
        /// updated.
        /// </summary>
        public string Url
        {
            get
            {
                if (browser != null)
                {
                    using (CefFrame mainFrame = browser.GetMainFrame())
                    {
                        return mainFrame.Url;
                    }
                }
                return startUrl;
            }
            set
            {
                if (browser != null)
                {
                    using (CefFrame mainFrame = browser.GetMainFrame())
                    {
                        mainFrame.LoadUrl(value);
                    }
                }
                else
                {
                    startUrl = value;
                }
            }
        }

        public void Copy()
        {
            if (browser == null)
                return;

            // Copies from the focused frame, falling back to the main frame; the null-conditional
            // call covers the case where neither frame is available.
            using (CefFrame frame = browser.GetFocusedFrame() ?? browser.GetMainFrame())
            {
                frame?.Copy();
            }
        }

        /// <summary>
        /// Draws the last browser frame unscaled at targetBounds.Location; the size of targetBounds
        /// is ignored. The base implementation is used only when no frame has been painted yet.
        /// </summary>
        public void DrawToBitmap(Bitmap targetBitmap, Rectangle targetBounds)
        {
            lock (bitmapLock)
            {
                if (bitmap != null)
                {
                    using (Graphics graphics = Graphics.FromImage(targetBitmap))
                    {
                        graphics.DrawImage(bitmap, targetBounds.Location);
                        return;
                    }
                }
            }
            base.DrawToBitmap(targetBitmap, targetBounds);
        }

        /// <summary>
        /// Passes the current browser field, which is still null before HandleBrowserAfterCreated
        /// has run.
        /// </summary>
        public EvalResult Eval(string scriptCode, int timeoutMs)
        {
            return MessageBus.Eval(browser, scriptCode, timeoutMs);
        }

        /// <summary>
        /// Returns a clone so the caller owns the result and may dispose it without affecting
        /// painting; returns null before the first frame.
        /// </summary>
        public Bitmap GetBitmap()
        {
            lock (bitmapLock)
            {
                if (bitmap != null)
                {
                    return (Bitmap)bitmap.Clone();
                }
            }
            return null;
        }

        /// <summary>
        /// Returns false and leaves screenInfo unfilled.
        /// </summary>
        public bool GetScreenInfo(CefScreenInfo screenInfo)
        {
            return false;
        }

        public void HandlePopupPaint(int width, int height, CefRectangle[] dirtyRects, IntPtr buffer)
        {
            // The pixels are copied into bmp on the calling thread, before the delegate is queued,
            // so the queued work touches only bmp and not buffer. The whole buffer is copied each
            // time.
            Bitmap bmp = new Bitmap(width, height, PixelFormat.Format32bppPArgb);
            bmp.SetPixels(buffer);
            ControlExtensions.SafeBeginInvoke(this, delegate
            {
                Popup.UpdateImage(bmp);
            });
        }

        public void HandlePopupShow(bool show)
        {
            ControlExtensions.SafeBeginInvoke(this, delegate
            {
                // Goes through the Popup property, so the popup is created here if none exists
                // yet.
                Popup.Show(show);
            });
        }

        public void HandlePopupSize(CefRectangle rect)
        {
            ControlExtensions.SafeBeginInvoke(this, delegate
            {
                // The rectangle is in control client coordinates, while the popup is positioned in
                // screen space. For example, (10, 20) in a control whose client origin is at
                // screen (300, 200) becomes (310, 220).
                Rectangle bounds = new Rectangle(rect.X, rect.Y, rect.Width, rect.Height);
                bounds = RectangleToScreen(bounds);
                popup.Bounds = bounds;
            });
        }

        bool ICefBrowserControl.HandleBeforePopup(string targetUrl, bool isMainFrame, string targetFrameName)
        {
            // The handler is copied to a local so an unsubscription between the null check and the
            // call cannot cause a null invocation.
            EventHandler<NewWindowEventArgs> newWindow = NewWindow;
            NewWindowEventArgs args = new NewWindowEventArgs(targetUrl, isMainFrame, targetFrameName);
            if (newWindow != null)
            {
                try
                {
                    newWindow(this, args);
                }
                catch (Exception)
                {
                    // Ignore faulty event handlers
                    return true;
                }
            }
            // If a handler throws, true is returned above, the same value a handler would give by
            // setting Handled.
            return args.Handled;
        }

        void ICefBrowserControl.HandleBrowserAfterCreated(CefBrowser instance)
        {
            // Registration happens before the lock is taken, so the message bus already knows this
            // browser even if the disposed check below throws.
            MessageBus.RegisterBrowser(instance, this);

            lock (browserLock)
            {
                if (browserDisposed)
                {
                    // Throwing here skips the Pulse, so an OnHandleCreated still waiting would run
                    // into its timeout.
                    throw new InvalidOperationException("The control has already been disposed");
                }

                browser = instance;
                browserHost = instance.GetHost();

                // Wakes OnHandleCreated, whose Monitor.Wait released browserLock and so allowed
                // this method to enter it.
                Monitor.Pulse(browserLock);
            }
        }

        void ICefBrowserControl.HandleBrowserBeforeClose(CefBrowser instance)
        {
            // Only the browser is released here; browserHost stays set until Dispose closes and
            // disposes it.
            MessageBus.UnregisterBrowser(instance);

            lock (browserLock)
            {
                if (browser != null)
                {
                    browser.Dispose();
                    browser = null;
                }
            }
        }

        bool ICefBrowserControl.HandleBrowserDoClose(CefBrowser browser)
        {
            return false; // Continue with the default implementation
        }

        private void HideTooltip()
        {
            // Does nothing when no tooltip has been created yet.
            ControlExtensions.SafeBeginInvoke(this, delegate
            {
                if (toolTip != null)
                    toolTip.Hide();
            });
        }

        bool ICefBrowserControl.HandleCursorChanged(IntPtr cursorHandle, CefCursorType type, CefCursorInfo customCursorInfo)
        {
            // A zero handle returns false and leaves the current Cursor unchanged; otherwise the
            // Cursor is wrapped around the native handle and true is returned.
            if (cursorHandle == IntPtr.Zero)
                return false;

            ControlExtensions.SafeBeginInvoke(this, delegate
            {
                Cursor = new Cursor(cursorHandle);
            });

            return true;
        }

        bool ICefBrowserControl.OnLoadEnd(bool success)
        {
            if (!success)
                return true; // Fail silently, this will happen e.g. NETWORK_DISCONNECTED when opening a browser offline, we don't want to throw it then as this might result in an exception

            // A successful load raises DocumentCompleted through the queued delegate, and
            // exceptions from handlers are swallowed so one bad subscriber cannot break the
            // callback.
            ControlExtensions.SafeBeginInvoke(this, delegate
            {
                EventHandler documentCompleted = DocumentCompleted;
                if (documentCompleted != null)
                {
                    try
                    {
                        documentCompleted(this, EventArgs.Empty);
                    }
                    catch (Exception)
                    {
                        // Ignore faulty event handlers
                    }
                }
            });
            // For a successful load the result is false, the opposite of the failure path above.
            return false;
        }

        void ICefBrowserControl.OnNetworkLoadError()
        {
            ControlExtensions.SafeBeginInvoke(this, delegate
            {
                // Unlike DocumentCompleted, exceptions from NetworkLoadError handlers are not
                // caught here.
                NetworkLoadError?.Invoke(this, EventArgs.Empty);
            });
        }

        bool ICefBrowserControl.OnTooltip(string text)
        {
            ControlExtensions.SafeBeginInvoke(this, delegate
            {
                UpdateTooltip(text);
            });
            return true; // Never show the tooltip native, always show the HTML tooltip
        }

        /// <summary>
        /// Creates the tooltip lazily on the first tooltip callback, then reuses it for each later
        /// text.
        /// </summary>
        private void UpdateTooltip(string text)
        {
            if (toolTip == null)
            {
                toolTip = new TextTooltip(this);
            }

            toolTip.Text = text;
        }

        internal void HandleViewPaint(CefRectangle[] dirtyRects, IntPtr buffer, int width, int height)
        {
            using (PerformanceLogger.Begin("CefBrowserControl.HandleViewPaint"))
            {
                // The pending flag is cleared and the waiter released before the dirty check
                // below, so even an empty paint ends PerformResize's wait.
                lock (targetSizeLock)
                {
                    if (pendingResize)
                    {
                        pendingResize = false;
                        Monitor.Pulse(targetSizeLock);
                    }
                }

                // The dirty rectangles are merged into one rectangle, and only that area is copied
                // and invalidated.
                Rectangle mergedDirty = RectangleMerge.MergeDirty(dirtyRects);

                if (mergedDirty.Width <= 0 || mergedDirty.Height <= 0)
                {
                    return;
                }

                lock (bitmapLock)
                {
                    // Paints arriving after Dispose are dropped instead of recreating a bitmap
                    // that nothing would free.
                    if (bitmapDisposed)
                    {
                        return;
                    }

                    // The bitmap is recreated whenever the frame size changes. For example, after
                    // a resize from 800x600 to 1024x768, the old bitmap is disposed and a new
                    // 1024x768 one is allocated, and then only mergedDirty is filled into it.
                    bool recreateBitmap = bitmap == null || bitmap.Width != width || bitmap.Height != height;
                    if (recreateBitmap && bitmap != null)
                    {
                        bitmap.Dispose();
                        bitmap = null;
                    }

                    if (recreateBitmap)
                    {
                        bitmap = new Bitmap(width, height, PixelFormat.Format32bppPArgb);
                    }

                    bitmap.SetPixels(buffer, mergedDirty);
                }

                Invalidate(mergedDirty);

                if (ShowPerformanceInfo)
                {
                    // The 100x30 top-left area holding the FPS text is invalidated on every frame
                    // so the rate keeps updating even when the page itself redraws elsewhere.
                    Invalidate(new Rectangle(0, 0, 100, 30));
                }
            }
        }

        /// <summary>
        /// Times of the most recent OnPaint calls, newest first, capped at five by OnPaint.
        /// </summary>
        private List<DateTime> renderTimeStamps = new List<DateTime>();

        /// <summary>
        /// True from PerformResize until the next HandleViewPaint; guarded by targetSizeLock.
        /// </summary>
        private bool pendingResize;

        internal bool StartDragging(CefDragData dragData, CefDragOperationsMask allowedOps, int x, int y)
        {
            // The queued delegate works only on this clone, not on dragData, because it runs after
            // this method has returned.
            CefDragData clonedDragData = dragData.Clone();
            ControlExtensions.SafeBeginInvoke(this, delegate
            {
                DragDropEffects effect = DragDropEffects.None;
                // Each allowed CEF operation maps to the matching WinForms effect; for example,
                // Copy|Link becomes Copy|Link, and a mask with none of the three gives None.
                if (allowedOps.HasFlag(CefDragOperationsMask.Copy))
                {
                    effect |= DragDropEffects.Copy;
                }
                if (allowedOps.HasFlag(CefDragOperationsMask.Move))
                {
                    effect |= DragDropEffects.Move;
                }
                if (allowedOps.HasFlag(CefDragOperationsMask.Link))
                {
                    effect |= DragDropEffects.Link;
                }

                DataObject dataObject = new DataObject();
                // A file drag carries the single FileName as the drop list; a fragment drag
                // carries its text under both the Windows text format and "text/plain".
                if (clonedDragData.IsFile)
                {
                    var files = new StringCollection { clonedDragData.FileName };
                    dataObject.SetFileDropList(files);
                }
                else if (clonedDragData.IsFragment && clonedDragData.FragmentText != null)
                {
                    string text = clonedDragData.FragmentText;
                    dataObject.SetData(DataFormats.Text, text);
                    dataObject.SetData("text/plain", text);

                    // Text that is not valid JSON throws, and those exceptions are swallowed. JSON
                    // that is not an object, such as an array, yields null through the as-cast,
                    // and json stays null in every such case.
                    Dictionary<string, object> json = null;
                    try
                    {
                        var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                        json = serializer.DeserializeObject(text) as Dictionary<string, object>;
                    }
                    catch (ArgumentException)
                    {
                    }
                    catch (InvalidOperationException)
                    {
                    }

                    if (json != null)
                    {
                        // Each recognised key adds the same JSON text under one extra custom
                        // format, so one drag can carry several of them.
                        if (json.ContainsKey("columnNames"))
                        {
                            dataObject.SetData(EltenoDataFormats.Expressions, text);
                        }
                        if (json.ContainsKey("containsVisual"))
                        {
                            dataObject.SetData(EltenoDataFormats.VisualUrl, text);
                        }
                        if (json.ContainsKey("containsPage"))
                        {
                            dataObject.SetData(EltenoDataFormats.PageUrl, text);
                        }
                    }
                }

                // Hide the tooltip during drag & drop, Chromium doesn't do this for us
                HideTooltip();

                // DoDragDrop blocks until the drop ends, so currentInternalDragData stays set for
                // every OnDragEnter on this control during the drag.
                currentInternalDragData = clonedDragData;
                DragDropEffects result = DoDragDrop(dataObject, effect);
                currentInternalDragData = null;

                // Both calls tell the browser that its drag has ended, with the final effect
                // converted back to a CEF mask; they are skipped once the host has been released.
                if (browserHost != null)
                {
                    browserHost.DragSourceEndedAt(x, y, GetDragOperations(result));
                    browserHost.DragSourceSystemDragEnded();
                }
            });
            return true; // We handle these drag events fully using the above asynchronous code
        }

        /// <summary>
        /// Only stores the effect; it takes hold when the next OnDragOver copies it into the event.
        /// </summary>
        internal void UpdateDragCursor(CefBrowser cefBrowser, CefDragOperationsMask operation)
        {
            DragDropEffects result = DragDropEffects.None;
            result |= (operation.HasFlag(CefDragOperationsMask.Copy) ? DragDropEffects.Copy : DragDropEffects.None);
            result |= (operation.HasFlag(CefDragOperationsMask.Move) ? DragDropEffects.Move : DragDropEffects.None);
            result |= (operation.HasFlag(CefDragOperationsMask.Link) ? DragDropEffects.Link : DragDropEffects.None);
            currentDropEffect = result;
        }

        /// <summary>
        /// Adds the client origin to the view coordinate. With the origin at (300, 200), view (15,
        /// 40) becomes (315, 240); without a handle, the coordinates pass through unchanged.
        /// </summary>
        internal void GetScreenPoint(int viewX, int viewY, ref int screenX, ref int screenY)
        {
            Point screenOffset = GetScreenOffset();

            screenX = screenOffset.X + viewX;
            screenY = screenOffset.Y + viewY;
        }

        /// <summary>
        /// Reports the client area's screen origin together with targetSize, which is read under
        /// targetSizeLock so it matches what PerformResize last stored.
        /// </summary>
        internal void GetScreenRect(ref CefRectangle screenRect)
        {
            Point screenOffset = GetScreenOffset();

            lock (targetSizeLock)
            {
                Size size = targetSize;
                screenRect = new CefRectangle(screenOffset.X, screenOffset.Y, size.Width, size.Height);
            }
        }

        /// <summary>
        /// Always at origin (0, 0). The size stays at least 1x1 once PerformResize has run at least
        /// once.
        /// </summary>
        internal void GetViewRect(out CefRectangle rect)
        {
            lock (targetSizeLock)
            {
                Size size = targetSize;
                rect = new CefRectangle(0, 0, size.Width, size.Height);
            }
        }

        /// <summary>
        /// The base class is disposed first. The remaining cleanup runs only for explicit disposal:
        /// the tooltip and popup are released, the bitmap is freed and marked disposed, and then
        /// the browser is closed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                if (toolTip != null)
                {
                    toolTip.Dispose();
                    toolTip = null;
                }

                if (popup != null)
                {
                    popup.Dispose();
                    popup = null;
                }

                lock (bitmapLock)
                {
                    if (bitmap != null)
                    {
                        bitmap.Dispose();
                        bitmap = null;
                    }
                    bitmapDisposed = true;
                }

                lock (browserLock)
                {
                    // The check-and-set under browserLock makes a second Dispose call return here
                    // without closing the host again.
                    if (browserDisposed)
                    {
                        return;
                    }
                    browserDisposed = true;

                    if (browserHost != null)
                    {
                        Instances.OnDispose(this);
                        // CloseBrowser(true) forces the close; the host is then disposed and
                        // cleared, so the drag handlers and ShowDevTools stop forwarding to it.
                        browserHost.CloseBrowser(true);
                        browserHost.Dispose();
                        browserHost = null;
                    }
                }
            }
        }

        protected override void OnDragDrop(DragEventArgs drgevent)
        {
            // Every drag-target override first runs the base handler, then forwards to the browser
            // only when a host exists.
            base.OnDragDrop(drgevent);

            if (browserHost == null)
            {
                return;
            }

            browserHost.DragTargetDrop(GetDragMouseEvent(drgevent));
        }

        protected override void OnDragEnter(DragEventArgs drgevent)
        {
            base.OnDragEnter(drgevent);

            if (browserHost == null)
            {
                return;
            }

            // For a drag the page itself started, this passes back the page's own cloned data
            // rather than data rebuilt from the Windows data object.
            CefDragData dragData = GetDragData(drgevent);
            browserHost.DragTargetDragEnter(dragData, GetDragMouseEvent(drgevent), GetDragOperations(drgevent.AllowedEffect));
        }

        protected override void OnDragLeave(EventArgs e)
        {
            base.OnDragLeave(e);

            if (browserHost == null)
            {
                return;
            }

            browserHost.DragTargetDragLeave();
        }

        protected override void OnDragOver(DragEventArgs drgevent)
        {
            base.OnDragOver(drgevent);

            if (browserHost == null)
            {
                return;
            }

            browserHost.DragTargetDragOver(GetDragMouseEvent(drgevent), GetDragOperations(drgevent.AllowedEffect));

            // When moving out of and into the web browser component must set the effect on every DragOver event
            drgevent.Effect = currentDropEffect;
        }

        /// <summary>
        /// The browser is created here rather than in the constructor, because the windowless
        /// browser needs this control's Handle as its parent.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);

            if (DesignMode)
            {
                return;
            }

            // The runtime is initialized lazily by the first control whose handle is created; if
            // initialization fails, creation throws.
            if (!Runtime.IsInitialized && !Runtime.Initialize())
                throw new InvalidOperationException("Cef::Initialize() failed");

            // Returning this value rather than the handle
            // in the OnHandleDestroyed event is necessary in
            // order to avoid the exception "Cannot access
            // a disposed object"
            handle = Handle;

            // Synchronously create the browser
            lock (browserLock)
            {
                // A control disposed before its handle exists never creates a browser, and it also
                // skips the IME setup and the resize below.
                if (browserDisposed)
                    return;

                CefWindowInfo wi = CefWindowInfo.Create();
                wi.SetAsWindowless(Handle, false);
                CefBrowserSettings settings = new CefBrowserSettings();
                // Caps how often the browser renders frames that arrive through HandleViewPaint.
                settings.WindowlessFrameRate = 60;
                // startUrl is the URL set through Url before this point.
                CefBrowserHost.CreateBrowser(wi, new Client(this), settings, startUrl, null, null);

                // Wait until the browser instance is created, note that the browser with this instance might already have been closed at this point if this browser control got destroyed very fast after being created
                if (!Monitor.Wait(browserLock, 30000))
                {
                    // The wait lasts at most 30 seconds. If it elapses without a Pulse from
                    // HandleBrowserAfterCreated, creation is treated as failed.
                    throw new InvalidOperationException("Browser creation timed out.");
                }
            }

            // The IME helper is created only after the browser exists, so WndProc ignores IME
            // messages until then.
            inputMethodEditor = new InputMethodEditor(Handle, new Font("Arial", 12));

            // A control that already had focus when its handle was created would otherwise not
            // pass that focus on to the new browser.
            if (Focused)
            {
                OnFocus(true);
            }

            // Sends the initial size; targetSize starts empty, so this always triggers the resize
            // handshake.
            PerformResize();
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            base.OnHandleDestroyed(e);

            // After this, GetScreenOffset returns (0, 0) instead of calling into a destroyed
            // window.
            handle = IntPtr.Zero;
        }

        protected override void OnLostFocus(EventArgs e)
        {
            if (!IsPopupVisible)
            {
                // Do not focus out of popups
                base.OnLostFocus(e);
            }

            // The tooltip is hidden on every focus loss, even while a popup keeps the base handler
            // from running.
            HideTooltip();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            // Pressing a mouse button or leaving the control hides any tooltip the page has shown.
            HideTooltip();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);

            HideTooltip();
        }

        /// <summary>
        /// The bitmap is drawn 1:1 at its own size, so if the control has grown since the last
        /// frame, the uncovered area keeps whatever the base paint left there.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            using (PerformanceLogger.Begin("CefBrowserControl.OnPaint"))
            {
                base.OnPaint(e);

                if (DesignMode)
                {
                    return;
                }

                lock (bitmapLock)
                {
                    if (bitmap != null)
                    {
                        Rectangle destination = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
                        e.Graphics.DrawImage(bitmap, destination, destination, GraphicsUnit.Pixel);
                    }
                }
            }

            if (showPerformanceInfo)
            {
                using (PerformanceLogger.Begin("CefBrowserControl.RenderPerformanceInfo"))
                {
                    string fps = "-";
                    // The newest timestamp is inserted first and the list is cut to five entries,
                    // so the rate covers at most four intervals.
                    renderTimeStamps.Insert(0, DateTime.Now);
                    renderTimeStamps = renderTimeStamps.Take(5).ToList();

                    if (renderTimeStamps.Count > 1)
                    {
                        TimeSpan difference = renderTimeStamps.First() - renderTimeStamps.Last();
                        // The rate is the number of intervals divided by the elapsed time. For
                        // example, five stamps spanning 0.1 s give 0.025 s per frame, shown as
                        // 40.0 Hz; with a single stamp, "-" is shown.
                        double average = difference.TotalSeconds / (renderTimeStamps.Count - 1);
                        fps = (1 / average).ToString("N1", CultureInfo.CurrentUICulture);
                    }

                    string text = "FPS " + fps + " Hz";
                    // The text is measured first so the Lavender background fits exactly behind it
                    // at the top-left corner.
                    SizeF size = e.Graphics.MeasureString(text, DefaultFont, Width);
                    e.Graphics.FillRectangle(Brushes.Lavender, new RectangleF(0, 0, size.Width, size.Height));
                    e.Graphics.DrawString(text, DefaultFont, Brushes.Black, 0, 0);
                }
            }
        }

        /// <summary>
        /// Drags from outside get a new drag data object. Only text is carried over, taken from the
        /// Windows text format or else "text/plain". When no text is found, the data has no
        /// fragment.
        /// </summary>
        private CefDragData GetDragData(DragEventArgs e)
        {
            if (currentInternalDragData != null)
            {
                return currentInternalDragData;
            }

            CefDragData dragData = CefDragData.Create();
            IDataObject dataObject = e.Data;

            string text = dataObject.GetData(DataFormats.Text) as string ?? dataObject.GetData("text/plain") as string;
            if (!string.IsNullOrEmpty(text))
            {
                dragData.SetFragmentText(text);
            }

            return dragData;
        }

        private CefMouseEvent GetDragMouseEvent(DragEventArgs e)
        {
            // DragEventArgs reports screen coordinates, so they are converted to client
            // coordinates, the space the browser's view uses.
            Point point = PointToClient(new Point(e.X, e.Y));
            return new CefMouseEvent
            {
                X = point.X,
                Y = point.Y,
                Modifiers = GetEventFlags(e.KeyState)
            };
        }

        /// <summary>
        /// Copy, Move and Link map across one to one; any other effect bits, such as Scroll, are
        /// dropped, so Scroll alone yields None.
        /// </summary>
        private CefDragOperationsMask GetDragOperations(DragDropEffects effects)
        {
            return (effects.HasFlag(DragDropEffects.Copy) ? CefDragOperationsMask.Copy : CefDragOperationsMask.None)
                | (effects.HasFlag(DragDropEffects.Move) ? CefDragOperationsMask.Move : CefDragOperationsMask.None)
                | (effects.HasFlag(DragDropEffects.Link) ? CefDragOperationsMask.Link : CefDragOperationsMask.None);
        }

        /// <summary>
        /// The KeyState bits follow the WinForms DragEventArgs.KeyState layout. For example,
        /// keyState 9 (left button 1 plus Ctrl 8) yields LeftMouseButton|ControlDown.
        /// </summary>
        private static CefEventFlags GetEventFlags(int keyState)
        {
            KeyState state = (KeyState)keyState;
            return (state.HasFlag(KeyState.LeftMouseButton) ? CefEventFlags.LeftMouseButton : CefEventFlags.None)
                | (state.HasFlag(KeyState.MiddleMouseButton) ? CefEventFlags.MiddleMouseButton : CefEventFlags.None)
                | (state.HasFlag(KeyState.RightMouseButton) ? CefEventFlags.RightMouseButton : CefEventFlags.None)
                | (state.HasFlag(KeyState.Ctrl) ? CefEventFlags.ControlDown : CefEventFlags.None)
                | (state.HasFlag(KeyState.Alt) ? CefEventFlags.AltDown : CefEventFlags.None)
                | (state.HasFlag(KeyState.Shift) ? CefEventFlags.ShiftDown : CefEventFlags.None);
        }

        /// <summary>
        /// Returns the screen position of the client area's top-left corner, or (0, 0) when no
        /// handle is set.
        /// </summary>
        private Point GetScreenOffset()
        {
            Point point = new Point(0, 0);
            if (handle != IntPtr.Zero)
            {
                NativeMethods.ClientToScreen(handle, ref point);
            }
            return point;
        }

        /// <summary>
        /// Every size change goes through the resize handshake, except in the designer, where no
        /// browser exists.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);

            if (DesignMode)
            {
                return;
            }

            PerformResize();
        }

        protected override void WndProc(ref Message message)
        {
            // Before the base handling, the IME composition window is placed at client (0, 0)
            // whenever the helper reports that the message needs a position update.
            if (inputMethodEditor != null && inputMethodEditor.ShouldUpdatePosition(message))
            {
                inputMethodEditor.SetImeWindowPosition(0, 0);
            }
            base.WndProc(ref message);
        }

        private void PerformResize()
        {
            lock (targetSizeLock)
            {
                // Each side is clamped to at least 1; for example, a ClientSize of 0x300 becomes
                // 1x300.
                Size newSize = new Size(Math.Max(1, ClientSize.Width), Math.Max(1, ClientSize.Height));
                bool needsResize = targetSize != newSize;
                targetSize = newSize;

                if (needsResize)
                {
                    // The host is asked to resize only when the size actually changed; the loop
                    // then waits in 100 ms slices until HandleViewPaint clears pendingResize or
                    // the host goes away.
                    pendingResize = true;
                    browserHost?.Resize();
                    while (pendingResize && browserHost != null)
                    {
                        // Monitor.Wait releases targetSizeLock during each slice, which lets
                        // GetViewRect read the new targetSize and HandleViewPaint clear the flag.
                        Monitor.Wait(targetSizeLock, 100);
                    }
                }
            }
        }

        /// <summary>
        /// Bit values of DragEventArgs.KeyState as read by GetEventFlags.
        /// </summary>
        [Flags]
        private enum KeyState
        {
            Shift = 1 << 2,
            Ctrl = 1 << 3,
            Alt = 1 << 5,
            LeftMouseButton = 1 << 0,
            MiddleMouseButton = 1 << 4,
            RightMouseButton = 1 << 1
        }

        public void Reload()
        {
            // Does nothing until the browser has been created.
            if (browser != null)
            {
                browser.Reload();
            }
        }

        public void OnPreKeyEvent(IKeyEventArgs keyEvent)
        {
            // The cast requires the concrete PreKeyEventArgs type; any other IKeyEventArgs throws
            // InvalidCastException.
            PreKeyEventArgs args = (PreKeyEventArgs)keyEvent;
            // The Ctrl+Alt+Shift combinations with F5, F11 and F12 reload the page, toggle the FPS
            // overlay and open the developer tools. BrowserPreKeyEvent is still raised afterwards
            // for these keys too.
            switch (args.KeyData)
            {
                case Keys.Control | Keys.Alt | Keys.Shift | Keys.F5:
                    Reload();
                    break;
                case Keys.Control | Keys.Alt | Keys.Shift | Keys.F11:
                    ShowPerformanceInfo = !ShowPerformanceInfo;
                    break;
                case Keys.Control | Keys.Alt | Keys.Shift | Keys.F12:
                    ShowDevTools();
                    break;
            }

            EventHandler<PreKeyEventArgs> eventHandler = BrowserPreKeyEvent;
            if (eventHandler != null)
            {
                try
                {
                    eventHandler(this, args);
                }
                catch (Exception)
                {
                    // Ignore faulty event handlers
                }
            }
        }

        /// <summary>
        /// Returns false without raising BrowserNavigate for URLs that LoadHandler filters.
        /// Otherwise it returns the Handled flag, or true when a handler throws.
        /// </summary>
        public bool HandleRequestBeforeBrowse(string url, bool isMainFrame, bool isRedirect)
        {
            if (LoadHandler.PreventBrowserNavigateEvent(url))
            {
                return false; // We have internal navigation, so we do not raise the event. This is used to disable node linking between visualizations in different windows on the same page
            }

            EventHandler<NavigationEventArgs> eventHandler = BrowserNavigate;
            NavigationEventArgs args = new NavigationEventArgs(url, isMainFrame, isRedirect);
            if (eventHandler != null)
            {
                try
                {
                    eventHandler(this, args);
                }
                catch (Exception)
                {
                    // Ignore faulty event handlers
                    return true;
                }
            }
            return args.Handled;
        }

        /// <summary>
        /// Opens the developer tools in their own popup window with a plain client; does nothing
        /// until a host exists.
        /// </summary>
        public void ShowDevTools()
        {
            if (browserHost == null)
                return;

            CefWindowInfo windowInfo = CefWindowInfo.Create();
            windowInfo.SetAsPopup(IntPtr.Zero, "Developer tools");
            browserHost.ShowDevTools(windowInfo, new DevToolsClient(), new CefBrowserSettings(), new CefPoint(0, 0));
        }

        public void Stop()
        {
            // StopLoad is called under browserLock, so it cannot run against a browser that
            // HandleBrowserBeforeClose is disposing at the same moment.
            lock (browserLock)
            {
                if (browser != null)
                {
                    browser.StopLoad();
                }
            }
        }

        /// <summary>
        /// A client with no handlers overridden, used only for the developer tools window.
        /// </summary>
        private class DevToolsClient : CefClient
        {
            public DevToolsClient()
            {
            }
        }

        /// <summary>
        /// Starts PDF output with backgrounds printed, then blocks the caller until the callback
        /// signals or the time limit ends. It returns callback.Success as it stands at that point,
        /// and false when no host exists.
        /// </summary>
        public bool PrintToPdf(string path, int timeoutMs)
        {
            if (browserHost != null)
            {
                var start = DateTime.Now;
                var timeLeft = (int)(timeoutMs - (int)((DateTime.Now - start).TotalMilliseconds));
                CefPdfPrintSettings settings = new CefPdfPrintSettings();
                settings.PrintBackground = true;
                PdfPrintCallback callback = new PdfPrintCallback();
                browserHost.PrintToPdf(path, settings, callback);
                callback.WaitOne(TimeSpan.FromMilliseconds(timeLeft));

                return callback.Success;
            }

            return false;
        }

        /// <summary>
        /// Custom data format names added by StartDragging when the dragged JSON object has the
        /// matching key; a drop target reads the JSON text back by the same name.
        /// </summary>
        private static class EltenoDataFormats
        {
            public const string Expressions = "Elteno.Expressions.Json";
            public const string PageUrl = "Elteno.PageUrl";
            public const string VisualUrl = "Elteno.VisualUrl";
        }
    }
}
