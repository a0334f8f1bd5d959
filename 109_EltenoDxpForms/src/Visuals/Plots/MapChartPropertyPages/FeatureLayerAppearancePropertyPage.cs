/*
 * Binds a map feature layer's appearance settings to the page's controls in both directions. The
 * constructor registers UpdateControls on the model properties the page shows, so a change to any
 * of them reruns OnUpdateControls, which copies the current values into the controls. Each
 * control's change handler writes its value back to the layer visualization, to its point, line or
 * polygon attributes, or to its data layer. Transparency is kept in sync separately by a helper
 * object that the page owns and disposes.
 */
using System;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Visuals.Plots.MapChartPropertyPages
{
    [DoNotUseOutsideAssembly]
    internal partial class FeatureLayerAppearancePropertyPage : PropertyPage
    {
        /// <summary>
        /// Keeps the track bar and the visualization's transparency in sync; it is null when the
        /// private constructor was used, which is why Dispose checks it.
        /// </summary>
        private readonly IDisposable transparencyHandler;
        private readonly FeatureLayerVisualization layerVisualization;

        public FeatureLayerAppearancePropertyPage(FeatureLayerVisualization layerVisualization, string topicId)
            : base(topicId)
        {
            Robustness.ValidateArgumentNotNull("layerVisualization", layerVisualization);
            this.layerVisualization = layerVisualization;

            InitializeComponent();
            polygonBorderColorComboBox.Palette = global::Elteno.Dxp.Framework.Drawing.ColorPalette.PaletteColors;
            // A change to any listed property reruns UpdateControls, so edits made elsewhere show
            // up in the open page.
            EventManager.AddEventHandler(UpdateControls,
                                         Trigger.CreatePropertyTrigger(layerVisualization.DataLayer, MapChartLayer.PropertyNames.IncludeInAutoZoom),
                                         Trigger.CreatePropertyTrigger(layerVisualization.DataLayer, MapChartLayer.PropertyNames.IncludeInResetViewExtent),
                                         Trigger.CreatePropertyTrigger(layerVisualization.LineFeatureVisualAttributes, LineFeatureVisualAttributes.PropertyNames.LineWidth),
                                         Trigger.CreatePropertyTrigger(layerVisualization.PointFeatureVisualAttributes, PointFeatureVisualAttributes.PropertyNames.PointSize),
                                         Trigger.CreatePropertyTrigger(layerVisualization.PolygonFeatureVisualAttributes, PolygonFeatureVisualAttributes.PropertyNames.BorderColor, PolygonFeatureVisualAttributes.PropertyNames.BorderWidth),
                                         Trigger.CreatePropertyTrigger(layerVisualization, global::Elteno.Dxp.Application.Visuals.Visualization.PropertyNames.UseSeparateColorForMarkedItems)
                );

            transparencyHandler = new VisualizationTransparencyTrackBarValueSynchronizer(this.layerVisualization, transparencyTrackBar);

            // Index 0 holds 5 and index 1 holds 6, and both OnUpdateControls and the drop-down
            // handler rely on this order; the items must exist before UpdateControls below sets
            // SelectedIndex, which throws for an index past the end.
            simplificationThresholdDropDown.Items.Add(5);
            simplificationThresholdDropDown.Items.Add(6);
          
            UpdateControls();
        }

        /// <summary>
        /// Only builds the controls: layerVisualization and transparencyHandler stay null here.
        /// </summary>
        private FeatureLayerAppearancePropertyPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Components and the transparency synchronizer are released only when disposing is true;
        /// on the finalizer path only the base runs.
        /// </summary>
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
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The float-to-decimal casts must land inside each NumericUpDown's range, whose Maximum is
        /// 6 from InitializeComponent; NumericUpDown throws ArgumentOutOfRangeException for a value
        /// outside it.
        /// </summary>
        protected override void OnUpdateControls()
        {
            base.OnUpdateControls();
            lineWeightUpDown.Value = (decimal)layerVisualization.LineFeatureVisualAttributes.LineWidth;
            pointWeightUpDown.Value = (decimal)layerVisualization.PointFeatureVisualAttributes.PointSize;
            polygonBorderWeightUpDown.Value = (decimal)layerVisualization.PolygonFeatureVisualAttributes.BorderWidth;
            polygonBorderColorComboBox.Color = layerVisualization.PolygonFeatureVisualAttributes.BorderColor;
            useSeparateColorForMarkedCheckBox.Checked = layerVisualization.UseSeparateColorForMarkedItems;
            includeInAutoZoomCheckBox.Checked = layerVisualization.DataLayer.IncludeInAutoZoom;
            includeInResetViewExtentCheckBox.Checked = layerVisualization.DataLayer.IncludeInResetViewExtent;
            // Any threshold other than 5 selects index 1, so a threshold of 7 shows as 6; 6 is
            // written back only if the user then changes the selection.
            simplificationThresholdDropDown.SelectedIndex = layerVisualization.GeometrySimplificationThreshold == 5 ? 0 : 1;
        }

        private void OnPointWeightUpDownValueChanged(object sender, EventArgs e)
        {
            // Returns without writing while IsUpdating is set, so changes the page makes to its
            // own controls during an update are not pushed back into the model.
            if (IsUpdating)
            {
                return;
            }

            // The up-down's range bounds the size the user can enter before it is converted to
            // float.
            layerVisualization.PointFeatureVisualAttributes.PointSize = (float)pointWeightUpDown.Value;
        }

        private void OnLineWeightUpDownValueChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
            {
                return;
            }

            layerVisualization.LineFeatureVisualAttributes.LineWidth = (float)lineWeightUpDown.Value;
        }

        private void OnPolygonBorderWeightUpDownValueChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
            {
                return;
            }

            layerVisualization.PolygonFeatureVisualAttributes.BorderWidth = (float)polygonBorderWeightUpDown.Value;
        }

        private void OnPolygonBorderColorComboBoxColorChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
            {
                return;
            }

            layerVisualization.PolygonFeatureVisualAttributes.BorderColor = polygonBorderColorComboBox.Color;
        }

        private void OnUseSeparateColorForMarkedCheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
            {
                return;
            }

            layerVisualization.UseSeparateColorForMarkedItems = useSeparateColorForMarkedCheckBox.Checked;
        }

        private void OnIncludeInAutoZoomCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
            {
                return;
            }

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
        
        private void SimplificationThresholdDropDownSelectedIndexChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
            {
                return;
            }

            // Uses the same index order as the items: index 0 writes 5, index 1 writes 6.
            layerVisualization.GeometrySimplificationThreshold = simplificationThresholdDropDown.SelectedIndex == 0 ? 5 : 6;
        }
    }
}
