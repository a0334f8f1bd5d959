/*
 * Receives CEF's off-screen rendering callbacks and passes each one it handles to the owning
 * CefBrowserControl, wrapping every forwarded call in a PerformanceLogger scope so its time is
 * measured. Geometry queries (root screen rect, view rect, screen info, screen points) are
 * answered by the owner filling the ref or out values. Paint callbacks are split between the main
 * view and the popup. Popup show and size changes, drag start and drag cursor updates are passed
 * on as they come. The handler keeps no state besides the owner reference.
 */
using System;
using Xilium.CefGlue;

namespace Elteno.Dxp.Cef;

/// <summary>
/// Forwards events from CEF to a control.
/// </summary>
internal sealed class RenderHandler : CefRenderHandler
{
    /// <summary>
    /// Target of every forwarded callback, fixed for the handler's lifetime.
    /// </summary>
    private readonly CefBrowserControl owner;

    /// <summary>
    /// Creates a new instance of the <see cref="RenderHandler"/> class.
    /// </summary>
    /// <param name="owner">Control that handler is bound to.</param>
    public RenderHandler(CefBrowserControl owner)
    {
        this.owner = owner;
    }

    /// <inheritdoc />
    protected override bool GetRootScreenRect(CefBrowser browser, ref CefRectangle rect)
    {
        using (PerformanceLogger.Begin("RenderHandler.GetRootScreenRect"))
        {
            // Returning true tells CEF the rectangle was filled; the owner reports no outcome, so
            // CEF always treats it as valid.
            owner.GetScreenRect(ref rect);
            return true;
        }
    }

    /// <inheritdoc />
    protected override bool GetScreenInfo(CefBrowser browser, CefScreenInfo? screenInfo)
    {
        using (PerformanceLogger.Begin("RenderHandler.GetScreenInfo"))
        {
            // Unlike the other geometry calls, the owner's result is passed back, so the owner
            // decides whether CEF uses the filled screenInfo.
            return owner.GetScreenInfo(screenInfo);
        }
    }

    /// <inheritdoc />
    protected override bool GetScreenPoint(CefBrowser browser, int viewX, int viewY, ref int screenX, ref int screenY)
    {
        using (PerformanceLogger.Begin("RenderHandler.GetScreenPoint"))
        {
            // Converts view coordinates to screen coordinates in place; true reports the
            // conversion as done.
            owner.GetScreenPoint(viewX, viewY, ref screenX, ref screenY);
            return true;
        }
    }

    /// <inheritdoc />
    protected override void GetViewRect(CefBrowser browser, out CefRectangle rect)
    {
        using (PerformanceLogger.Begin("RenderHandler.GetViewRect"))
        {
            owner.GetViewRect(out rect);
        }
    }

    /// <inheritdoc />
    protected override void OnAcceleratedPaint(CefBrowser browser, CefPaintElementType type, CefRectangle[] dirtyRects, IntPtr sharedHandle)
    {
        // GPU acceleration is not supported.
    }

    /// <inheritdoc />
    protected override void OnImeCompositionRangeChanged(CefBrowser browser, CefRange? selectedRange, CefRectangle[]? characterBounds)
    {
        // Not implemented.
    }

    /// <inheritdoc />
    protected override void OnPaint(CefBrowser browser, CefPaintElementType type, CefRectangle[] dirtyRects, IntPtr buffer, int width, int height)
    {
        using (PerformanceLogger.Begin("RenderHandler.OnPaint"))
        {
            // Only View and Popup elements are drawn and any other type is dropped. The popup
            // method takes width and height before the dirty rectangles and buffer, the reverse of
            // the view method's order.
            if (type == CefPaintElementType.View)
            {
                owner.HandleViewPaint(dirtyRects, buffer, width, height);
            }
            else if (type == CefPaintElementType.Popup)
            {
                owner.HandlePopupPaint(width, height, dirtyRects, buffer);
            }
        }
    }

    /// <inheritdoc />
    protected override void OnPopupShow(CefBrowser browser, bool show)
    {
        using (PerformanceLogger.Begin("RenderHandler.OnPopupShow"))
        {
            // Visibility change only; the popup's position and size come separately through
            // OnPopupSize, and its pixels through the Popup branch of OnPaint.
            owner.HandlePopupShow(show);
        }
    }

    /// <inheritdoc />
    protected override void OnPopupSize(CefBrowser browser, CefRectangle rect)
    {
        using (PerformanceLogger.Begin("RenderHandler.OnPopupSize"))
        {
            owner.HandlePopupSize(rect);
        }
    }

    /// <inheritdoc />
    protected override void OnScrollOffsetChanged(CefBrowser browser, double x, double y)
    {
        // Not used.
    }

    /// <inheritdoc />
    protected override bool StartDragging(CefBrowser browser, CefDragData dragData, CefDragOperationsMask allowedOps, int x, int y)
    {
        using (PerformanceLogger.Begin("RenderHandler.StartDragging"))
        {
            // The owner's answer is returned as is, so the owner can decline the drag; CEF cancels
            // a drag when this returns false.
            return owner.StartDragging(dragData, allowedOps, x, y);
        }
    }

    /// <inheritdoc />
    protected override void UpdateDragCursor(CefBrowser browser, CefDragOperationsMask operation)
    {
        using (PerformanceLogger.Begin("RenderHandler.UpdateDragCursor"))
        {
            // Unlike the other forwarders, the browser is passed along so the owner can relate the
            // cursor update to it.
            owner.UpdateDragCursor(browser, operation);
        }
    }

    /// <inheritdoc />
    protected override CefAccessibilityHandler GetAccessibilityHandler()
    {
        // Not implemented.
        return null;
    }
}
