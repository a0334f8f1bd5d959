/*
 * Invalidation reasons; None, zero, is the default and means no invalidation.
 */
namespace Elteno.Dxp.Application.WebView
{
    internal enum InvalidReason
    {
        None,
        InvalidatedByStreaming,
        Invalidated
    }
}
