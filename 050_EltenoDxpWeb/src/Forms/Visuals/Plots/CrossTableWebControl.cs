/*
 * Lays out a cross table plot for the web as a web view control surrounded by three axis tray
 * controls for the column, measure and row axes. The trays share one visibility predicate based on
 * ShowAxisSelectors and one composite trigger, and each is given InvalidateLayout as its callback.
 * The web view's id is passed to whichever properties control CreatePropertiesControl creates.
 */
using System;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.WebView.Plots;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
    [DoNotUseOutsideAssembly]
    internal class CrossTableWebControl : ExportableTabularPlotWebControl<CrossTablePlot>
    {
        private readonly CrossTablePlot plot;
        private readonly AxisTrayWebControl columnControl;
        private readonly AxisTrayWebControl measureControl;
        private readonly AxisTrayWebControl rowControl;
        private readonly CrossTableWebViewControl webViewControl;

        public CrossTableWebControl(CrossTablePlot plot) : base(plot)
        {
            this.plot = plot;
            // The lambda reads ShowAxisSelectors each time it runs, so the trays see the current
            // value rather than the value at construction.
            Func<bool> axisSelectorPredicate = () => this.plot.ShowAxisSelectors;

            // Fires when selector visibility changes or when any of the three axes gets a new
            // expression.
            var axisSelectorTriggers = Trigger.CreateCompositeTrigger(
                Trigger.CreatePropertyTrigger(this.plot, CrossTablePlot.PropertyNames.ShowAxisSelectors),
                Trigger.CreatePropertyTrigger(this.plot.RowAxis, Axis.PropertyNames.Expression),
                Trigger.CreatePropertyTrigger(this.plot.ColumnAxis, Axis.PropertyNames.Expression),
                Trigger.CreatePropertyTrigger(this.plot.MeasureAxis, Axis.PropertyNames.Expression));

            webViewControl = new CrossTableWebViewControl(this.plot);
            // The column and measure trays pass true as the second argument and the row tray
            // passes false.
            columnControl = new AxisTrayWebControl(this.plot.ColumnAxis, true, axisSelectorPredicate, axisSelectorTriggers, InvalidateLayout);
            measureControl = new AxisTrayWebControl(this.plot.MeasureAxis, true, axisSelectorPredicate, axisSelectorTriggers, InvalidateLayout);
            rowControl = new AxisTrayWebControl(this.plot.RowAxis, false, axisSelectorPredicate, axisSelectorTriggers, InvalidateLayout);
        }

        protected override VisualPropertiesWebControl<CrossTablePlot> CreatePropertiesControl()
        {
            // In professional mode the generic simple properties button is used instead of the
            // cross table totals popout.
            if(IsProfessional)
            {
                return new VisualContentSimplePropertiesButton<CrossTablePlot>(VisualContent, GetPlotWebViewId());
            }

            return new CrossTablePropertiesButton(VisualContent, GetPlotWebViewId());
        }

        protected override Guid GetPlotWebViewId()
        {
            return webViewControl.View.Id;
        }

        protected override WebControlBase GetPlotWebViewControl()
        {
            return webViewControl;
        }

        protected override TabularWebView<CrossTablePlot> GetWebView()
        {
            return webViewControl.View;
        }
        
        internal override void AttachChildren()
        {
            // The plot controls are added after the base has attached its own children, and the
            // web view is added last with Fill.
            base.AttachChildren();
            AddPlotControl(columnControl, DockStyle.Top);
            AddPlotControl(measureControl, DockStyle.Bottom);
            AddPlotControl(rowControl, DockStyle.Left);
            AddPlotControl(webViewControl, DockStyle.Fill);
        }
    }
}
