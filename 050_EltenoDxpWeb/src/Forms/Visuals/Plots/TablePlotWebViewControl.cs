/*
 * Renders a table plot's content with a drop target area. When children attach, the control copies
 * the web analysis author-mode flag into its view, and it boxes its content with the tabular
 * containment model.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Application.WebView.Plots;
using Elteno.Dxp.Framework.Services;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
    /// <summary>
    /// The web view controls that renders the actual content of a Table Plot.
    /// </summary>
    internal sealed class TablePlotWebViewControl : WebViewControlWithDropTargetArea<TablePlot, TablePlotWebView>
    {
        public TablePlotWebViewControl(TablePlot model) : base(model)
        {
        }

        internal override void AttachChildren()
        {
            base.AttachChildren();
            // Read once through the service after the base attach, not in the constructor; later
            // changes to the analysis flag are not copied here.
            View.IsInAuthorMode = this.GetService<IWebAnalysis>().IsInAuthorMode;
        }

        protected override Elteno.Dxp.Application.Visuals.Styles.Box CreateBoxCore(Elteno.Dxp.Application.Visuals.Styles.Box parentBox)
        {
            return new WebControlBase.WebControlBox(Elteno.Dxp.Framework.Styles.ContainmentModel.TabularContent, this, parentBox);
        }
    }
}
