/*
 * Controller exposing an IWebView; it shows help and passes PageBusTopic messages through
 * ProxyTopicPublished.
 */
using System;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.WebView
{
    internal interface IWebViewController : IDisposable
    {
        IWebView View { get; }

        void ShowHelpTopic();

        bool ProxyTopicPublished(PageBusTopic topic, JsonBundle message);
    }
}
