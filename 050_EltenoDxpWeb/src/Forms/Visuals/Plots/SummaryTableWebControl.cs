/*
 * Hosts a summary table in a web control. A single view control is created with the plot and added
 * to fill the plot area when children attach; the plot view id and the tabular web view are both
 * read from that control. A simple properties button is supplied only in professional mode. The
 * view control gives its content a box with the tabular containment model.
 */
using System;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Application.WebView.Plots;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
    /// <summary>
    /// The web visualization control of a summary table.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class SummaryTableWebControl : ExportableTabularPlotWebControl<SummaryTable>
    {
        /// <summary>
        /// Created once in the constructor, so the id and view returned below always come from the
        /// same instance.
        /// </summary>
        private readonly SummaryTableWebViewControl webViewControl;

        public SummaryTableWebControl(SummaryTable plot) : base(plot)
        {
            webViewControl = new SummaryTableWebViewControl(plot);
        }

        internal override void AttachChildren()
        {
            base.AttachChildren();

            // Attached after the base children with Fill docking, so the table takes the remaining
            // plot area.
            AddPlotControl(webViewControl, DockStyle.Fill);
        }

        protected override VisualPropertiesWebControl<SummaryTable> CreatePropertiesControl()
        {
			if (IsProfessional)
			{
				return new VisualContentSimplePropertiesButton<SummaryTable>(VisualContent, GetPlotWebViewId());
			}
			// Outside professional mode no properties control is created, and null is returned.
			return null;
        }

        protected override Guid GetPlotWebViewId()
        {
            return webViewControl.View.Id;
        }

        protected override WebControlBase GetPlotWebViewControl()
        {
            return webViewControl;
        }

        protected override TabularWebView<SummaryTable> GetWebView()
        {
            return webViewControl.View;
        }

    }

    [DoNotUseOutsideAssembly]
    internal sealed class SummaryTableWebViewControl : WebViewControlWithDropTargetArea<SummaryTable, SummaryTableWebView>
    {
        public SummaryTableWebViewControl(SummaryTable model)
            : base(model)
        {
        }

        protected override Elteno.Dxp.Application.Visuals.Styles.Box CreateBoxCore(Elteno.Dxp.Application.Visuals.Styles.Box parentBox)
        {
            return new WebControlBase.WebControlBox(Elteno.Dxp.Framework.Styles.ContainmentModel.TabularContent, this, parentBox);
        }
    }
}
