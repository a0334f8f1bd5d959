/*
 * Handles display events for an interactive browser control: tooltips and cursor changes are
 * forwarded to the owning control, console messages are left to CEF, and status messages are
 * dropped. Each callback runs inside a PerformanceLogger scope.
 */
using Xilium.CefGlue;

namespace Elteno.Dxp.Cef
{
    internal sealed class DisplayHandler : CefDisplayHandler
    {
        public DisplayHandler(ICefBrowserControl owner)
        {
            if (owner == null)
            {
                throw new System.ArgumentNullException("owner");
            }

            this.owner = owner;
        }

        protected override bool OnConsoleMessage(CefBrowser browser, CefLogSeverity level, string message, string source, int line)
        {
            using (PerformanceLogger.Begin("DisplayHandler.StartDragging"))
            {
                // Returning false lets CEF handle the console message as usual.
                return false;
            }
        }

        protected override void OnStatusMessage(CefBrowser browser, string value)
        {
            using (PerformanceLogger.Begin("DisplayHandler.OnStatusMessage"))
            {
            }
        }

        protected override bool OnTooltip(CefBrowser browser, string text)
        {
            using (PerformanceLogger.Begin("DisplayHandler.OnTooltip"))
            {
                this.owner.OnTooltip(text);
                // Returning true reports the tooltip as handled once the owner has received it.
                return true;
            }
        }

        protected override bool OnCursorChange(CefBrowser browser, System.IntPtr cursorHandle, CefCursorType type, CefCursorInfo customCursorInfo)
        {
            using (PerformanceLogger.Begin("DisplayHandler.OnCursorChange"))
            {
                // The owner's result tells CEF whether the cursor change was handled.
                return this.owner.HandleCursorChanged(cursorHandle, type, customCursorInfo);
            }
        }

        private readonly ICefBrowserControl owner;
    }
}
