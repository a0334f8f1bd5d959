/*
 * Connects CEF browser lifetime callbacks to one owner control and to the shared Instances
 * registry. Creation and closing are reported to the owner first and then to Instances.
 * Instances.OnAfterCreated needs an earlier OnControlCreated for the same owner, and
 * Instances.OnBeforeClose throws if the owner is no longer tracked. Close and popup decisions are
 * left to the owner.
 */
using System;
using Xilium.CefGlue;

namespace Elteno.Dxp.Cef
{
    /// <summary>
    /// Tracks the runtime status of the browser by registering with an owner object.
    /// </summary>
    internal sealed class LifeSpanHandler : CefLifeSpanHandler
    {
        private readonly ICefBrowserControl owner;

        public LifeSpanHandler(ICefBrowserControl owner)
        {
            // Null is rejected here, so every later callback can call the owner without checking.
            if (owner == null)
                throw new ArgumentNullException("owner");

            this.owner = owner;
        }

        protected override bool DoClose(CefBrowser browser)
        {
            bool close = owner.HandleBrowserDoClose(browser);
            RuntimeOptions.DebugLog(() => $"{owner.GetType().FullName} DoClose #{browser.Identifier} = {close}");
            return close;
        }

        protected override void OnAfterCreated(CefBrowser browser)
        {
            owner.HandleBrowserAfterCreated(browser);
            Instances.OnAfterCreated(owner, browser);
        }

        protected override void OnBeforeClose(CefBrowser browser)
        {
            owner.HandleBrowserBeforeClose(browser);
            Instances.OnBeforeClose(owner, browser);
        }

        protected override bool OnBeforePopup(
            CefBrowser browser,
            CefFrame frame,
            string targetUrl,
            string targetFrameName,
            CefWindowOpenDisposition targetDisposition,
            bool userGesture,
            CefPopupFeatures popupFeatures,
            CefWindowInfo windowInfo,
            ref CefClient client,
            CefBrowserSettings settings,
            ref CefDictionaryValue extraInfo,
            ref bool noJavascriptAccess)
        {
            bool handled = owner.HandleBeforePopup(targetUrl, frame.IsMain, targetFrameName);
            // Returning false lets CEF create the popup. When the owner does not handle it, the
            // popup gets a PopupClient, which overrides nothing, instead of this browser's client.
            if (!handled)
                client = new PopupClient();

            return handled;
        }

        private class PopupClient : CefClient
        {
        }
    }
}
