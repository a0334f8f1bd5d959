using Elteno.Dxp.Application.Predictives;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
    /// <summary>
    /// The web view of a diagnostic visualizations list area component.
    /// </summary>
    internal sealed class DiagnosticVisualizationsListAreaWebView : HtmlTextAreaBaseWebView<DiagnosticVisualizationsListArea>
    {
        /// <summary>
        /// Creates a web view for a diagnostic visualizations list area.
        /// </summary>
        /// <param name="model">The model to create the web view for.</param>
        public DiagnosticVisualizationsListAreaWebView(DiagnosticVisualizationsListArea model) : base(model) { }
    }
}
