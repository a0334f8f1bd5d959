/*
 * Renders a page from a Uri at a given Size and device pixel ratio and runs script through
 * TryEval. It writes the output as image data, reported by an HtmlRenderResult, or as a PDF file.
 */
using System;
using System.Drawing;
using System.IO;

namespace Elteno.Dxp.Application.WebView
{
    interface IHtmlRenderer : IDisposable
    {
        bool IsInitialized();
        void NavigateTo(Uri uri, Size size, int devicePixelRatio);
        void Resize(Size size, int devicePixelRatio);

        bool TryEval(string scriptCode, out object result);
        void WaitForIdle();
        HtmlRenderResult WriteImageDataTo(Stream targetStream);
        bool WriteToPdf(string path);
    }
}
