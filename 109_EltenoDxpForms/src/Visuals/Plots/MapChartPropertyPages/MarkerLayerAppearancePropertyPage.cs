/*
 * Lets the user edit a marker layer's jitter, transparency, marked-item color and zoom-inclusion
 * settings. The constructor registers UpdateControls on property triggers of the visualization and
 * its data layer, so model changes refresh the controls. The control handlers write back to the
 * model but return early while IsUpdating, so a refresh never echoes back into the model. Jitter
 * track bar positions map linearly onto 0 to MaxJitter, and scroll edits go through sticky
 * transactions keyed by stickyGuid.
 */
using System;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using MapChartLayer = Elteno.Dxp.Application.Visuals.Maps.MapChartLayer;

namespace Elteno.Dxp.Forms.Visuals.Plots.MapChartPropertyPages
{
    [DoNotUseOutsideAssembly]
    internal partial class MarkerLayerAppearancePropertyPage: PropertyPage
    {
        /// <summary>
        /// Jitter that maps to the track bar's Maximum; larger model values are clamped to the end
        /// of the bar.
        /// </summary>
        private const double MaxJitter = 0.1;
        private MarkerLayerVisualization layerVisualization;
        /// <summary>
        /// Held only by this page and never stored in the model; it is seeded from whether X and Y
        /// jitter are equal.
        /// </summary>
        private bool lockXyJittering;
        private readonly IDisposable transparencyHandler;
        /// <summary>
        /// Key for grouping scroll edits into one sticky transaction; it stays Empty until a jitter
        /// track bar is entered.
        /// </summary>
        private Guid stickyGuid;

        /// <summary>
        /// Initializes a new instance of <see cref="MarkerLayerAppearancePropertyPage"/> with the specified marker layer visualization
        /// and <paramref name="topicId"/>.
        /// </summary>
        /// <param name="layerVisualization">The MarkerLayerVisualization to display the appearance settings for.</param>
        /// <param name="topicId">The help topic id to be used for the help button on this property page.</param>
        public MarkerLayerAppearancePropertyPage(MarkerLayerVisualization layerVisualization, string topicId): base(topicId)
        {
            Robustness.ValidateArgumentNotNull("layerVisualization", layerVisualization);
            this.layerVisualization = layerVisualization;
            stickyGuid = Guid.Empty;
            InitializeComponent();
            // Overrides the designer's Checked default for the lock box, because UpdateControls
            // copies this field into the check box.
            lockXyJittering = layerVisualization.XJitter.Equals(layerVisualization.YJitter);
            EventManager.AddEventHandler(UpdateControls,
                Trigger.CreatePropertyTrigger(this.layerVisualization.DataLayer, MapChartLayer.PropertyNames.IncludeInAutoZoom),
                Trigger.CreatePropertyTrigger(this.layerVisualization.DataLayer, MapChartLayer.PropertyNames.IncludeInResetViewExtent),
                Trigger.CreatePropertyTrigger(this.layerVisualization, MarkerLayerVisualization.PropertyNames.XJitter, MarkerLayerVisualization.PropertyNames.YJitter),
                Trigger.CreatePropertyTrigger(this.layerVisualization, Visualization.PropertyNames.UseSeparateColorForMarkedItems));
            // Keeps the transparency track bar and the visualization in step; the page owns it and
            // disposes it in Dispose.
            transparencyHandler = new VisualizationTransparencyTrackBarValueSynchronizer(this.layerVisualization, transparencyTrackBar);
            // Fills every control from the model once the triggers are in place.
            UpdateControls();
        }

        /// <summary>
        /// Only builds the controls: no visualization, triggers or transparency synchronizer are
        /// set up.
        /// </summary>
        private MarkerLayerAppearancePropertyPage() { InitializeComponent(); }

        /// <summary>
        /// Handles Disposing of this instance.
        /// </summary>
        /// <param name="disposing">True if unmanaged and managed resources should be disposed otherwise only unmanaged resources are disposed.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                if (transparencyHandler != null)
                {
                    transparencyHandler.Dispose();
                }
                layerVisualization = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Performs the updating of this dialog's controls.
        /// </summary>
        protected override void OnUpdateControls()
        {
            base.OnUpdateControls();
            // The value is clamped to the bar's range, because setting TrackBar.Value outside
            // Minimum..Maximum throws.
            xJitteringTrackBar.Value = JitterValueToTrackBarValue(layerVisualization.XJitter, xJitteringTrackBar);
            yJitteringTrackBar.Value = JitterValueToTrackBarValue(layerVisualization.YJitter, yJitteringTrackBar);
            lockXYJitteringCheckBox.Checked = lockXyJittering;
            useSeparateColorForMarkedCheckBox.Checked = layerVisualization.UseSeparateColorForMarkedItems;
            includeInAutoZoomCheckBox.Checked = layerVisualization.DataLayer.IncludeInAutoZoom;
            includeInResetViewExtentCheckBox.Checked = layerVisualization.DataLayer.IncludeInResetViewExtent;
        }

        private static int JitterValueToTrackBarValue(double size, TrackBar trackBar)
        {
            // Scales and clamps the jitter onto the bar. With Minimum 0 and Maximum 1000, a jitter
            // of 0.0234 gives 234, 0.2 gives 2000 clamped to 1000, and a negative jitter gives 0.
            return Math.Min(Math.Max((int)Math.Round((trackBar.Maximum - trackBar.Minimum) * size / MaxJitter + trackBar.Minimum), trackBar.Minimum), trackBar.Maximum);
        }

        private static double TrackBarValueToJitterValue(TrackBar trackBar)
        {
            // Inverse of JitterValueToTrackBarValue when Minimum is 0, which is the default the
            // designer leaves. For example, a position of 250 of 1000 gives 0.025.
            return (trackBar.Value * MaxJitter / (trackBar.Maximum - trackBar.Minimum));
        }

        private void OnUseSeparateColorForMarkedCheckedChanged(object sender, EventArgs e)
        {
            // Skips the write-back while OnUpdateControls is setting Checked from the model.
            if (IsUpdating)
            {
                return;
            }
            layerVisualization.UseSeparateColorForMarkedItems = useSeparateColorForMarkedCheckBox.Checked;
        }

        private void OnLockXyJitteringCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
            {
                return;
            }
            // Turning the lock off changes only this field; turning it on also copies X jitter
            // into Y.
            lockXyJittering = lockXYJitteringCheckBox.Checked;

            if (lockXyJittering)
            {
                layerVisualization.Transactions.ExecuteTransaction(() => { layerVisualization.YJitter = layerVisualization.XJitter; });
            }
        }

        private void OnTrackBarEnter(object sender, EventArgs e)
        {
            // A new key on each focus entry means that every scroll step after one entry shares a
            // sticky transaction, while the next entry starts a fresh one.
            stickyGuid = Guid.NewGuid();
        }

        private void OnXJitteringTrackBarScroll(object sender, EventArgs e)
        {
            if (IsUpdating)
            {
                return;
            }
            // When locked, X and Y are written inside the same transaction, so both change
            // together.
            layerVisualization.Transactions.ExecuteStickyTransaction(stickyGuid, () =>
            {
                double value = TrackBarValueToJitterValue(xJitteringTrackBar);
                layerVisualization.XJitter = value;
                if (lockXyJittering)
                {
                    layerVisualization.YJitter = value;
                }
            });
        }

        private void OnYJitteringTrackBarScroll(object sender, EventArgs e)
        {
            if (IsUpdating)
            {
                return;
            }
            // Mirrors the X handler: Y is written first, and X follows it when the lock is on.
            layerVisualization.Transactions.ExecuteStickyTransaction(stickyGuid, () =>
            {
                double value = TrackBarValueToJitterValue(yJitteringTrackBar);
                layerVisualization.YJitter = value;
                if (lockXyJittering)
                {
                    layerVisualization.XJitter = value;   
                }
            });
        }

        private void OnIncludeInAutoZoomCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
            {
                return;
            }
            // Setting this triggers UpdateControls through the IncludeInAutoZoom property trigger
            // registered in the constructor.
            layerVisualization.DataLayer.IncludeInAutoZoom = includeInAutoZoomCheckBox.Checked;
        }

        private void IncludeInResetViewExtentCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
            {
                return;
            }
            layerVisualization.DataLayer.IncludeInResetViewExtent = includeInResetViewExtentCheckBox.Checked;
        }
    }
}
