/*
 * Result of IHtmlRenderer.WriteImageDataTo; Failed, zero, is the default.
 */
namespace Elteno.Dxp.Application.WebView
{
    internal enum HtmlRenderResult
    {
        Failed,
        Incomplete,
        Success
    }
}
