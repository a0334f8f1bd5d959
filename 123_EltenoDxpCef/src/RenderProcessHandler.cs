/*
 * Connects the renderer process to MessageBus: each new V8 context is passed on after the base
 * handler runs, and incoming process messages are forwarded, with true returned only when
 * MessageBus handled the message.
 */
using Xilium.CefGlue;

namespace Elteno.Dxp.Cef
{
    internal sealed class RenderProcessHandler : CefRenderProcessHandler
    {
        protected override void OnContextCreated(
            CefBrowser browser,
            CefFrame frame,
            CefV8Context context)
        {
            // The base runs first; then the EltenoCef object is added to the context.
            base.OnContextCreated(browser, frame, context);
            MessageBus.OnContextCreated(browser, frame, context);
        }

        protected override bool OnProcessMessageReceived(
            CefBrowser browser,
            CefFrame frame,
            CefProcessId sourceProcess,
            CefProcessMessage message)
        {
            if (MessageBus.OnProcessMessageReceived(browser, sourceProcess, message))
                return true;

            return false;
        }
    }
}
