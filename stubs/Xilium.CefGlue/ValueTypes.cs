// A stand-in for the small value classes of Xilium.CefGlue (rectangles, points, screen info, mouse
// and key events, settings), written from their callers in the Elteno.Dxp.Cef parts.
using System;

namespace Xilium.CefGlue
{
    public struct CefRectangle
    {
        public CefRectangle(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        public override string ToString() => $"{{X={X},Y={Y},Width={Width},Height={Height}}}";
    }

    public struct CefPoint
    {
        public CefPoint(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; set; }
        public int Y { get; set; }
    }

    /// <summary>A selected text range (a class here, as its callers declare it nullable and plain).</summary>
    public sealed class CefRange
    {
        public CefRange(int from, int to)
        {
            From = from;
            To = to;
        }

        public int From { get; }
        public int To { get; }
    }

    public sealed class CefScreenInfo
    {
        public float DeviceScaleFactor { get; set; } = 1;
        public int Depth { get; set; } = 24;
        public int DepthPerComponent { get; set; } = 8;
        public bool IsMonochrome { get; set; }
        public CefRectangle Rectangle { get; set; }
        public CefRectangle AvailableRectangle { get; set; }
    }

    public struct CefMouseEvent
    {
        public CefMouseEvent(int x, int y, CefEventFlags modifiers)
        {
            X = x;
            Y = y;
            Modifiers = modifiers;
        }

        public int X { get; set; }
        public int Y { get; set; }
        public CefEventFlags Modifiers { get; set; }
    }

    public enum CefMouseButtonType { Left, Middle, Right }

    public sealed class CefKeyEvent
    {
        public CefKeyEventType EventType { get; set; }
        public CefEventFlags Modifiers { get; set; }
        public int WindowsKeyCode { get; set; }
        public int NativeKeyCode { get; set; }
        public bool IsSystemKey { get; set; }
        public char Character { get; set; }
        public char UnmodifiedCharacter { get; set; }
        public bool FocusOnEditableField { get; set; }
    }

    /// <summary>
    /// These classes carry no data in this stub, whereas CEF's versions expose cursor images, popup
    /// geometry, menu click details, download progress and request-context settings.
    /// </summary>
    public sealed class CefCursorInfo
    {
    }

    public sealed class CefPopupFeatures
    {
    }

    public sealed class CefContextMenuParams
    {
    }

    public sealed class CefDownloadItem
    {
    }

    public sealed class CefRequestContext
    {
    }

    /// <summary>
    /// A request here holds only its URL and is built with a constructor; in CEF it is made with
    /// CefRequest.Create and also holds the method, headers and post data.
    /// </summary>
    public sealed class CefRequest
    {
        public CefRequest(string url)
        {
            Url = url;
        }

        public string Url { get; set; }
    }

    /// <summary>The menu model handed to the context menu handler; Clear empties it.</summary>
    public sealed class CefMenuModel
    {
        /// <summary>
        /// There are no items to remove: Clear only returns true, whereas CEF's Clear removes every
        /// menu item.
        /// </summary>
        public bool Clear()
        {
            return true;
        }
    }

    public sealed class CefBrowserSettings
    {
        public int WindowlessFrameRate { get; set; } = 30;
    }

    public sealed class CefPdfPrintSettings
    {
        public bool PrintBackground { get; set; }
        public double PaperWidth { get; set; }
        public double PaperHeight { get; set; }
    }

    public sealed class CefSettings
    {
        public bool MultiThreadedMessageLoop { get; set; }
        public bool WindowlessRenderingEnabled { get; set; }
        public bool NoSandbox { get; set; }
        public string BrowserSubprocessPath { get; set; }
        public string CachePath { get; set; }
        public string RootCachePath { get; set; }
        public string LogFile { get; set; }
        public CefLogSeverity LogSeverity { get; set; }
        public int RemoteDebuggingPort { get; set; }
        public string Locale { get; set; }
    }

    public sealed class CefMainArgs
    {
        public CefMainArgs(string[] args)
        {
            Args = args ?? new string[0];
        }

        public string[] Args { get; }
    }

    /// <summary>How a browser is hosted: windowless (off-screen) or as a popup window.</summary>
    public sealed class CefWindowInfo
    {
        private CefWindowInfo()
        {
        }

        public IntPtr ParentHandle { get; private set; }
        public bool WindowlessRenderingEnabled { get; private set; }
        public bool TransparentPaintingEnabled { get; private set; }
        public string WindowName { get; private set; }

        public static CefWindowInfo Create()
        {
            return new CefWindowInfo();
        }

        public void SetAsWindowless(IntPtr parentHandle, bool transparent)
        {
            ParentHandle = parentHandle;
            WindowlessRenderingEnabled = true;
            TransparentPaintingEnabled = transparent;
        }

        public void SetAsPopup(IntPtr parentHandle, string windowName)
        {
            ParentHandle = parentHandle;
            WindowlessRenderingEnabled = false;
            WindowName = windowName;
        }
    }
}
