namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
    using Elteno.Dxp.Application.Visuals;

    /// <summary>
    /// Represents an HTML FormattedTextArea as a client model.
    /// </summary>
    internal sealed class HtmlTextAreaWebView : HtmlTextAreaBaseWebView<HtmlTextArea>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HtmlTextAreaWebView"/> class.
        /// </summary>
        /// <param name="model">The data model</param>
        public HtmlTextAreaWebView(HtmlTextArea model)
            : base(model)
        {
        }
    }
}
