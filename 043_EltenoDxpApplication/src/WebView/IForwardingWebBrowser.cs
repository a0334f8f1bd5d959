/*
 * A disposable IWebBrowser that can also return an SfBitmap through GetBitmap.
 */
using System;
using Elteno.Dxp.Drawing;

namespace Elteno.Dxp.Application.WebView
{
    interface IForwardingWebBrowser : IWebBrowser, IDisposable
    {
        SfBitmap GetBitmap();
    }
}
