/*
 * Carries a navigation's target URL, main-frame flag and redirect flag, all fixed at construction;
 * only Handled can be set later, so the receiver can write a result back.
 */
namespace Elteno.Dxp.Cef
{
    internal sealed class NavigationEventArgs
    {
        public NavigationEventArgs(string targetUrl, bool isMainFrame, bool isRedirect)
        {
            TargetUrl = targetUrl;
            IsMainFrame = isMainFrame;
            IsRedirect = isRedirect;
        }

        public bool Handled { get; set; }

        public bool IsMainFrame { get; private set; }

        public bool IsRedirect { get; private set; }

        public string TargetUrl { get; private set; }
    }
}
