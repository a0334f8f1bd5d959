/*
 * Extends the document-node web view with two operations: laying out into a box at a given size
 * and trellis page index, and adding children according to export settings.
 */
using System.Drawing;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Export
{
	[DoNotUseOutsideAssembly]
	internal interface IVisualContentExportView : IDocumentNodeWebView
    {
        void Layout(Box visualContentBox, Size size, int trellisPageIndex);
        void AddChildren(ExportSettings exportSettings);
    }
}
