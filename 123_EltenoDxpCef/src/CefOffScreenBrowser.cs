/*
 * Renders a web page in a windowless CEF browser so it can be screenshotted, printed to PDF or
 * scripted without showing a window. The constructor creates the browser and blocks on browserLock
 * until the life-span handler stores the browser and pulses. Load-state changes pulse the same
 * lock so WaitForLoad wakes. Screenshots go through the nested HandshakeMachine: TakeScreenshot
 * starts it, every CEF paint is fed to it under the machine lock, and it pulses the waiting caller
 * once the page script has painted the expected marker pixels. Size and pixel ratio are shared
 * with the render handler under targetSizeLock, and an optional debug folder collects frames
 * written after each screenshot.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Xilium.CefGlue;

namespace Elteno.Dxp.Cef
{
  /// <summary>
  /// Represents a headless CEF browser.
  /// Used to take a screenshot of a browser page without showing the window.
  /// In contrast to a Web Player screenshot, the window property will be defined.
  /// It utilizes off-screen rendering in CEF.
  /// </summary>
  sealed class CefOffScreenBrowser : ICefDisposable
  {
    /// <summary>
    /// Class constructor. Sets the initial size of the viewport.
    /// </summary>
    public CefOffScreenBrowser(Uri uri, Size size, Action checkCancel = null, int devicePixelRatio = 1)
    {
      // The ratio sets the scale factor given to CEF and the size of the handshake marker cells,
      // so values below 1 are rejected.
      if (devicePixelRatio < 1)
        throw new ArgumentException("devicePixelRatio must be greater than or equal to 1.");
      if (!Runtime.Initialize())
        throw new InvalidOperationException("Failed to initialize CEF.");
      Instances.OnControlCreated(this);
      targetSize = size;
      this.devicePixelRatio = devicePixelRatio;
      // A null callback becomes a no-op so TakeScreenshot can call it unconditionally on every
      // loop.
      this.checkCancel = checkCancel ?? (() => { });
      // The handlers must exist before CreateBrowser, because HeadlessCefClient hands these fields
      // to CEF from its getters.
      machine = new HandshakeMachine(this);
      lifeSpanHandler = new HeadlessCefLifeSpanHandler(this);
      renderHandler = new HeadlessCefRenderHandler(this);
      loadHandler = new HeadlessCefLoadHandler(this);
      displayHandler = new HeadlessCefDisplayHandler(this);
      // The lock is taken before CreateBrowser so the pulse from OnAfterCreated, which needs the
      // same lock, cannot come before Monitor.Wait starts; Wait releases the lock while it blocks.
      lock(browserLock)
      {
        var windowInfo = CefWindowInfo.Create();
        // There is no parent window handle: frames arrive only through the render handler's
        // OnPaint.
        windowInfo.SetAsWindowless(IntPtr.Zero, false);
        CefBrowserHost.CreateBrowser(
          windowInfo: windowInfo,
          client: new HeadlessCefClient(this),
          settings: new CefBrowserSettings { WindowlessFrameRate = MaxFrameRate },
          url: uri.ToString(),
          extraInfo: null,
          requestContext: null);
        // Wait returns false if 5000 ms pass without a pulse, and then construction fails.
        if (!Monitor.Wait(browserLock, 5000))
          throw new InvalidOperationException("Browser creation timed out.");
      }
      // The configured folder is used only if it already exists, so a missing folder leaves
      // debugging off instead of making DebugFrames throw.
      var debugFolder = RuntimeOptions.OffScreenDebugFolder;
      if (!string.IsNullOrEmpty(debugFolder) && Directory.Exists(debugFolder))
        DebugFolder = debugFolder;
    }

    /// <summary>
    /// Debugging tools. If set, will cause CefOffscreenBrowser to flush each screenshot
    /// it takes into the folder. The folder must exist, it will not be created.
    /// The purpose is to see the state of the CEF canvas and our handshaking
    /// logic interacting with it to try to debug fickle bugs, i.e. weird rendering
    /// artifacts.
    /// </summary>
    public string DebugFolder
    {
      // Returns an empty string when debugging is off; the machine lock matches the lock used by
      // the paint and screenshot code that read debugFrames.
      get
      {
        lock (machine)
          return debugFrames != null ? debugFrames.FolderPath : string.Empty;
      }
      // Replacing the folder disposes the old collector and drops its unflushed frames; null or
      // empty turns debugging off.
      set
      {
        lock (machine)
        {
          if (debugFrames != null)
          {
            debugFrames.Dispose();
            debugFrames = null;
          }
          if (!string.IsNullOrEmpty(value))
            debugFrames = new DebugFrames(value);
        }
      }
    }

    public void Dispose()
    {
      // The host is closed first, under browserLock. Nulling browserHost makes WaitForLoad fail,
      // so later Eval, screenshot and PDF calls return early, and a second Dispose skips this
      // block.
      lock (browserLock)
      {
        if (browserHost != null)
        {
          Instances.OnDispose(this);
          browserHost.CloseBrowser(true);
          browserHost.Dispose();
          browserHost = null;
        }
      }
      // Taken after browserLock is released, never nested inside it, so a paint in progress
      // finishes before the bitmaps are disposed.
      lock (machine)
      {
        machine.Dispose();
        if (debugFrames != null)
        {
          debugFrames.Dispose();
          debugFrames = null;
        }
      }
    }

    /// <summary>
    /// Load wait and script share one budget: with timeoutMs 1000 and a 300 ms load, the script
    /// gets 700 ms; a load that used it all leaves 0. A failed load gives an EvalResult with Error
    /// set, so Success is false.
    /// </summary>
    public EvalResult Eval(string scriptCode, int timeoutMs)
    {
      var start = DateTime.Now;
      if (!WaitForLoad(timeoutMs))
        return new EvalResult(null, string.Format(CultureInfo.InvariantCulture, "Browser failed to load within {0} ms.", timeoutMs));
      var remainingTimeOut = Math.Max(0, (int)(timeoutMs - (DateTime.Now - start).TotalMilliseconds));
      var result = MessageBus.Eval(browser, scriptCode, remainingTimeOut);
      return result;
    }

    /// <summary>
    /// Does nothing before the browser is created or after it closed; the lock stops OnBeforeClose
    /// from clearing browser during the call.
    /// </summary>
    public void NavigateTo(Uri uri)
    {
      lock (browserLock)
      {
        if (browser != null)
        {
          using (var frame = browser.GetMainFrame())
          {
            frame.LoadUrl(uri.ToString());
          }
        }
      }
    }

    /// <summary>
    /// Returns false without a host or if loading times out; otherwise the PDF callback gets
    /// whatever time remains.
    /// </summary>
    public bool PrintToPdf(string path, int timeoutMs)
    {
      if (browserHost != null)
      {
        var start = DateTime.Now;
        if (!WaitForLoad(timeoutMs))
          return false;
        var remainingTimeOut = Math.Max(0, timeoutMs - (int)(DateTime.Now - start).TotalMilliseconds);
        var settings = new CefPdfPrintSettings { PrintBackground = true };
        // Paper size comes from the target size at 96 pixels per inch, so 960×480 pixels gives
        // 10×5 inches.
        settings.PaperWidth = ToInches(targetSize.Width);
        settings.PaperHeight = ToInches(targetSize.Height);
        var callback = new PdfPrintCallback();
        browserHost.PrintToPdf(path, settings, callback);
        // Waits at most the remaining budget, then returns whatever the callback reports at that
        // moment.
        callback.WaitOne(TimeSpan.FromMilliseconds(remainingTimeOut));
        return callback.Success;
      }
      return false;
    }

    /// <summary>
    /// Updates the target canvas size. The next screenshot will
    /// render at the new canvas size.
    /// </summary>
    public void Resize(Size newSize, int newDevicePixelRatio)
    {
      // Size and ratio change together under the lock, so GetViewRect and GetScreenInfo never see
      // a mismatched pair.
      lock (targetSizeLock)
      {
        targetSize = newSize;
        devicePixelRatio = newDevicePixelRatio;
      }
      // The host is read once into a local, so a Dispose that nulls the field cannot do it between
      // the check and the call.
      var host = browserHost;
      if (host != null)
        host.Resize();
    }

    /// <summary>
    /// Holds the machine lock for the whole handshake; Monitor.Wait releases it so paint callbacks,
    /// which lock the machine in HandleViewPaint, can advance the phases. Returns Complete, or
    /// WaitForHandshake with the last painted frame if time runs out.
    /// </summary>
    public BrowserScreenshot TakeScreenshot(int timeoutMs)
    {
      var start = DateTime.Now;
      if (!WaitForLoad(timeoutMs))
        return new BrowserScreenshot(BrowserScreenshot.Status.WaitForLoad, null);
      lock (machine)
      {
        try
        {
          // Injects the handshake script and sends the first handshake request to the page.
          machine.Start();
          while((DateTime.Now - start).TotalMilliseconds < timeoutMs)
          {
            // allow cancellation of the screenshot task
            checkCancel();
            if (machine.Done())
            {
              // A clone is returned because Stop in the finally block clears the machine's bitmap.
              return new BrowserScreenshot(BrowserScreenshot.Status.Complete, machine.GetBitmapData().Clone());
            }
            // wake every 100 ms or after screenshot is complete by OnPaint callback.
            Monitor.Wait(machine, Math.Min(100, (int)Math.Max(0, timeoutMs - (DateTime.Now - start).TotalMilliseconds)));
          }
          return new BrowserScreenshot(BrowserScreenshot.Status.WaitForHandshake, machine.GetBitmapData().Clone());
        }
        finally
        {
          // Runs even when checkCancel throws, so the machine always returns to Idle and the page
          // script is cleaned up; debug frames are flushed once per screenshot.
          machine.Stop();
          if (debugFrames != null)
            debugFrames.Flush();
        }
      }
    }

    /// <summary>
    /// Passed to CEF as the windowless frame rate, which caps how often paint callbacks arrive.
    /// </summary>
    private const int MaxFrameRate = 30;

    /// <summary>
    /// 96 pixels make one inch, so 1920 gives 20.0.
    /// </summary>
    internal static double ToInches(int pixelsAt96Dpi)
    {
      return pixelsAt96Dpi / 96.0;
    }

    /// <summary>
    /// Returning false at ratio 1 leaves CEF its default screen info. Otherwise, at ratio 2 and
    /// 800×600, it reports scale factor 2 and a screen rectangle of 0,0,800,600 that matches the
    /// view.
    /// </summary>
    private bool GetScreenInfo(CefScreenInfo screenInfo)
    {
      // These locals shadow the fields so one consistent snapshot is read under the lock.
      Size targetSize;
      int devicePixelRatio;
      lock (targetSizeLock)
      {
        devicePixelRatio = this.devicePixelRatio;
        if (devicePixelRatio == 1)
          return false;
        targetSize = this.targetSize;
      }
      screenInfo.DeviceScaleFactor = devicePixelRatio;
      screenInfo.DepthPerComponent = 8;
      screenInfo.Rectangle = new CefRectangle(0, 0, targetSize.Width, targetSize.Height);
      screenInfo.AvailableRectangle = screenInfo.Rectangle;
      return true;
    }

    /// <summary>
    /// Runs on each CEF view paint. Frames and phase transitions are logged only when the machine
    /// is not Idle after the paint, so paints outside a handshake leave no debug output.
    /// </summary>
    private void HandleViewPaint(IntPtr buffer, int width, int height, Rectangle dirtyRectangle)
    {
      lock (machine)
      {
        // stash old phase and log any updates that happen in this function.
        var oldPhase = machine.GetPhase();
        machine.OnPaint(buffer, width, height);
        var newPhase = machine.GetPhase();
        if (debugFrames != null && newPhase != HandshakeMachine.Phase.Idle)
        {
          debugFrames.WriteConsoleMessage(oldPhase.ToString() + " -> " + newPhase.ToString());
          debugFrames.AddFrame(machine.GetBitmapData(), dirtyRectangle);
        }
      }
    }

    /// <summary>
    /// PulseAll wakes every thread waiting in WaitForLoad, and the constructor if it is still
    /// waiting.
    /// </summary>
    private void OnLoadingStateChange()
    {
      lock (browserLock)
      {
        Monitor.PulseAll(browserLock);
      }
    }

    /// <summary>
    /// Helper method. Used before we can Eval or use screenshotting apis.
    /// </summary>
    private bool WaitForLoad(int timeoutMs)
    {
      // Also polls every 100 ms, so a load that finishes without a pulse is still seen. A timeout
      // of 0 skips the loop and returns false.
      var endTime = DateTime.Now.AddMilliseconds(timeoutMs);
      lock (browserLock)
      {
        while (DateTime.Now < endTime)
        {
          // Fails at once if the browser is not yet created or is already closed.
          if (browser == null || browserHost == null)
            return false;
          if (!browser.IsLoading && browser.HasDocument)
            return true;
          Monitor.Wait(browserLock, 100);
        }
      }
      return false;
    }

    /// <summary>
    /// Runs a two-step handshake with the page script: the script is asked to paint marker colors
    /// into the top-left cells, and seeing them shows that the painted frame reflects the script's
    /// state. Phases advance one at a time through phase++, which relies on the enum order.
    /// </summary>
    private class HandshakeMachine : IDisposable
    {
      private const int HandshakePixelSize = 1;

      public HandshakeMachine(CefOffScreenBrowser parent)
      {
        this.parent = parent;
      }

      public enum Phase
      {
        Idle,
        InitiateHandshake,
        WaitForFirstPixel,
        WaitForSecondPixel,
        Done
      }

      /// <summary>
      /// A new array on each access. First returns the first color that differs from the sampled
      /// pixels; with three colors and two pixels to avoid, one always qualifies.
      /// </summary>
      private static Color[] HandshakeColors
      {
        get
        {
          return new Color[] { Color.FromArgb(255, 255, 0, 255),
                               Color.FromArgb(255, 0, 255, 0),
                               Color.FromArgb(255, 255, 255, 0) };
        }
      }

      /// <summary>
      /// Reads the embedded script on every call and throws if the resource is missing.
      /// </summary>
      private static string InstallHandshakerScript
      {
        get
        {
          var assembly = Assembly.GetExecutingAssembly();
          var resourceName = "Elteno.Dxp.Cef.CefOffScreenBrowser.js";
          using (var stream = assembly.GetManifestResourceStream(resourceName))
          {
            if (stream != null)
              using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
          }
          throw new InvalidOperationException("Could not find offscreen browser script");
        }
      }

      public void Dispose()
      {
        if (bitmap != null)
        {
          bitmap.Dispose();
          bitmap = null;
        }
        if (restorationImage != null)
        {
          restorationImage.Dispose();
          restorationImage = null;
        }
      }

      public bool Done()
      {
        return phase == Phase.Done;
      }

      /// <summary>
      /// Returns the live bitmap, which the next paint overwrites; callers that keep it must clone
      /// it.
      /// </summary>
      public BitmapData GetBitmapData()
      {
        return bitmap;
      }

      public Phase GetPhase()
      {
        return phase;
      }

      /// <summary>
      /// Main synchronisation point with the page's javascript. The page
      /// is required to have the matching javascript implementation to function
      /// correctly.
      /// </summary>
      public void OnPaint(IntPtr buffer, int width, int height)
      {
        // Marker cells are handshakeSize device pixels on a side, so they grow with the device
        // pixel ratio.
        int handshakeSize;
        lock (parent.targetSizeLock)
          handshakeSize = parent.devicePixelRatio;
        // At ratio 2 this is the second row of cells, x 0 and y 2 with size 4×2; originRect is the
        // same size at 0,0.
        var handshakeRect = new Rectangle(0, handshakeSize, handshakeSize * 2, handshakeSize);
        var originRect = new Rectangle(Point.Empty, handshakeRect.Size);
        // The bitmap is reallocated only when the frame size changes; otherwise each paint copies
        // into the existing one.
        var bitmapNeedsResize = bitmap == null || bitmap.Width != width || bitmap.Height != height;
        if (bitmapNeedsResize && bitmap != null)
        {
          bitmap.Dispose();
          bitmap = null;
        }
        if (bitmapNeedsResize)
          bitmap = new BitmapData(width, height);
        bitmap.CopyPixels(buffer);
        // Checked after copying; the markers sample two cells in each direction.
        if (width < 2 * handshakeSize || height < 2 * handshakeSize)
          throw new ArgumentException("Cannot run HandshakeMachine on bitmap with less than 2x2 pixels.");

        switch(phase)
        {
          // While Idle, every paint picks a color unlike the first-row cells, so Start can skip
          // InitiateHandshake. InitiateHandshake picks one on the next paint, then sends the first
          // request.
          case Phase.InitiateHandshake:
          case Phase.Idle:
            // find another color to use as the handshake token
            handshakePixel = HandshakeColors.First((c) => bitmap.GetPixel(0, 0) != c && bitmap.GetPixel(handshakeSize, 0) != c);
            if (phase == Phase.InitiateHandshake)
            {
              StartHandshake();
              phase++;
            }
            break;
          case Phase.WaitForFirstPixel:
            // The first step is acknowledged when the pixel at 0,0 shows the color sent by
            // StartHandshake.
            if (bitmap.GetPixel(0, 0) == handshakePixel)
            {
              // find yet another color to use in the handshake
              handshakePixel = HandshakeColors.First((c) => bitmap.GetPixel(0, handshakeSize) != c && bitmap.GetPixel(handshakeSize, handshakeSize) != c);
              // save the pixels that the second handshake step will cover
              restorationImage = new BitmapData(originRect.Width, originRect.Height);
              // Keeps a copy of the second-row cells before the second marker covers them; the
              // call at the WaitForSecondPixel step copies it back with the arguments reversed.
              restorationImage.CopyFrom(bitmap, originRect, handshakeRect);
              // The second request uses the new color, which is then expected at 0,handshakeSize.
              FastEval("sfHandshaker.handshake({0},{1},'{2}');", 1, 1, ColorTranslator.ToHtml(handshakePixel));
              phase++;
            }
            break;
          case Phase.WaitForSecondPixel:
            // The second marker is replaced by the saved pixels before the bitmap is returned.
            if (bitmap.GetPixel(0, handshakeSize) == handshakePixel)
            {
              // restore the covered pixels
              bitmap.CopyFrom(restorationImage, handshakeRect, originRect);
              // done
              phase++;
              // The caller holds the machine lock, as PulseAll requires; this wakes
              // TakeScreenshot's Monitor.Wait.
              Monitor.PulseAll(this);
            }
            break;
          // Done ignores further paints for the phase; only Stop resets it.
          default:
            break;
        }
      }

      /// <summary>
      /// Must be called *after* loading is complete. Starts a "handshake", a form
      /// of loose synchronization between the render state and the javascript/browser
      /// state.
      /// </summary>
      public void Start()
      {
        // The handshake script is injected again at the start of every screenshot.
        FastEval(InstallHandshakerScript);
        // Color.Empty means no paint has picked a color since Stop, so the first paint must pick
        // one (InitiateHandshake) before the first request can go out.
        if (handshakePixel.Equals(Color.Empty))
        {
          phase = Phase.InitiateHandshake;
        }
        else
        {
          StartHandshake();
          phase = Phase.WaitForFirstPixel;
        }
      }

      /// <summary>
      /// Must be called *after* the screenshot is taken. Cleans up the handshake state,
      /// and resets the state machine so it's ready to go again next time.
      /// </summary>
      public void Stop()
      {
        // Resetting handshakePixel to Empty and clearing the bitmap keeps pixels and colors from
        // one screenshot out of the next.
        phase = Phase.Idle;
        FastEval("sfHandshaker.cleanup();");
        if (bitmap != null)
          bitmap.Clear(Color.Transparent);
        handshakePixel = Color.Empty;
        if (restorationImage != null)
        {
          restorationImage.Dispose();
          restorationImage = null;
        }
      }

      /// <summary>
      /// Evaluates the javascript without waiting for the result. You can't wait because the main message loop is
      /// blocked while we are taking the screenshot.
      /// </summary>
      private void FastEval(string format, params object[] args)
      {
        // Formatting is applied only when arguments are given, so the injected script can contain
        // braces without breaking string.Format.
        var script = args.Length > 0 ? string.Format(CultureInfo.InvariantCulture, format, args) : format;
        // Called while the machine lock may be held, so the lock order is machine then
        // browserLock. Code holding browserLock must not take the machine lock.
        lock (parent.browserLock)
        {
          if (parent.browser != null)
          {
            using (var frame = parent.browser.GetMainFrame())
              frame.ExecuteJavaScript(script, null, 0);
          }
        }
      }

      /// <summary>
      /// Triggers the events that kick off the render/JS handshake process
      /// with the current handshake color.
      /// </summary>
      private void StartHandshake()
      {
        // The first step of the handshake; OnPaint then waits for this color at pixel 0,0.
        FastEval("sfHandshaker.handshake({0},{1},'{2}');", 0, 1, ColorTranslator.ToHtml(handshakePixel));
      }

      private Color handshakePixel;

      private Phase phase;

      private BitmapData bitmap;

      private BitmapData restorationImage;

      private readonly CefOffScreenBrowser parent;
    }

    /// <summary>
    /// Supplies CEF with the view size and screen info from the parent and passes every view paint
    /// to HandleViewPaint.
    /// </summary>
    private class HeadlessCefRenderHandler : CefRenderHandler
    {
      public HeadlessCefRenderHandler(CefOffScreenBrowser parent) { this.parent = parent; }

      protected override CefAccessibilityHandler GetAccessibilityHandler()
      {
        return null;
      }

      /// <summary>
      /// The screen and view coincide because there is no window to offset the view.
      /// </summary>
      protected override bool GetRootScreenRect(CefBrowser browser, ref CefRectangle rect)
      {
        GetViewRect(browser, out rect);
        return true;
      }

      protected override bool GetScreenInfo(CefBrowser browser, CefScreenInfo screenInfo)
      {
        return parent.GetScreenInfo(screenInfo);
      }

      protected override bool GetScreenPoint(CefBrowser browser, int viewX, int viewY, ref int screenX, ref int screenY)
      {
        screenX = viewX;
        screenY = viewY;
        return true;
      }

      protected override void GetViewRect(CefBrowser browser, out CefRectangle rect)
      {
        Size targetSize;
        lock (parent.targetSizeLock)
          targetSize = parent.targetSize;
        rect = new CefRectangle(0, 0, targetSize.Width, targetSize.Height);
      }

      protected override void OnAcceleratedPaint(CefBrowser browser, CefPaintElementType type, CefRectangle[] dirtyRects, IntPtr sharedHandle)
      {
      }

      protected override void OnImeCompositionRangeChanged(CefBrowser browser, CefRange selectedRange, CefRectangle[] characterBounds)
      {
      }

      /// <summary>
      /// Only whole-view paints are handled; other element types throw. The dirty rectangles are
      /// merged into one for the debug frames.
      /// </summary>
      protected override void OnPaint(CefBrowser browser, CefPaintElementType type, CefRectangle[] dirtyRects, IntPtr buffer, int width, int height)
      {
        if (type != CefPaintElementType.View)
          throw new ArgumentException("Expected CefPaintElementType to be View");
        parent.HandleViewPaint(buffer, width, height, RectangleMerge.MergeDirty(dirtyRects));
      }

      protected override void OnPopupSize(CefBrowser browser, CefRectangle rect)
      {
      }

      protected override void OnScrollOffsetChanged(CefBrowser browser, double x, double y)
      {
      }

      private readonly CefOffScreenBrowser parent;
    }

    /// <summary>
    /// Copies page console messages into the debug log when debugging is on, then falls back to the
    /// base handling.
    /// </summary>
    private class HeadlessCefDisplayHandler : CefDisplayHandler
    {
      public HeadlessCefDisplayHandler(CefOffScreenBrowser parent) { this.parent = parent; }

      protected override bool OnConsoleMessage(CefBrowser browser, CefLogSeverity level, string message, string source, int line)
      {
        // Read once into a local because this runs without the machine lock and the field can be
        // replaced.
        var debugFrames = parent.debugFrames;
        if (debugFrames != null)
          debugFrames.WriteConsoleMessage(string.Format(CultureInfo.InvariantCulture, "{0}:{1} {2}", source, line, message));
        return base.OnConsoleMessage(browser, level, message, source, line);
      }

      protected override bool OnCursorChange(CefBrowser browser, IntPtr cursorHandle, CefCursorType type, CefCursorInfo customCursorInfo)
      {
        // Returns true to report the cursor change as handled, since there is no window to show a
        // cursor.
        return true;
      }

      private readonly CefOffScreenBrowser parent;
    }

    private class HeadlessCefLoadHandler : CefLoadHandler
    {
      public HeadlessCefLoadHandler(CefOffScreenBrowser parent) { this.parent = parent; }

      /// <summary>
      /// Every loading-state change, starting or finishing, wakes the waiting threads; WaitForLoad
      /// then checks the state itself.
      /// </summary>
      protected override void OnLoadingStateChange(CefBrowser browser, bool isLoading, bool canGoBack, bool canGoForward)
      {
        parent.OnLoadingStateChange();
      }

      private readonly CefOffScreenBrowser parent;
    }

    private sealed class HeadlessCefLifeSpanHandler : CefLifeSpanHandler
    {
      public HeadlessCefLifeSpanHandler(CefOffScreenBrowser parent) { this.parent = parent; }

      /// <summary>
      /// Stores the browser and host, then pulses browserLock, which the constructor is waiting on.
      /// </summary>
      protected override void OnAfterCreated(CefBrowser browser)
      {
        lock (parent.browserLock)
        {
          parent.browser = browser;
          parent.browserHost = browser.GetHost();
          Monitor.Pulse(parent.browserLock);
        }
        Instances.OnAfterCreated(parent, browser);
      }

      /// <summary>
      /// Disposes and clears the browser, so NavigateTo and FastEval become no-ops after close.
      /// </summary>
      protected override void OnBeforeClose(CefBrowser browser)
      {
        lock (parent.browserLock)
        {
          if (parent.browser != null)
          {
            parent.browser.Dispose();
            parent.browser = null;
          }
          Monitor.Pulse(parent.browserLock);
        }
        Instances.OnBeforeClose(parent, browser);
      }

      private readonly CefOffScreenBrowser parent;
    }

    /// <summary>
    /// Returns the handler instances created once in the constructor; process messages go to
    /// MessageBus, and its result says whether each one was handled.
    /// </summary>
    private class HeadlessCefClient : CefClient
    {
      public HeadlessCefClient(CefOffScreenBrowser parent) { this.parent = parent; }

      protected override CefDisplayHandler GetDisplayHandler()
      {
        return parent.displayHandler;
      }

      protected override CefLifeSpanHandler GetLifeSpanHandler()
      {
        return parent.lifeSpanHandler;
      }

      protected override CefLoadHandler GetLoadHandler()
      {
        return parent.loadHandler;
      }

      protected override CefRenderHandler GetRenderHandler()
      {
        return parent.renderHandler;
      }

      protected override bool OnProcessMessageReceived(CefBrowser browser, CefFrame frame, CefProcessId sourceProcess, CefProcessMessage message)
      {
        if (MessageBus.OnProcessMessageReceived(browser, sourceProcess, message))
          return true;
        return false;
      }

      private readonly CefOffScreenBrowser parent;
    }

    /// <summary>
    /// Keeps frames in memory until Flush. Files are named browserId-flushCount-frameIndex with
    /// four digits each, so 0003-0012-0005.bmp is browser 3, flush cycle 12, sixth frame.
    /// </summary>
    private class DebugFrames : IDisposable
    {
      public DebugFrames(string folderPath)
      {
        if (!Directory.Exists(folderPath))
          throw new ArgumentException("Folder to flush debug frames to does not exist: " + folderPath);
        this.folderPath = folderPath;
        this.browserId = nextBrowserId++;
      }

      public string FolderPath { get { return folderPath; } }

      /// <summary>
      /// Clones the bitmap because the machine's bitmap is overwritten on the next paint.
      /// </summary>
      public void AddFrame(BitmapData bitmap, Rectangle dirtyRectangle)
      {
        var fileName = Path.Combine(folderPath, browserId.ToString("D4") + 
            "-" + flushCount.ToString("D4") + "-" + debugFrames.Count.ToString("D4") + ".bmp");
        // by convention, the first line is always the file name
        // then we parse out JavaScript log messages (only those that happen in that render)
        var sb = new StringBuilder();
        sb.AppendLine(fileName);
        sb.AppendLine("TimeStamp: " + DateTime.Now.ToString("HH:mm:ss.fff"));
        lock(console)
          sb.Append(console);
        debugFrames.Add(new Frame(bitmap.Clone(), dirtyRectangle, fileName));
      }

      /// <summary>
      /// Disposes buffered bitmaps without writing them.
      /// </summary>
      public void Dispose()
      {
        foreach (var frame in debugFrames)
          frame.BitmapData.Dispose();
        debugFrames.Clear();
      }

      /// <summary>
      /// Outlines each frame's dirty rectangle in red, writes it as a BMP, and disposes it; then it
      /// clears the frames and console text and advances flushCount for the next file names.
      /// </summary>
      public void Flush()
      {
        foreach (var frame in debugFrames)
        {
          using (var bitmap = frame.BitmapData)
          using (var file = File.OpenWrite(frame.FileName))
          {
            bitmap.DrawRectangle(Color.Red, frame.DirtyRect);
            bitmap.SaveBmp(file);
          }
        }
        debugFrames.Clear();
        console.Clear();
        flushCount++;
      }

      public void WriteConsoleMessage(string message)
      {
        // Locked because console messages arrive from the display handler without the machine
        // lock.
        lock(console)
        {
          console.AppendFormat("[{0}] {1}", DateTime.Now, message);
          console.AppendLine();
        }
      }

      private readonly StringBuilder console = new StringBuilder();

      private readonly List<Frame> debugFrames = new List<Frame>();

      /// <summary>
      /// A debug frame captured during the handshake process, waiting to be flushed to disk.
      /// </summary>
      private sealed class Frame
      {
        public Frame(BitmapData bitmapData, Rectangle dirtyRect, string fileName) {
          BitmapData = bitmapData;
          DirtyRect = dirtyRect;
          FileName = fileName;
        }

        public BitmapData BitmapData { get; }

        public Rectangle DirtyRect { get; }

        public string FileName { get; }
      }

      private readonly int browserId;

      private readonly string folderPath;

      private static int nextBrowserId;

      private int flushCount;
    }

    private readonly Action checkCancel;
    private readonly CefDisplayHandler displayHandler;
    private readonly HeadlessCefLifeSpanHandler lifeSpanHandler;
    private readonly HeadlessCefLoadHandler loadHandler;
    /// <summary>
    /// Guards browser and browserHost, which the life-span handler sets and clears, and is the
    /// monitor for creation and load waits.
    /// </summary>
    private readonly object browserLock = new object();
    private readonly HandshakeMachine machine;
    private readonly HeadlessCefRenderHandler renderHandler;
    /// <summary>
    /// Guards targetSize and devicePixelRatio, which are read from CEF callbacks and written by
    /// Resize.
    /// </summary>
    private readonly object targetSizeLock = new object();
    private CefBrowser browser;
    private CefBrowserHost browserHost;
    /// <summary>
    /// Read and replaced under the machine lock, except in the display handler.
    /// </summary>
    private DebugFrames debugFrames;
    private int devicePixelRatio;
    private Size targetSize;
  }
}
