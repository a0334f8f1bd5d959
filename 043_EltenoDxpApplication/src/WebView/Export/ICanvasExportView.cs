/*
 * Canvas export view that joins the document-node web view roles with a marker-size event and a
 * settable trellis page index.
 */
using System;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;

namespace Elteno.Dxp.Application.WebView.Export
{
    internal interface ICanvasExportView : IDocumentNodeWebView, IWebView, IServiceProvider, IDisposable
    {
        event EventHandler<MarkerSizeState> MarkerSizeUpdated;
        int TrellisPageIndex { get; set; }
    }
}
