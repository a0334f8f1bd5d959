using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals;
using static Elteno.Dxp.Application.Visuals.Trellis;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
    /// <summary>
    /// Base class for plots with one scalable axis X and one axis Y.
    /// </summary>
    abstract class TrellisedScalePlotWebControl<T, TCanvasWebView> : TrellisedPlotWebControl<T, TCanvasWebView>
        where T : TrellisVisualization
        where TCanvasWebView : CanvasWebView<T>
    {
        private readonly ScaleAxisBase xAxis;
        private readonly ScaleAxisBase yAxis;
        private AxisTrayWebControl xAxisControl;
        private AxisTrayWebControl yAxisControl;
        private AxisTrayWebControl yAxisControl2;
        private ZoomSliderWebControl xZoomSlider;
        private ZoomSliderWebControl yZoomSlider;
        private readonly ScaleDock xAxisDockStyle;
        private bool transposed;
        private AxisTrayWebControl xAxisPaddedControl;
        private AxisTrayWebControl yAxisPaddedControl;
        private ZoomSliderWebControl xZoomPaddedControl;
        private AxisTrayWebControl yAxis2PaddedControl;
        private ZoomSliderWebControl yZoomPaddedControl;
        private ScaleDock lastZoomSliderDock;

        protected TrellisedScalePlotWebControl(T plot, ScaleAxisBase xAxis, ScaleAxisBase yAxis)
            : this(plot, xAxis, yAxis, ScaleDock.Near, false)
        {
        }

        protected TrellisedScalePlotWebControl(T plot, ScaleAxisBase xAxis, ScaleAxisBase yAxis, bool transpose)
            : this(plot, xAxis, yAxis, ScaleDock.Near, transpose)
        {
        }

        protected TrellisedScalePlotWebControl(T plot, ScaleAxisBase xAxis, ScaleAxisBase yAxis,
            ScaleDock xAxisDockStyle)
            : this(plot, xAxis, yAxis, xAxisDockStyle, false)
        { }

        private TrellisedScalePlotWebControl(T plot, ScaleAxisBase xAxis, ScaleAxisBase yAxis,
            ScaleDock xAxisDockStyle, bool transpose)
            : base(plot)
        {
            this.xAxis = xAxis;
            this.yAxis = yAxis;
            this.xAxisDockStyle = xAxisDockStyle;
            this.transposed = transpose;

            CreateAxisControls();

            // The X slider is horizontal when not transposed and the Y slider is horizontal when
            // transposed, so each slider runs along its own axis.
            this.xZoomSlider = new ZoomSliderWebControl(xAxis, !transpose);
            this.yZoomSlider = new ZoomSliderWebControl(yAxis, transpose);
            // Matches the Left fallback of GetZoomSliderDock until AddItems records the real dock.
            lastZoomSliderDock = ScaleDock.Near;

            // A manual zoom change on either axis only needs a new layout, not new controls.
            EventManager.AddEventHandler(InvalidateLayout,
                                         Trigger.CreatePropertyTrigger(xAxis, ScaleAxisBase.PropertyNames.ManualZoom),
                                         Trigger.CreatePropertyTrigger(yAxis, ScaleAxisBase.PropertyNames.ManualZoom));

            // When the scale dock property of the individual Y-scale is changed we need to rebuild
            // the trellis plot to dock the z-slider differently on that scale.
            var individualYScaleTrigger = Trigger.CreateCompositeTrigger(
                Trigger.CreatePropertyTrigger(yAxis, ScaleAxisBase.PropertyNames.IndividualScaling,
                                              ScaleAxisBase.PropertyNames.IndividualScalingMode),
                Trigger.CreateSubTreeTrigger(yAxis, typeof(Scale), Scale.PropertyNames.Dock));

            // Only rebuilds when the resolved dock actually differs from the one last used, so
            // unrelated scale changes stay cheap.
            EventManager.AddEventHandler(UpdateYZoomSliderDocking, individualYScaleTrigger);
        }

        /// <summary>
        /// Axis controls are set up as follows:
        /// xAxisControl: one side of the plot depending on transposed and xAxisDockStyle settings.
        /// yAxisControl: Left of the plot, or Bottom when transposed.
        /// yAxisControl2: Right of the plot, or Top when transposed.
        /// </summary>
        private void CreateAxisControls()
        {
            // When visibility of the axis selector box, the individual scaling or the scale dock is changed,
            // or the plot data is rebuilt, we need to rebuild the trellis plot since changing the selector
            // visibility might mean we need two Y-axes with a tray in between them.
            var yAxisTrigger = Trigger.CreateCompositeTrigger(
                Trigger.CreatePropertyTrigger(yAxis,
                                              ScaleAxisBase.PropertyNames.ShowAxisSelector,
                                              ScaleAxisBase.PropertyNames.IndividualScaling,
                                              ScaleAxisBase.PropertyNames.IndividualScalingMode),
                Trigger.CreateSubTreeTrigger(yAxis, typeof(Scale), Scale.PropertyNames.Dock),
                VisualContent.PlotDataModel.BuildTrigger
            );

            // The X axis has a single tray, so only its selector visibility matters.
            var xAxisTrigger = Trigger.CreatePropertyTrigger(xAxis, ScaleAxisBase.PropertyNames.ShowAxisSelector);

            // The X tray is horizontal unless transposed; the Y trays take the opposite
            // orientation.
            xAxisControl = new AxisTrayWebControl(xAxis, !transposed,
                                                  () => xAxis.ShowAxisSelector,
                                                  xAxisTrigger, InvalidateLayout, ScaleDock.Near);

            // Each Y tray shows its selector only for its own side, so the left and right trays
            // can be visible independently.
            yAxisControl = new AxisTrayWebControl(yAxis, transposed,
                                                  () => yAxis.IsAxisSelectorVisible(ScaleDock.Near),
                                                  yAxisTrigger, InvalidateLayout, ScaleDock.Near);

            yAxisControl2 = new AxisTrayWebControl(yAxis, transposed,
                                                   () => yAxis.IsAxisSelectorVisible(ScaleDock.Far),
                                                   yAxisTrigger, InvalidateLayout, ScaleDock.Far);
        }

        /// <summary>
        /// Changing orientation needs every tray and slider recreated, since orientation is fixed
        /// at construction.
        /// </summary>
        protected void SetTransposed(bool transpose)
        {
            transposed = transpose;
            Rebuild();
        }

        /// <summary>
        /// Requires AddItems to have run at least once, because the padded fields are only assigned
        /// there and are disposed here without null checks.
        /// </summary>
        private void Rebuild()
        {
            // Each control is removed from the plot before it is disposed, so the plot never holds
            // a disposed control.
            RemovePlotControl(xAxisPaddedControl);
            xAxisPaddedControl.Dispose();

            RemovePlotControl(yAxisPaddedControl);
            yAxisPaddedControl.Dispose();

            RemovePlotControl(yAxis2PaddedControl);
            yAxis2PaddedControl.Dispose();

            RemovePlotControl(xZoomPaddedControl);
            xZoomPaddedControl.Dispose();

            RemovePlotControl(yZoomPaddedControl);
            yZoomPaddedControl.Dispose();

            // New trays and sliders must exist before AddItems, which reads these fields.
            CreateAxisControls();

            xZoomSlider = new ZoomSliderWebControl(xAxis, !transposed);
            yZoomSlider = new ZoomSliderWebControl(yAxis, transposed);

            AddItems();
            // The content is invalidated so the new docking takes effect.
            InvalidateContent();
        }

        /// <summary>
        /// Called from the base class when the plot is attached to a hierarchy to add
        /// the scales.
        /// </summary>
        internal override void AttachChildren()
        {
            base.AttachChildren();
            // Base children are attached first, then the axis controls are docked around them.
            AddItems();
        }

        private void AddItems()
        {
            xAxisPaddedControl = xAxisControl;
            // The X tray and X slider share the same dock, so both sit on the configured X side.
            AddPlotControl(xAxisPaddedControl, ToDockStyle(xAxisDockStyle, !transposed));
            xZoomPaddedControl = xZoomSlider;
            AddPlotControl(xZoomPaddedControl, ToDockStyle(xAxisDockStyle, !transposed));

            // Y-axis is default ScaleDock.Near
            yAxisPaddedControl = yAxisControl;
            // The two Y trays always sit on opposite sides: left and right, or bottom and top when
            // transposed.
            AddPlotControl(yAxisPaddedControl, ToDockStyle(ScaleDock.Near, transposed));
            yAxis2PaddedControl = yAxisControl2;
            AddPlotControl(yAxis2PaddedControl, ToDockStyle(ScaleDock.Far, transposed));
            yZoomPaddedControl = yZoomSlider;

            var dock = GetZoomSliderDock();
            // The dock is stored so that UpdateYZoomSliderDocking can tell when a rebuild is
            // needed.
            lastZoomSliderDock = dock;
            AddPlotControl(yZoomPaddedControl, ToDockStyle(dock, transposed));
        }


        /// <summary>
        /// For example, Left with horizontal true gives Bottom, and Right with horizontal false
        /// gives Right.
        /// </summary>
        private static DockStyle ToDockStyle(ScaleDock scaleDock, bool horizontal)
        {
            if (horizontal)
                return scaleDock == ScaleDock.Near ? DockStyle.Bottom : DockStyle.Top;
            else
                return scaleDock == ScaleDock.Near ? DockStyle.Left : DockStyle.Right;
        }

        /// <summary>
        /// Gets the dock of the Y zoom slider.
        /// </summary>
        /// <returns>
        /// The Y scale's Dock style, or "Left" if the Y axis is not a scale axis or is
        /// individually scaled in another mode than the global scale.
        /// </returns>
        private ScaleDock GetZoomSliderDock()
        {
            // Only a ScaleAxis exposes individual scaling and a Scale dock; any other axis uses
            // the Left fallback.
            var zAxis = yAxis as ScaleAxis;

            if (zAxis == null)
                return ScaleDock.Near;
            else if (zAxis.IndividualScaling &&
                     zAxis.IndividualScalingMode != IndividualScalingMode.None)
                return ScaleDock.Near;
            else
                return zAxis.Scale.Dock;
        }

        private void UpdateYZoomSliderDocking()
        {
            if (yZoomPaddedControl != null && GetZoomSliderDock() != lastZoomSliderDock)
                Rebuild();
        }
    }
}
