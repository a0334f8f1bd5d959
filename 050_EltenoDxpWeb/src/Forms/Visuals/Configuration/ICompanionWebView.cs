/*
 * Web view contract that adds one read-only WebViewKey property.
 */
using Elteno.Dxp.Application.Visuals.Configuration;
using Elteno.Dxp.Application.WebView;

namespace Elteno.Dxp.Web.Forms.Visuals.Configuration
{
    internal interface ICompanionWebView : IWebView
    {
        WebViewKey Key { get; }
    }
}
