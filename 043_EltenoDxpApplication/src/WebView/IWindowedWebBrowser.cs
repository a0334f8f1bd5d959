using System;

namespace Elteno.Dxp.Application.WebView
{
    /// <summary>
    /// A web browser that shows its page in a window of its own rather than inside a control.
    /// </summary>
    interface IWindowedWebBrowser : IWebBrowser, IDisposable
    {
    }
}
