using Elteno.Dxp.Web;


namespace Elteno.Dxp.Forms.WebView
{
    using Dxp.Internal;

    /// <summary>
    /// Used in <see cref="Elteno.Dxp.Web.PromptControlWebView"/> for later callback.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class PromptWebViewControl : WebViewControl<PromptControlWebView>
    {
        /// <summary>
        /// Wraps the prompt view so button clicks from the page are sent on to it.
        /// </summary>
        public PromptWebViewControl(PromptControlWebView view)
            : base(view)
        {
        }

        public PromptWebViewControl()
        {
        }

        /// <summary>
        /// Raised when a user clicks a prompt button.
        /// </summary>
        public void OnButtonClick(PromptControlButton button)
        {
            // Hands the click to the view, which owns the prompt's callback.
            View.OnButtonClick(button);
        }
    }
}
