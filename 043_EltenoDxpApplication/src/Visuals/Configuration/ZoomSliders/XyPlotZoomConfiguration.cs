/*
 * Zoom slider configuration for any visualization with X and Y axes. Get reports the ManualZoom
 * flags of the two axes as sliders, and SetX and SetY write them back through the inherited Set.
 * The trigger watches the same two flags. SetZ is not overridden, so a Z entry sent to Set falls
 * to the empty base method and changes nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.ZoomSliders
{
    /// <summary>
    /// Configuration property for dealing with a xyplot zoom.
    /// </summary>
    internal class XyPlotZoomConfiguration<T> : ZoomConfiguration<T> where T : Visualization, IXyAxes
    {
        /// <summary>
        /// Private, so instances come only from Create.
        /// </summary>
        private XyPlotZoomConfiguration(T visualization) : base(visualization)
        {
        }


        /// <summary>
        /// Creates a new configuration for the <typeparamref name="T"/> zoom.
        /// </summary>
        /// <param name="visualization">The XyPlot.</param>
        public static XyPlotZoomConfiguration<T> Create(T visualization)
        {
            return new XyPlotZoomConfiguration<T>(visualization);
        }

        /// <inheritdoc />
        public override ZoomSettings Get(T visualizationSnapshot)
        {
            var xzoom = visualizationSnapshot.XAxis.ManualZoom;
            var yzoom = visualizationSnapshot.YAxis.ManualZoom;

            return new ZoomSettings(new List<ZoomSlider>
            {
                AxisType.X.Create(xzoom),
                AxisType.Y.Create(yzoom)
            }.ToArray());
        }

        /// <inheritdoc />
        public override Trigger GetOnChangeTrigger()
        {
            // Watches the same two properties Get reads, so a change to either refreshes the
            // sliders.
            return Trigger.CreateCompositeTrigger(
                Trigger.CreatePropertyTrigger(Node.XAxis, 
                    ScaleAxisBase.PropertyNames.ManualZoom),
                Trigger.CreatePropertyTrigger(Node.YAxis,
                    ScaleAxisBase.PropertyNames.ManualZoom)
            );
        }

        /// <inheritdoc />
        public override void SetX(bool isEnabled)
        {
            Node.XAxis.ManualZoom = isEnabled;
        }

        /// <inheritdoc />
        public override void SetY(bool isEnabled)
        {
            Node.YAxis.ManualZoom = isEnabled;
        }
    }
}
