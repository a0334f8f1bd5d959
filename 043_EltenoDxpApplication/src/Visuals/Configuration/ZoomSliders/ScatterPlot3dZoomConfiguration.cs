/*
 * Zoom slider configuration for a 3D scatter plot. Get reports the ManualZoom flag of the X, Y and
 * Z axes as three sliders. The inherited Set routes each slider by axis to SetX, SetY or SetZ,
 * which write those same flags, and the trigger watches them so the card refreshes. Instances come
 * only from Create, because the constructor is private.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Framework.DocumentModel;
using Resources = Elteno.Dxp.Application.Properties.Resources;

namespace Elteno.Dxp.Application.Visuals.Configuration.ZoomSliders
{
    /// <summary>
    /// Configuration property for dealing with a scatter plot zoom.
    /// </summary>
    internal class ScatterPlot3dZoomConfiguration : ZoomConfiguration<ScatterPlot3D>
    {
        private ScatterPlot3dZoomConfiguration(ScatterPlot3D scatterPlot3D) : base(scatterPlot3D)
        {
        }


        /// <summary>
        /// Creates a new configuration for the <see cref="ScatterPlot3D"/> zoom.
        /// </summary>
        /// <param name="scatterPlot3D">The <see cref="ScatterPlot3D"/>.</param>
        public static ScatterPlot3dZoomConfiguration Create(ScatterPlot3D scatterPlot3D)
        {
            return new ScatterPlot3dZoomConfiguration(scatterPlot3D);
        }

        /// <inheritdoc />
        public override ZoomSettings Get(ScatterPlot3D visualizationSnapshot)
        {
            var xzoom = visualizationSnapshot.XAxis.ManualZoom;
            var yzoom = visualizationSnapshot.YAxis.ManualZoom;
            var zzoom = visualizationSnapshot.ZAxis.ManualZoom;

            // One slider per axis, in X, Y, Z order.
            return new ZoomSettings(new List<ZoomSlider>
            {
                AxisType.X.Create(xzoom),
                AxisType.Y.Create(yzoom),
                AxisType.Z.Create(zzoom),
            }.ToArray());
        }

        /// <inheritdoc />
        public override Trigger GetOnChangeTrigger()
        {
            // Watches exactly the three properties Get reads.
            return Trigger.CreateCompositeTrigger(
                    Trigger.CreatePropertyTrigger(Node.XAxis,
                        ScaleAxisBase.PropertyNames.ManualZoom),
                    Trigger.CreatePropertyTrigger(Node.YAxis,
                        ScaleAxisBase.PropertyNames.ManualZoom),
                    Trigger.CreatePropertyTrigger(Node.ZAxis,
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

        /// <inheritdoc />
        public override void SetZ(bool isEnabled)
        {
            // Overriding SetZ is what lets the base Set apply Z entries; otherwise they would
            // reach the empty base method.
            Node.ZAxis.ManualZoom = isEnabled;
        }

        /// <inheritdoc />
        public override IEnumerable<string> GetSearchStrings(ScatterPlot3D modelSnapshot)
        {
            // The base strings come first, followed by the Z axis label that this plot adds.
            foreach (var value in base.GetSearchStrings(modelSnapshot))
                yield return value;

            yield return Resources.VisualizationPropertiesPanel_Zoom_Sliders_Z_Axis;
        }
    }
}
