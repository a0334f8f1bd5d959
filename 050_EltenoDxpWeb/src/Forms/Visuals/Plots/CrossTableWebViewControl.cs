/*
 * Hosts the cross table web view in a control with a drop target area, boxed as tabular content,
 * and copies author mode into the view when attached.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.WebView.Plots;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Styles;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
    internal sealed class CrossTableWebViewControl : WebViewControlWithDropTargetArea<CrossTablePlot, CrossTableWebView>
    {
        public CrossTableWebViewControl(CrossTablePlot model) : base(model) { }

        internal override void AttachChildren()
        {
            base.AttachChildren();
            // Author mode is read from the IWebAnalysis service once, at attach time, after the
            // base has attached its children.
            View.IsInAuthorMode = this.GetService<IWebAnalysis>().IsInAuthorMode;
        }

        protected override Box CreateBoxCore(Box parentBox)
        {
            return new WebControlBox(ContainmentModel.TabularContent, this, parentBox);
        }
    }
}
