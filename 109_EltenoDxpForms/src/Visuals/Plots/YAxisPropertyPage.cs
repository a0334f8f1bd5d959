/*
 * Builds a Windows Forms property page that edits a scale axis: single, dual or multiple scales,
 * range and zoom, gridlines, log and reverse transforms, scale labels, and which side each scale
 * is docked to. The constructor wraps the axis in a MultipleScalingAxisAdapter, adjusts the
 * designer layout, and registers UpdateControls on property triggers of the axis, its scale, the
 * visualization data, the enclosing trellis and the adapter. OnUpdateControls copies the model
 * into the controls and calls ShowHideAndMoveScalingControls to stack the group boxes for the
 * current mode. While individual scaling by color or panel is active, a streaming snapshot
 * computer fills the scale settings combo box with one entry per feature. The control event
 * handlers write user changes back to the axis, mostly inside transactions, and do nothing while
 * IsUpdating is set so that refreshes are not written back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Configuration.Axes.ScaleAdapters;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <summary>
	/// The Y-Axis property page.
	/// </summary>
    [DesignTimeVisible(false), DoNotUseOutsideAssembly]
	internal class YAxisPropertyPage : PropertyPage
	{
        /// <summary>
        /// Axis being edited; cleared in Dispose, so handlers must not run after disposal.
        /// </summary>
        private ScaleAxis axis;
	    /// <summary>
	    /// Only passed on to DualScalesControl.Init when dual scales are shown.
	    /// </summary>
	    private readonly ColorAxis colorAxis;
	    /// <summary>
	    /// May be null, in which case IsTransposed reports false.
	    /// </summary>
	    private readonly Func<bool> transposedCallback;
	    /// <summary>
	    /// Created once from the axis in the constructor; reads and switches between single, dual
	    /// and individual scaling and the individual sub-modes.
	    /// </summary>
	    private readonly MultipleScalingAxisAdapter adapter;
        /// <summary>
        /// Vertical gap in pixels left between group boxes stacked by
        /// ShowHideAndMoveScalingControls.
        /// </summary>
        private const int ControlMargin = 6;
	    /// <summary>
	    /// Designer positions and height captured in the constructor before anything moves, so the
	    /// single-scale layout can restore them after the multiple-scale layout has shifted the
	    /// controls.
	    /// </summary>
	    private Point zoomSliderControlLocation;
	    private Point gridLinesLocation;
	    private readonly int zoomGroupBoxHeight;
	    /// <summary>
	    /// Created lazily by UpdateScaleSettingsGroupBox when scaling by color or panel; disposed
	    /// and nulled when individual scaling is left and in Dispose.
	    /// </summary>
	    private StreamingSnapshotComputer<ScaleAxis, List<KeyValuePair<CategoryKey, string>>> scaleFeaturesComputer;
	    /// <summary>
	    /// Set from the constructor argument; when true the dual scales choice is hidden and
	    /// multiple scales always means one scale per trellis panel.
	    /// </summary>
	    private readonly bool onlyMultipleScalesOnTrellis;
	    /// <summary>
	    /// Exists only while dual scales is the active mode; created and removed by
	    /// ShowHideAndMoveScalingControls.
	    /// </summary>
	    private DualScalesControl dualScalesControl;
	    /// <summary>
	    /// Y position of the first scale-dependent group box, taken from zoomGroupBox at
	    /// construction and reduced when the dual scales radio button is hidden.
	    /// </summary>
	    private int scaleControlsOffset;

#pragma warning disable 1591
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private IContainer components = null;

		/// <summary>
		/// Designer-created controls; their layout comes from the form resources in
		/// InitializeComponent.
		/// </summary>
		private AxisTrayControl axisTrayControl;
		private CheckBox displayGridlines;
		private CheckBox logScaleCheckBox;
		private CheckBox reverseCheckBox;
		private Label columnsLabel;
		private Button settingsButton;
		private GroupBox scaleGroupBox;
		private GroupBox scaleLabelsGroupBox;
		private GroupBox zoomGroupBox;
		private RadioButton singleScaleRadioButton;
		private RadioButton multipleScalesRadioButton;
		private GroupBox individualScalingGroupBox;
        private RadioButton eachLineRadioButton;
        private RadioButton eachTrellisPanelRadioButton;
		private RadioButton eachColorRadioButton;
        private GroupBox scaleSettingsGroupBox;
		private Label positionLabel;
		private Button scaleRangeButton;
		private CheckBox individualReverseScaleCheckBox;
		private CheckBox individualLogScaleCheckBox;
		private RadioButton farYAxisRadioButton;
		private RadioButton nearYAxisRadioButton;
        private CheckBox showZoomSlider;
		private ErrorProvider errorProvider;
        private AxisRangeControl rangeControl;
        private AxisScaleLabelsControl axisScaleLabelsControl;
        private Button labelRendererSettingsButton;
        private ScaleSettingsComboBox scaleSettingsComboBox;
        private RadioButton dualScalesRadioButton;
        private RadioButton singleScaleFarRadioButton;
        private RadioButton singleScaleNearRadioButton;

		/// <summary>
		/// Constructor.
		/// </summary>
		private YAxisPropertyPage()
		{
			// Required for Windows Form Designer support.
			InitializeComponent();
		}

        /// <inheritdoc />
        public YAxisPropertyPage(ScaleAxis axis, ColorAxis colorAxis, string topicId)
            : this(axis, colorAxis, Trigger.NeverTrigger, topicId, null, false)
        {
        }
		/// <summary>
		/// Constructor. Initializes the Y-Axis property page for the specified visualization and axis.
		/// </summary>
		/// <param name="axis">The axis to set the properties for</param>
        /// <param name="colorAxis">The color axis, used by the dual scales settings.</param>
        /// <param name="updateTrigger">The additional update trigger.</param>
        /// <param name="isTransposed">If and event that is true if the chart is transposed.</param>
        /// <param name="topicId">Help topic for the property page.</param>
        /// <param name="onlyMultipleScalesOnTrellis">The value indicating if only multiple scales are allowed when displaying a trellis. This only affects the UI for the page.</param>
	    public YAxisPropertyPage(ScaleAxis axis, ColorAxis colorAxis, Trigger updateTrigger, string topicId, Func<bool> isTransposed, bool onlyMultipleScalesOnTrellis = false) : base(topicId)
	    {
            // isTransposed is not validated and may be null; IsTransposed handles that.
            Robustness.ValidateArgumentNotNull("axis", axis);
            Robustness.ValidateArgumentNotNull("colorAxis", colorAxis);
            Robustness.ValidateArgumentNotNull("updateTrigger", updateTrigger);

	        this.axis = axis;
	        this.colorAxis = colorAxis;
	        // The adapter must exist before UpdateControls runs, since every refresh and layout
	        // step reads the scaling mode from it.
	        adapter = MultipleScalingAxisAdapter.FromAxis(axis);
	        transposedCallback = isTransposed;
	        this.onlyMultipleScalesOnTrellis = onlyMultipleScalesOnTrellis;

			// Required for Windows Form Designer support.
			InitializeComponent();

	        // These Init calls need the controls created by InitializeComponent, so they must stay
	        // after it.
	        rangeControl.Init(axis);
		    axisScaleLabelsControl.Init(axis.Scale);

	        // Saved before any control is moved so the single-scale layout can put these back
	        // later.
	        zoomSliderControlLocation = showZoomSlider.Location;
	        gridLinesLocation = displayGridlines.Location;

	        zoomGroupBoxHeight = zoomGroupBox.Height;

	        // zoomGroupBox.Top at this point is the slot where the first mode-dependent box is
	        // placed in every layout.
	        scaleControlsOffset = zoomGroupBox.Top;

            // Init is called after AutoSize is turned off, so the tray keeps its designer size.
            axisTrayControl.AutoSize = false;
            axisTrayControl.Init(axis);
            // Without transformation support both log check boxes are hidden and each reverse box
            // takes the place of its log box, so no gap is left.
            if (!axis.Configuration.SupportsTransformations)
            {
                reverseCheckBox.Location = logScaleCheckBox.Location;
                logScaleCheckBox.Visible = false;

                individualReverseScaleCheckBox.Location = individualLogScaleCheckBox.Location;
                individualLogScaleCheckBox.Visible = false;
            }

            // UpdateControls reruns whenever any listed axis or scale property, the data table
            // reference, any Axis expression in the enclosing trellis, the adapter or the caller's
            // extra trigger fires.
            EventManager.AddEventHandler(UpdateControls,
                Trigger.CreatePropertyTrigger(axis,
                    ScaleAxisBase.PropertyNames.ManualZoom,
                    ScaleAxisBase.PropertyNames.IncludeZeroInAutoZoom,
                    Axis.PropertyNames.PlotExpression,
                    Axis.PropertyNames.AxisMode,
                    ScaleAxisBase.PropertyNames.Range,
                    ScaleAxisBase.PropertyNames.ZoomRange,
                    Axis.PropertyNames.NestingMode,
                    ScaleAxisBase.PropertyNames.TransformType,
                    ScaleAxisBase.PropertyNames.Reversed,
                    ScaleAxisBase.PropertyNames.IndividualScaling,
                    ScaleAxisBase.PropertyNames.IndividualScalingMode
                ),
                Trigger.CreatePropertyTrigger(axis.Scale,
                    ScaleBase.PropertyNames.LabelOrientation,
                    ScaleBase.PropertyNames.ShowLabels,
                    ScaleBase.PropertyNames.MaximumNumberOfTicks,
                    ScaleBase.PropertyNames.ShowGridlines,
                    Elteno.Dxp.Application.Visuals.Scale.PropertyNames.LabelLayout,
                    Elteno.Dxp.Application.Visuals.Scale.PropertyNames.Dock
                ),
                Trigger.CreatePropertyTrigger(axis.Context.GetService<VisualizationData>(),
                    VisualizationData.PropertyNames.DataTableReference
                ),
                Trigger.CreateSubTreeTrigger(axis.Context.GetAncestor<TrellisVisualization>(),
                    typeof(Axis),
                    Axis.PropertyNames.Expression
                ),
                adapter.Trigger,
                updateTrigger
            );

            // Dock changes also refresh the per-scale near/far radio buttons through a smaller
            // handler.
            EventManager.AddEventHandler(OnScaleDockSettingsChanged,
                Trigger.CreatePropertyTrigger(axis.Scale,
                    Elteno.Dxp.Application.Visuals.Scale.PropertyNames.Dock
                )
            );
	        // The individual scaling box shares its vertical slot with the zoom box; only one of
	        // them is placed there at a time.
	        individualScalingGroupBox.Location = new Point(individualScalingGroupBox.Location.X, zoomGroupBox.Location.Y);

            // Update radio buttons.
	        if (adapter.HasScaleByLine)
	        {
	            // The adapter's line title is appended to the designer text after one separating
	            // space.
	            eachLineRadioButton.Text = eachLineRadioButton.Text.TrimEnd() + " " + adapter.ScaleByLineTitle;
            }
	        else
	        {
	            // When line scaling is unavailable its radio button is hidden and the group box
	            // shrinks by one button height so no empty row remains.
	            int radioButtonOffset = eachLineRadioButton.Height;
                eachLineRadioButton.Visible = false;
                individualScalingGroupBox.Height -= radioButtonOffset;
	        }

	        // For trellis-only scaling the dual radio button is hidden and every control below it
	        // moves up by the gap between it and the multiple scales button; for example a gap of
	        // 23 pixels lifts each box 23 pixels and lowers scaleControlsOffset by 23.
	        if (this.onlyMultipleScalesOnTrellis)
	        {
	            multipleScalesRadioButton.Text = Resources.YAxisPropertyPage_MultipleScalesRadioButton_One_scale_per_trellis_panel;
                int offset = multipleScalesRadioButton.Top - dualScalesRadioButton.Top;
                scaleControlsOffset -= offset;
	            dualScalesRadioButton.Visible = false;
	            multipleScalesRadioButton.Top -= offset;
                zoomGroupBox.Top -= offset;
                individualScalingGroupBox.Top -= offset;
                scaleGroupBox.Top -= offset;
                scaleLabelsGroupBox.Top -= offset;
                scaleSettingsGroupBox.Top -= offset;
	        }

            // Subscribed here rather than in the designer code; both events refresh controls
            // inside BeginUpdateControls.
            scaleSettingsComboBox.SelectedItemChanged += scaleSettingsComboBox_SelectedItemChanged;
            scaleSettingsComboBox.ItemsUpdated += OnScaleSettingsComboBoxItemsUpdated;

	        // First fill of all controls from the model; also runs the initial layout.
	        UpdateControls();
	    }

	    private bool IsDualScales
	    {
	        get { return adapter.IsDualScales; }
	    }

	    /// <summary>
	    /// Asks the caller's callback each time, so the near/far texts follow the current
	    /// orientation.
	    /// </summary>
	    private bool IsTransposed
	    {
	        get
	        {
    	        if (transposedCallback != null)
    	        {
    	            return transposedCallback();
    	        }

	            return false;
	        }
	    }

	    /// <summary>
	    /// New combo box items can change which entry is selected, so the dock radio buttons are
	    /// recomputed while the page is marked as updating.
	    /// </summary>
	    private void OnScaleSettingsComboBoxItemsUpdated(object sender, EventArgs e)
	    {
            using (BeginUpdateControls(this))
            {
                UpdateColorScaleDockSettings();
            }
	    }
	    
        /// <summary>
        /// Handler for the Dock-only trigger registered in the constructor.
        /// </summary>
        private void OnScaleDockSettingsChanged()
        {
            using (BeginUpdateControls(this))
            {
                UpdateColorScaleDockSettings();
            }
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The streaming computer is disposed before the axis reference is cleared, so it stops
			// delivering results to the combo box.
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
                UninitializeScaleSettingsComputer();
			    axis = null;
			}
			base.Dispose(disposing);
		}

        /// <summary>
        /// Safe to call repeatedly; does nothing once the computer is null.
        /// </summary>
        private void UninitializeScaleSettingsComputer()
        {
            if (scaleFeaturesComputer != null)
            {
                scaleFeaturesComputer.Dispose();
                scaleFeaturesComputer = null;
            }
        }

        /// <summary>
        /// When scaling by color or panel, creates the feature computer once and lets it stream
        /// entries into the combo box; otherwise the combo box gets one fixed item.
        /// </summary>
        private void UpdateScaleSettingsGroupBox()
        {
            if (adapter.ScaleByColor || adapter.ScaleByPanel)
            {
                if (scaleFeaturesComputer == null)
                {
                    scaleSettingsComboBox.Initialize();
                    // The computer reruns when the plot values change or when the value of the
                    // scale's automatic dock assignment changes.
                    ApplicationThread context = axis.Context.GetService<ApplicationThread>();
                    scaleFeaturesComputer = StreamingSnapshotComputer<ScaleAxis, List<KeyValuePair<CategoryKey, string>>>.Create(
                        context,
                        axis,
                        Trigger.CreateCompositeTrigger(
                            axis.Context.GetService<PlotDataModel>().ValuesTrigger,
                            Trigger.CreateMutablePropertyTrigger<AutomaticScaleDockAssignment>(axis.Scale, Elteno.Dxp.Application.Visuals.Scale.PropertyNames.AutomaticScaleDockAssignment, StatefulRuntimeProperty<ScaleDockAssignment>.PropertyNames.Value)
                        ),
                        (ScaleAxis node) =>
                        {
                            DataView2 view = node.View;
                            // Returns null instead of a partial list while the view still awaits
                            // streaming data.
                            if (view != null && view.IsAwaitingStreamingData())
                            {
                                return null;
                            }

                            // Each feature becomes a pair of its category key and display text;
                            // null features give an empty list.
                            List<KeyValuePair<CategoryKey, string>> entries = new List<KeyValuePair<CategoryKey, string>>();
                            IEnumerable<Feature> features = node.GetFeatures();
                            if (features != null)
                            {
                                foreach (Feature feature in features)
                                {
                                    CategoryKey key = CategoryKey.CreateFromFeature(feature);
                                    string displayValue = feature.GetDisplayValue(null);
                                    entries.Add(new KeyValuePair<CategoryKey, string>(key, displayValue));
                                }
                            }
                            return entries;
                        },
                        result => { scaleSettingsComboBox.OnNewResult(new ScaleSettingFeatures(result)); },
                        scaleSettingsComboBox.OnEnterProgress);
                }
            }
            else
            {
                // Line scaling has no per-feature entries, so the combo box holds one item whose
                // key is null and it is selected.
                UninitializeScaleSettingsComputer();
                scaleSettingsComboBox.UnInitialize();
                ComboBox comboBox = scaleSettingsComboBox.BackingComboBox;
                comboBox.Items.Add(new StreamingComboBox<CategoryKey, ScaleSettingFeatures>.StreamingComboBoxItem(null, Resources.YAxisPercentageScale));
                comboBox.SelectedIndex = 0;
            }

            // The range dialog needs a column on the axis.
            scaleRangeButton.Enabled = axis.HasColumn;
        }

        /// <inheritdoc />
        protected override void OnUpdateControls()
        {
            base.OnUpdateControls();

            // With one scale per color the label orientation buttons are disabled and show the
            // orientation actually in use.
            if (axis.IndividualScaling && adapter.ScaleByColor)
            {
                axisScaleLabelsControl.DisableLabelOrientationButtons(axis.Scale.GetActualLabelOrientation());
            }
            else
            {
                axisScaleLabelsControl.EnableLabelOrientationButtons();
            }

            displayGridlines.Checked = axis.Scale.ShowGridlines;

            // Display Options
            reverseCheckBox.Checked = axis.Reversed;
            // The log box stays enabled for non-numeric axes only while it is checked, so an
            // existing log transform can still be turned off.
            logScaleCheckBox.Checked = axis.TransformType == AxisTransformType.Log10;
            logScaleCheckBox.Enabled = axis.IsNumericAxis || logScaleCheckBox.Checked;
            // The advanced dialog is enabled only when it can edit this axis and the axis supports
            // axis modes or is categorical.
            settingsButton.Enabled = AxisAdvancedSettingsDialog.CanEdit(axis) && (axis.Configuration.SupportsAxisModes || axis.AxisMode == AxisMode.Categorical);

            // The single-scale near/far buttons show the root dock value; any other value leaves
            // both unchecked.
            var dock = axis.Scale.IndexedDock.RootValue;
            singleScaleNearRadioButton.Checked = dock == ScaleDock.Near;
            singleScaleFarRadioButton.Checked = dock == ScaleDock.Far;

            var columnAxisMode = !axis.Configuration.SupportsAxisModes && axis.AxisMode == AxisMode.Continuous;
            labelRendererSettingsButton.Visible = !columnAxisMode;
            // All returns true for an empty list, which is why the enabled check below also
            // requires at least one expression.
            bool isBinByDateTimeOrPrunedHierarchies = axis.PlotExpression.AxisExpressions.All(axisExpression => axisExpression.IsSimplePrunedHierarchyLevel || axisExpression.IsBinByDateTime);
            labelRendererSettingsButton.Enabled = axis.PlotExpression.AxisExpressions.Count > 0
                && axis.AxisMode == AxisMode.Categorical
                && !isBinByDateTimeOrPrunedHierarchies
                && axis.ErrorMessage == null;

            showZoomSlider.Checked = axis.ManualZoom;

            bool isDualScales = adapter.IsDualScales;
            bool isIndividual = adapter.IndividualScaling;

            // The three mode buttons are set from the adapter before the layout is rebuilt,
            // because ShowHideAndMoveScalingControls reads singleScaleRadioButton.Checked.
            singleScaleRadioButton.Checked = adapter.IsSingleScale;
            dualScalesRadioButton.Checked = isDualScales;
            multipleScalesRadioButton.Checked = isIndividual;
            ShowHideAndMoveScalingControls();

            // Sub-mode priority is panel, then color, then line; the combo box is refreshed only
            // in individual mode.
            if (isIndividual)
            {
                if (adapter.ScaleByPanel)
                {
                    eachTrellisPanelRadioButton.Checked = true;
                }
                else if (adapter.ScaleByColor)
                {
                    eachColorRadioButton.Checked = true;
                }
                else
                {
                    eachLineRadioButton.Checked = true;
                }
                UpdateScaleSettingsGroupBox();
            }
            else
            {
                // Outside individual scaling no feature list is needed, so the computer is
                // stopped.
                UninitializeScaleSettingsComputer();
            }

            // In dual scales mode DualScalesControl shows these settings, so texts and per-scale
            // settings are not refreshed.
            if (isDualScales)
            {
                return;
            }

            // Transposed charts get the horizontal texts; the same pair is used for the per-scale
            // and single-scale dock buttons.
            bool transposed = IsTransposed;
            string nearYAxisTitle = transposed
                ? Resources.HorizontalNearYAxisRadioButtonText
                : Resources.VerticalNearYAxisRadioButtonText;
            string farYAxisTitle = transposed
                ? Resources.HorizontalFarYAxisRadioButtonText
                : Resources.VerticalFarYAxisRadioButtonText;
            nearYAxisRadioButton.Text = nearYAxisTitle;
            farYAxisRadioButton.Text = farYAxisTitle;
            singleScaleNearRadioButton.Text = nearYAxisTitle;
            singleScaleFarRadioButton.Text = farYAxisTitle;

            // Per-scale check boxes first, then the dock radio buttons for the selected entry.
            UpdateScaleSettings();
            UpdateColorScaleDockSettings();
        }

	    /// <summary>
	    /// Top is in client coordinates, which shift as the page scrolls; for example an offset of
	    /// 120 with the page scrolled by 30 gives 90.
	    /// </summary>
	    private int GetScaleControlsOffsetWithScrolling()
	    {
	        return scaleControlsOffset - VerticalScroll.Value;
	    }
        /// <summary>
        /// Lays out one of four arrangements: dual scales control, single scale, multiple scales on
        /// trellis only, or general multiple scales.
        /// </summary>
        private void ShowHideAndMoveScalingControls()
        {
            bool isDualScales = IsDualScales;
            // All five mode-dependent boxes are hidden in dual mode; the later branches make the
            // needed ones visible again.
            zoomGroupBox.Visible = !isDualScales;
            individualScalingGroupBox.Visible = !isDualScales;
            scaleGroupBox.Visible = !isDualScales;
            scaleLabelsGroupBox.Visible = !isDualScales;
            scaleSettingsGroupBox.Visible = !isDualScales;

            if (isDualScales)
            {
                // Created only once per entry into dual mode, placed at the scale slot, stretched
                // to the page width and anchored so it widens with the page.
                if (dualScalesControl == null)
                {
                    dualScalesControl = new DualScalesControl();
                    dualScalesControl.Init(axis, colorAxis);
                    dualScalesControl.Top = GetScaleControlsOffsetWithScrolling();
                    dualScalesControl.Width = ClientSize.Width;
                    dualScalesControl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
                    Controls.Add(dualScalesControl);
                    // Access keys are recomputed because the set of controls on the page changed.
                    RequestAccessKeyUpdate();
                }
            }
            else
            {
                if (dualScalesControl != null)
                {
                    Controls.Remove(dualScalesControl);
                    dualScalesControl.Dispose();
                    dualScalesControl = null;
                    RequestAccessKeyUpdate();
                }

                // Single scale: zoom box titled as range with the range control, restored heights
                // and positions, labels box beside it, and no per-scale settings.
                if (singleScaleRadioButton.Checked)
                {
                    zoomGroupBox.Visible = true;
                    zoomGroupBox.Text = Resources.YAxisPropertiesRangeGroupBoxText;
                    rangeControl.Visible = true;
                    zoomGroupBox.Height = zoomGroupBoxHeight;
                    scaleLabelsGroupBox.Height = zoomGroupBox.Height;
                    showZoomSlider.Top = zoomSliderControlLocation.Y;
                    displayGridlines.Top = gridLinesLocation.Y;
                    individualScalingGroupBox.Visible = false;
                    scaleGroupBox.Visible = true;
                    zoomGroupBox.Top = GetScaleControlsOffsetWithScrolling();
                    scaleLabelsGroupBox.Top = zoomGroupBox.Top;
                    scaleSettingsGroupBox.Visible = false;
                }
                else
                {
                    // Trellis-only multiple scales: zoom box without range control, slider and
                    // gridlines moved up, per-scale settings box below the zoom box.
                    if (onlyMultipleScalesOnTrellis)
                    {
                        zoomGroupBox.Text = Resources.YAxisPropertiesZoomGroupBoxText;
                        rangeControl.Visible = false;
                        // Keeps the original vertical distance between slider and gridlines after
                        // the slider moves.
                        int displayGridlinesOffset = displayGridlines.Location.Y - showZoomSlider.Location.Y;
                        showZoomSlider.Top = axisScaleLabelsControl.Top;
                        displayGridlines.Top = showZoomSlider.Top + displayGridlinesOffset;
                        individualScalingGroupBox.Visible = false;
                        scaleGroupBox.Visible = true;
                        zoomGroupBox.Top = GetScaleControlsOffsetWithScrolling();
                        individualScalingGroupBox.Width = zoomGroupBox.Width;
                        scaleSettingsGroupBox.Top = zoomGroupBox.Bottom + ControlMargin;
                        scaleSettingsGroupBox.Visible = true;
                    }
                    else
                    {
                        // General multiple scales: the individual scaling box takes the slot, the
                        // zoom box goes below it, and the labels box spans both.
                        zoomGroupBox.Text = Resources.YAxisPropertiesZoomGroupBoxText;
                        rangeControl.Visible = false;
                        individualScalingGroupBox.Visible = true;
                        scaleGroupBox.Visible = false;
                        individualScalingGroupBox.Top = GetScaleControlsOffsetWithScrolling();
                        int displayGridlinesOffset = displayGridlines.Location.Y - showZoomSlider.Location.Y;
                        showZoomSlider.Top = axisScaleLabelsControl.Top;
                        displayGridlines.Top = showZoomSlider.Top + displayGridlinesOffset;
                        scaleLabelsGroupBox.Top = individualScalingGroupBox.Top;
                        zoomGroupBox.Top = individualScalingGroupBox.Bottom + ControlMargin;
                        zoomGroupBox.Height = scaleGroupBox.Height;
                        // The labels box is made as tall as the individual box and zoom box
                        // together, from the top of the first to the bottom of the second.
                        scaleLabelsGroupBox.Height = zoomGroupBox.Bottom - individualScalingGroupBox.Top;
                        individualScalingGroupBox.Width = zoomGroupBox.Width;
                        scaleSettingsGroupBox.Top = zoomGroupBox.Bottom + ControlMargin;
                        scaleSettingsGroupBox.Visible = true;
                    }
                }
            }
        }

        /// <summary>
        /// Shows the log and reverse state of the selected entry, or a combined state across all
        /// entries when none is selected.
        /// </summary>
        private void UpdateScaleSettings()
        {
            CategoryKey key = scaleSettingsComboBox.SelectedEntry;
            if (key != null)
            {
                AxisTransformType transformType = axis.IndexedTransformType[key];
                individualLogScaleCheckBox.Checked = transformType == AxisTransformType.Log10;
                // CheckState is set too because an Indeterminate box already reports Checked as
                // true, so setting Checked alone would leave it indeterminate.
                individualLogScaleCheckBox.CheckState = individualLogScaleCheckBox.Checked ? CheckState.Checked : CheckState.Unchecked;
                bool reversed = axis.IndexedReversed[key];
                individualReverseScaleCheckBox.Checked = reversed;
                individualReverseScaleCheckBox.CheckState = individualReverseScaleCheckBox.Checked ? CheckState.Checked : CheckState.Unchecked;
            }
            else
            {
                // With no entry selected, each box is indeterminate unless every indexed value
                // agrees, and then shows the shared axis value.
                CheckState logCheckState = CheckState.Indeterminate;
                if (axis.IndexedTransformType.ContainsSameValue())
                {
                    logCheckState = axis.TransformType == AxisTransformType.Log10 ? CheckState.Checked : CheckState.Unchecked;
                }
                individualLogScaleCheckBox.CheckState = logCheckState;

                CheckState reverseCheckState = CheckState.Indeterminate;
                if (axis.IndexedReversed.ContainsSameValue())
                {
                    reverseCheckState = axis.Reversed ? CheckState.Checked : CheckState.Unchecked;
                }
                individualReverseScaleCheckBox.CheckState = reverseCheckState;
            }
        }

        /// <summary>
        /// Enables the dock radio buttons and checks the one matching the selected entry, the
        /// shared dock, or neither.
        /// </summary>
        private void UpdateColorScaleDockSettings()
        {
            CategoryKey selectedKey = scaleSettingsComboBox.SelectedEntry;
            // With panel scaling the dock can be set only for all panels together, so the buttons
            // are enabled only when no entry is selected.
            bool enabled = adapter.ScaleByColor || adapter.ScaleByLine || (adapter.ScaleByPanel && selectedKey == null);
            positionLabel.Enabled = enabled;
            nearYAxisRadioButton.Enabled = enabled;
            farYAxisRadioButton.Enabled = enabled;

            // Without color scaling the buttons show the root dock value.
            if (!adapter.ScaleByColor)
            {
                var value = axis.Scale.IndexedDock.RootValue;
                nearYAxisRadioButton.Checked = value == ScaleDock.Near;
                farYAxisRadioButton.Checked = value == ScaleDock.Far;
                return;
            }
            // Until the computer has delivered entries there is nothing to read, and the buttons
            // keep their state.
            if (scaleSettingsComboBox.Entries == null)
            {
                return;
            }

            bool nearYAxis = false;
            bool farYAxis = false;
            scaleSettingsComboBox.Entries.StreamingSnapshotResult.Read(scaleAxis =>
            {
                if (selectedKey != null)
                {
                    // Any dock value other than Near is shown as far.
                    var value = scaleAxis.Scale.IndexedDock[selectedKey];
                    nearYAxis = value == ScaleDock.Near;
                    farYAxis = !nearYAxis;
                }
                else if (scaleAxis.Scale.IgnoreAutomaticScaleDockAssignment)
                {
                    // Check if all the colors are assigned to the same value.
                    if (scaleAxis.Scale.IndexedDock.ContainsSameUserAssignedValue())
                    {
                        var dock = scaleAxis.Scale.Dock;
                        nearYAxis = dock == ScaleDock.Near;
                        farYAxis = dock == ScaleDock.Far;
                    }
                    else
                    {
                        nearYAxis = false;
                        farYAxis = false;
                    }
                }
                else
                {
                    // Buttons should be disabled if automatic scale dock is used.
                    nearYAxis = false;
                    farYAxis = false;
                }
            });
            nearYAxisRadioButton.Checked = nearYAxis;
            farYAxisRadioButton.Checked = farYAxis;
        }

        /// <summary>
        /// Read by the range dialog callback in scaleRangeButton_Click to compute default ranges
        /// from the current snapshot.
        /// </summary>
        internal ScaleSettingFeatures ScaleSettingFeatures
        {
            get { return scaleSettingsComboBox.Entries; }
        }

        /// <summary>
        /// Each setter wraps one property write in a transaction on the scale.
        /// </summary>
        private void SetDisplayGridlines(bool displayGridlines)
        {
            axis.Scale.Transactions.ExecuteTransaction(() =>
                {
                    axis.Scale.ShowGridlines = displayGridlines;
                });
        }

        private void SetReverse(bool reverse)
        {
            axis.Scale.Transactions.ExecuteTransaction(() =>
                {
                    axis.Reversed = reverse;
                });
        }

        /// <summary>
        /// The checked state of the zoom slider box becomes the axis ManualZoom value.
        /// </summary>
        private void SetShowZoomSlider(bool auto)
        {
            axis.Scale.Transactions.ExecuteTransaction(() =>
                {
                    axis.ManualZoom = auto;
                });
        }

        /// <summary>
        /// Mode changes and the logged user action happen in one transaction on the axis.
        /// </summary>
        private void SetOneScale()
        {
            axis.Transactions.ExecuteTransaction(() =>
            {
                adapter.SetSingleScale();
                axis.LogChangeScaleModeUserAction(false);
            });
        }

        private void SetDualScales()
        {
            axis.Transactions.ExecuteTransaction(() =>
            {
                PlotHeuristics.EnableDualScales(axis);
                axis.LogChangeScaleModeUserAction(false);
            });
        }

        /// <summary>
        /// After switching to individual scaling, trellis-only pages force one scale per panel;
        /// otherwise the heuristics choose a mode when the axis sits in a trellis.
        /// </summary>
        private void SetMultipleScales()
        {
            axis.Transactions.ExecuteTransaction(() =>
            {
                adapter.SetIndividualScaling();
                if (onlyMultipleScalesOnTrellis)
                {
                    axis.IndividualScalingMode = IndividualScalingMode.Trellis;
                }
                else
                {
                    TrellisVisualization parent = axis.Context.GetAncestor<TrellisVisualization>();
                    if (parent != null)
                    {
                        PlotHeuristics.ChangeIndividualScalingMode(parent, axis);
                    }
                }
                
                axis.LogChangeScaleModeUserAction(false);
            });
        }

        /// <summary>
        /// No selected entry sets the shared dock; otherwise only the selected entry's dock is set.
        /// </summary>
        private void SetIndividualScaleDock(ScaleDock dock)
        {
            axis.Scale.Transactions.ExecuteTransaction(() =>
            {
                var selectedCategoryKey = scaleSettingsComboBox.SelectedEntry;
                if (selectedCategoryKey == null)
                {
                    axis.Scale.Dock = dock;
                }
                else
                {
                    axis.Scale.IndexedDock[selectedCategoryKey] = dock;
                }
            });
        }

        /// <summary>
        /// With no entry selected, the per-entry transforms are cleared and the shared transform
        /// set inside one nested transaction, so every scale ends up with the same value.
        /// </summary>
        private void SetIndividualLogScale(bool useLogScale)
        {
            axis.Transactions.ExecuteTransaction(() =>
                {
                    var selectedKey = scaleSettingsComboBox.SelectedEntry;
                    if (selectedKey == null)
                    {
                        var transform = useLogScale ? AxisTransformType.Log10 : AxisTransformType.None;
                        axis.Transactions.ExecuteTransaction(() =>
                            {
                                axis.IndexedTransformType.Clear();
                                axis.TransformType = transform;
                            });
                    }
                    else
                    {
                        AxisTransformType transformType = useLogScale ? AxisTransformType.Log10 : AxisTransformType.None;
                        axis.IndexedTransformType[selectedKey] = transformType;
                    }
                });

        }

        /// <summary>
        /// Same pattern as SetIndividualLogScale, for the reversed flag.
        /// </summary>
        private void SetIndividualReverse(bool reverse)
        {
            axis.Transactions.ExecuteTransaction(() =>
            {
                var selectedKey = scaleSettingsComboBox.SelectedEntry;
                if (selectedKey == null)
                {
                    axis.Transactions.ExecuteTransaction(() =>
                        {
                            axis.IndexedReversed.Clear();
                            axis.Reversed = reverse;
                        });
                }
                else
                {
                    axis.IndexedReversed[selectedKey] = reverse;
                }
            });

        }

	    /// <summary>
	    /// CheckedChanged fires on both the button being unchecked and the one being checked; only
	    /// the newly checked one acts, and nothing is written during a refresh.
	    /// </summary>
	    private void singleScaleRadioButton_CheckedChanged(object sender, EventArgs e)
	    {
            if (IsUpdating) return;

            if (singleScaleRadioButton.Checked)
            {
                SetOneScale();
            }
	    }

        private void dualScalesRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating) return;

            if (dualScalesRadioButton.Checked)
            {
                SetDualScales();
            }
        }

	    private void multipleScalesRadioButton_CheckedChanged(object sender, EventArgs e)
	    {
            if (IsUpdating) return;

            if (multipleScalesRadioButton.Checked)
            {
                SetMultipleScales();
            }
	    }

		private void displayGridlines_CheckedChanged(object sender, EventArgs e)
		{
            if (IsUpdating) return;

            SetDisplayGridlines(displayGridlines.Checked);
		}

		/// <summary>
		/// Unlike the other check boxes, this writes the transform type without a transaction
		/// wrapper.
		/// </summary>
		private void logScaleCheckBox_CheckedChanged(object sender, EventArgs e)
		{
            if (IsUpdating) return;

            axis.TransformType = logScaleCheckBox.Checked ? AxisTransformType.Log10 : AxisTransformType.None;
		}

		private void reverseCheckBox_CheckedChanged(object sender, EventArgs e)
		{
            if (IsUpdating) return;

            SetReverse(reverseCheckBox.Checked);
		}

		/// <summary>
		/// Modal dialog for the axis; any changes are left to the dialog itself.
		/// </summary>
		private void settingsButton_Click(object sender, EventArgs e)
		{
			AxisAdvancedSettingsDialog dialog = new AxisAdvancedSettingsDialog(axis);
            dialog.ShowDialog(this);
		}

        private void showZoomSliderCheckBox_CheckedChanged(object sender, EventArgs e)
		{
            if (IsUpdating) return;

            SetShowZoomSlider(showZoomSlider.Checked);
		}

        /// <summary>
        /// Each sub-mode button switches the adapter inside an axis transaction only when it
        /// becomes checked.
        /// </summary>
        private void eachColorRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating) return;

            if (eachColorRadioButton.Checked)
            {
                axis.Transactions.ExecuteTransaction(() =>
                    {
                        adapter.SetScaleByColor();
                    });
            }
        }

        private void eachTrellisPanelRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating) return;

            if (eachTrellisPanelRadioButton.Checked)
            {
                axis.Transactions.ExecuteTransaction(() =>
                    {
                        adapter.SetScaleByPanel();
                    });
            }
        }

        private void eachLineRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating) return;

            if (eachLineRadioButton.Checked)
            {
                axis.Transactions.ExecuteTransaction(() =>
                    {
                        adapter.ScaleByLine = true;
                    });
            }
        }

        /// <summary>
        /// Range edits go into an aggregated transaction that is committed only when the dialog
        /// returns OK.
        /// </summary>
        private void scaleRangeButton_Click(object sender, EventArgs e)
        {
            CategoryKey selectedScaleCategoryKey = scaleSettingsComboBox.SelectedEntry;
            using (var transaction = axis.BeginAggregatedTransaction("Edit Range"))
            using (ScaleRangeDialog dialog = new ScaleRangeDialog(axis, selectedScaleCategoryKey, key =>
            {
                // The default range stays AxisRange.DefaultRange until features exist; it is then
                // computed from the snapshot for the key selected when the button was clicked.
                AxisRange axisRange = AxisRange.DefaultRange;
                ScaleSettingFeatures features = ScaleSettingFeatures;
                if (features != null)
                {
                    features.StreamingSnapshotResult.Read(scaleAxis =>
                    {
                        axisRange = scaleAxis.CalculateAxisRange(selectedScaleCategoryKey);
                    });
                }

                return axisRange;
            }))
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Changing the selected entry refreshes the per-scale check boxes and dock buttons while
        /// the page is marked as updating, so their change handlers do not write back.
        /// </summary>
        private void scaleSettingsComboBox_SelectedItemChanged(object sender, EventArgs e)
        {
            using (BeginUpdateControls(this))
            {
                UpdateScaleSettings();
                UpdateColorScaleDockSettings();
            }
        }

        /// <summary>
        /// Near and far write the dock for the selected entry, or for all scales when none is
        /// selected.
        /// </summary>
        private void nearYAxisRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating) return;

            if (nearYAxisRadioButton.Checked)
            {
                SetIndividualScaleDock(ScaleDock.Near);
            }
        }

        private void farYAxisRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating) return;

            if (farYAxisRadioButton.Checked)
            {
                SetIndividualScaleDock(ScaleDock.Far);
            }
        }

        /// <summary>
        /// These run for every check change, not only when checked, since both states are
        /// meaningful.
        /// </summary>
        private void individualLogScaleCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating) return;
            SetIndividualLogScale(individualLogScaleCheckBox.Checked);
        }
        private void individualReverseScaleCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating) return;
            SetIndividualReverse(individualReverseScaleCheckBox.Checked);
        }

        /// <summary>
        /// The dialog is disposed before the result is inspected; the transaction is committed with
        /// OldCommit only on OK.
        /// </summary>
        private void LabelRendererSettingsButtonClick(object sender, EventArgs e)
		{
            using (var transaction = axis.BeginAggregatedTransaction("Change label renderer settings"))
            {
                DialogResult result;
                using (var dialog = new ScaleLabelsRendererSettingsDialog(axis, true))
                {
                    result = dialog.ShowDialog(this);
                }

                if (result == DialogResult.OK)
                {
                    transaction.OldCommit();
                }
            }
		}

        /// <summary>
        /// The single-scale dock buttons set the scale's Dock directly without a transaction
        /// wrapper.
        /// </summary>
        private void NearRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating) return;

            if (singleScaleNearRadioButton.Checked)
            {
                axis.Scale.Dock = ScaleDock.Near;
            }
        }

        private void FarRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating) return;

            if (singleScaleFarRadioButton.Checked)
            {
                axis.Scale.Dock = ScaleDock.Far;
            }
        }

        /// <summary>
        /// Designer code: creates the controls, applies their layout and texts from the form
        /// resources and wires the event handlers; the constructor depends on it before any Init
        /// call.
        /// </summary>
        private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(YAxisPropertyPage));
            this.rangeControl = new Elteno.Dxp.Forms.Visuals.Plots.AxisRangeControl();
            this.axisTrayControl = new Elteno.Dxp.Forms.Visuals.AxisTrayControl();
            this.displayGridlines = new System.Windows.Forms.CheckBox();
            this.logScaleCheckBox = new System.Windows.Forms.CheckBox();
            this.reverseCheckBox = new System.Windows.Forms.CheckBox();
            this.columnsLabel = new System.Windows.Forms.Label();
            this.settingsButton = new System.Windows.Forms.Button();
            this.scaleGroupBox = new System.Windows.Forms.GroupBox();
            this.singleScaleFarRadioButton = new System.Windows.Forms.RadioButton();
            this.singleScaleNearRadioButton = new System.Windows.Forms.RadioButton();
            this.scaleLabelsGroupBox = new System.Windows.Forms.GroupBox();
            this.labelRendererSettingsButton = new System.Windows.Forms.Button();
            this.axisScaleLabelsControl = new Elteno.Dxp.Forms.Visuals.Plots.AxisScaleLabelsControl();
            this.zoomGroupBox = new System.Windows.Forms.GroupBox();
            this.showZoomSlider = new System.Windows.Forms.CheckBox();
            this.singleScaleRadioButton = new System.Windows.Forms.RadioButton();
            this.multipleScalesRadioButton = new System.Windows.Forms.RadioButton();
            this.individualScalingGroupBox = new System.Windows.Forms.GroupBox();
            this.eachLineRadioButton = new System.Windows.Forms.RadioButton();
            this.eachTrellisPanelRadioButton = new System.Windows.Forms.RadioButton();
            this.eachColorRadioButton = new System.Windows.Forms.RadioButton();
            this.scaleSettingsGroupBox = new System.Windows.Forms.GroupBox();
            this.individualReverseScaleCheckBox = new System.Windows.Forms.CheckBox();
            this.individualLogScaleCheckBox = new System.Windows.Forms.CheckBox();
            this.farYAxisRadioButton = new System.Windows.Forms.RadioButton();
            this.nearYAxisRadioButton = new System.Windows.Forms.RadioButton();
            this.positionLabel = new System.Windows.Forms.Label();
            this.scaleRangeButton = new System.Windows.Forms.Button();
            this.scaleSettingsComboBox = new Elteno.Dxp.Forms.Visuals.Plots.ScaleSettingsComboBox();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.dualScalesRadioButton = new System.Windows.Forms.RadioButton();
            this.scaleGroupBox.SuspendLayout();
            this.scaleLabelsGroupBox.SuspendLayout();
            this.zoomGroupBox.SuspendLayout();
            this.individualScalingGroupBox.SuspendLayout();
            this.scaleSettingsGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // rangeControl
            // 
            resources.ApplyResources(this.rangeControl, "rangeControl");
            this.rangeControl.Name = "rangeControl";
            // 
            // axisTrayControl
            // 
            this.axisTrayControl.AllowDrop = true;
            resources.ApplyResources(this.axisTrayControl, "axisTrayControl");
            this.axisTrayControl.BackColor = System.Drawing.Color.White;
            this.axisTrayControl.BorderColor = System.Drawing.SystemColors.ActiveBorder;
            this.axisTrayControl.Centered = false;
            this.axisTrayControl.DisplayExpression = false;
            this.axisTrayControl.ExcludeExpressionAlias = false;
            this.axisTrayControl.Name = "axisTrayControl";
            this.axisTrayControl.PreventDrag = false;
            this.axisTrayControl.ShowBorder = true;
            this.axisTrayControl.ShowCumulativeSum = false;
            this.axisTrayControl.Vertical = false;
            // 
            // displayGridlines
            // 
            resources.ApplyResources(this.displayGridlines, "displayGridlines");
            this.displayGridlines.Name = "displayGridlines";
            this.displayGridlines.UseVisualStyleBackColor = true;
            this.displayGridlines.CheckedChanged += new System.EventHandler(this.displayGridlines_CheckedChanged);
            // 
            // logScaleCheckBox
            // 
            resources.ApplyResources(this.logScaleCheckBox, "logScaleCheckBox");
            this.logScaleCheckBox.Name = "logScaleCheckBox";
            this.logScaleCheckBox.UseVisualStyleBackColor = true;
            this.logScaleCheckBox.CheckedChanged += new System.EventHandler(this.logScaleCheckBox_CheckedChanged);
            // 
            // reverseCheckBox
            // 
            resources.ApplyResources(this.reverseCheckBox, "reverseCheckBox");
            this.reverseCheckBox.Name = "reverseCheckBox";
            this.reverseCheckBox.UseVisualStyleBackColor = true;
            this.reverseCheckBox.CheckedChanged += new System.EventHandler(this.reverseCheckBox_CheckedChanged);
            // 
            // columnsLabel
            // 
            resources.ApplyResources(this.columnsLabel, "columnsLabel");
            this.columnsLabel.Name = "columnsLabel";
            // 
            // settingsButton
            // 
            resources.ApplyResources(this.settingsButton, "settingsButton");
            this.settingsButton.Name = "settingsButton";
            this.settingsButton.UseVisualStyleBackColor = true;
            this.settingsButton.Click += new System.EventHandler(this.settingsButton_Click);
            // 
            // scaleGroupBox
            // 
            resources.ApplyResources(this.scaleGroupBox, "scaleGroupBox");
            this.scaleGroupBox.Controls.Add(this.singleScaleFarRadioButton);
            this.scaleGroupBox.Controls.Add(this.singleScaleNearRadioButton);
            this.scaleGroupBox.Controls.Add(this.logScaleCheckBox);
            this.scaleGroupBox.Controls.Add(this.reverseCheckBox);
            this.scaleGroupBox.Name = "scaleGroupBox";
            this.scaleGroupBox.TabStop = false;
            // 
            // singleScaleFarRadioButton
            // 
            resources.ApplyResources(this.singleScaleFarRadioButton, "singleScaleFarRadioButton");
            this.singleScaleFarRadioButton.Name = "singleScaleFarRadioButton";
            this.singleScaleFarRadioButton.TabStop = true;
            this.singleScaleFarRadioButton.UseVisualStyleBackColor = true;
            this.singleScaleFarRadioButton.CheckedChanged += new System.EventHandler(this.FarRadioButton_CheckedChanged);
            // 
            // singleScaleNearRadioButton
            // 
            resources.ApplyResources(this.singleScaleNearRadioButton, "singleScaleNearRadioButton");
            this.singleScaleNearRadioButton.Name = "singleScaleNearRadioButton";
            this.singleScaleNearRadioButton.TabStop = true;
            this.singleScaleNearRadioButton.UseVisualStyleBackColor = true;
            this.singleScaleNearRadioButton.CheckedChanged += new System.EventHandler(this.NearRadioButton_CheckedChanged);
            // 
            // scaleLabelsGroupBox
            // 
            resources.ApplyResources(this.scaleLabelsGroupBox, "scaleLabelsGroupBox");
            this.scaleLabelsGroupBox.Controls.Add(this.labelRendererSettingsButton);
            this.scaleLabelsGroupBox.Controls.Add(this.axisScaleLabelsControl);
            this.scaleLabelsGroupBox.Name = "scaleLabelsGroupBox";
            this.scaleLabelsGroupBox.TabStop = false;
            // 
            // labelRendererSettingsButton
            // 
            resources.ApplyResources(this.labelRendererSettingsButton, "labelRendererSettingsButton");
            this.labelRendererSettingsButton.Name = "labelRendererSettingsButton";
            this.labelRendererSettingsButton.UseVisualStyleBackColor = true;
            this.labelRendererSettingsButton.Click += new System.EventHandler(this.LabelRendererSettingsButtonClick);
            // 
            // axisScaleLabelsControl
            // 
            resources.ApplyResources(this.axisScaleLabelsControl, "axisScaleLabelsControl");
            this.axisScaleLabelsControl.Name = "axisScaleLabelsControl";
            // 
            // zoomGroupBox
            // 
            this.zoomGroupBox.Controls.Add(this.rangeControl);
            this.zoomGroupBox.Controls.Add(this.showZoomSlider);
            this.zoomGroupBox.Controls.Add(this.displayGridlines);
            resources.ApplyResources(this.zoomGroupBox, "zoomGroupBox");
            this.zoomGroupBox.Name = "zoomGroupBox";
            this.zoomGroupBox.TabStop = false;
            // 
            // showZoomSlider
            // 
            resources.ApplyResources(this.showZoomSlider, "showZoomSlider");
            this.showZoomSlider.Name = "showZoomSlider";
            this.showZoomSlider.UseVisualStyleBackColor = true;
            this.showZoomSlider.CheckedChanged += new System.EventHandler(this.showZoomSliderCheckBox_CheckedChanged);
            // 
            // singleScaleRadioButton
            // 
            resources.ApplyResources(this.singleScaleRadioButton, "singleScaleRadioButton");
            this.singleScaleRadioButton.Name = "singleScaleRadioButton";
            this.singleScaleRadioButton.TabStop = true;
            this.singleScaleRadioButton.UseVisualStyleBackColor = true;
            this.singleScaleRadioButton.CheckedChanged += new System.EventHandler(this.singleScaleRadioButton_CheckedChanged);
            // 
            // multipleScalesRadioButton
            // 
            resources.ApplyResources(this.multipleScalesRadioButton, "multipleScalesRadioButton");
            this.multipleScalesRadioButton.Name = "multipleScalesRadioButton";
            this.multipleScalesRadioButton.TabStop = true;
            this.multipleScalesRadioButton.UseVisualStyleBackColor = true;
            this.multipleScalesRadioButton.CheckedChanged += new System.EventHandler(this.multipleScalesRadioButton_CheckedChanged);
            // 
            // individualScalingGroupBox
            // 
            this.individualScalingGroupBox.Controls.Add(this.eachLineRadioButton);
            this.individualScalingGroupBox.Controls.Add(this.eachTrellisPanelRadioButton);
            this.individualScalingGroupBox.Controls.Add(this.eachColorRadioButton);
            resources.ApplyResources(this.individualScalingGroupBox, "individualScalingGroupBox");
            this.individualScalingGroupBox.Name = "individualScalingGroupBox";
            this.individualScalingGroupBox.TabStop = false;
            // 
            // eachLineRadioButton
            // 
            resources.ApplyResources(this.eachLineRadioButton, "eachLineRadioButton");
            this.eachLineRadioButton.Name = "eachLineRadioButton";
            this.eachLineRadioButton.TabStop = true;
            this.eachLineRadioButton.UseVisualStyleBackColor = true;
            this.eachLineRadioButton.CheckedChanged += new System.EventHandler(this.eachLineRadioButton_CheckedChanged);
            // 
            // eachTrellisPanelRadioButton
            // 
            resources.ApplyResources(this.eachTrellisPanelRadioButton, "eachTrellisPanelRadioButton");
            this.eachTrellisPanelRadioButton.Name = "eachTrellisPanelRadioButton";
            this.eachTrellisPanelRadioButton.TabStop = true;
            this.eachTrellisPanelRadioButton.UseVisualStyleBackColor = true;
            this.eachTrellisPanelRadioButton.CheckedChanged += new System.EventHandler(this.eachTrellisPanelRadioButton_CheckedChanged);
            // 
            // eachColorRadioButton
            // 
            resources.ApplyResources(this.eachColorRadioButton, "eachColorRadioButton");
            this.eachColorRadioButton.Name = "eachColorRadioButton";
            this.eachColorRadioButton.TabStop = true;
            this.eachColorRadioButton.UseVisualStyleBackColor = true;
            this.eachColorRadioButton.CheckedChanged += new System.EventHandler(this.eachColorRadioButton_CheckedChanged);
            // 
            // scaleSettingsGroupBox
            // 
            resources.ApplyResources(this.scaleSettingsGroupBox, "scaleSettingsGroupBox");
            this.scaleSettingsGroupBox.Controls.Add(this.individualReverseScaleCheckBox);
            this.scaleSettingsGroupBox.Controls.Add(this.individualLogScaleCheckBox);
            this.scaleSettingsGroupBox.Controls.Add(this.farYAxisRadioButton);
            this.scaleSettingsGroupBox.Controls.Add(this.nearYAxisRadioButton);
            this.scaleSettingsGroupBox.Controls.Add(this.positionLabel);
            this.scaleSettingsGroupBox.Controls.Add(this.scaleRangeButton);
            this.scaleSettingsGroupBox.Controls.Add(this.scaleSettingsComboBox);
            this.scaleSettingsGroupBox.Name = "scaleSettingsGroupBox";
            this.scaleSettingsGroupBox.TabStop = false;
            // 
            // individualReverseScaleCheckBox
            // 
            resources.ApplyResources(this.individualReverseScaleCheckBox, "individualReverseScaleCheckBox");
            this.individualReverseScaleCheckBox.Name = "individualReverseScaleCheckBox";
            this.individualReverseScaleCheckBox.UseVisualStyleBackColor = true;
            this.individualReverseScaleCheckBox.CheckedChanged += new System.EventHandler(this.individualReverseScaleCheckBox_CheckedChanged);
            // 
            // individualLogScaleCheckBox
            // 
            resources.ApplyResources(this.individualLogScaleCheckBox, "individualLogScaleCheckBox");
            this.individualLogScaleCheckBox.Name = "individualLogScaleCheckBox";
            this.individualLogScaleCheckBox.UseVisualStyleBackColor = true;
            this.individualLogScaleCheckBox.CheckedChanged += new System.EventHandler(this.individualLogScaleCheckBox_CheckedChanged);
            // 
            // farYAxisRadioButton
            // 
            resources.ApplyResources(this.farYAxisRadioButton, "farYAxisRadioButton");
            this.farYAxisRadioButton.Name = "farYAxisRadioButton";
            this.farYAxisRadioButton.TabStop = true;
            this.farYAxisRadioButton.UseVisualStyleBackColor = true;
            this.farYAxisRadioButton.CheckedChanged += new System.EventHandler(this.farYAxisRadioButton_CheckedChanged);
            // 
            // nearYAxisRadioButton
            // 
            resources.ApplyResources(this.nearYAxisRadioButton, "nearYAxisRadioButton");
            this.nearYAxisRadioButton.Name = "nearYAxisRadioButton";
            this.nearYAxisRadioButton.TabStop = true;
            this.nearYAxisRadioButton.UseVisualStyleBackColor = true;
            this.nearYAxisRadioButton.CheckedChanged += new System.EventHandler(this.nearYAxisRadioButton_CheckedChanged);
            // 
            // positionLabel
            // 
            resources.ApplyResources(this.positionLabel, "positionLabel");
            this.positionLabel.Name = "positionLabel";
            // 
            // scaleRangeButton
            // 
            resources.ApplyResources(this.scaleRangeButton, "scaleRangeButton");
            this.scaleRangeButton.Name = "scaleRangeButton";
            this.scaleRangeButton.UseVisualStyleBackColor = true;
            this.scaleRangeButton.Click += new System.EventHandler(this.scaleRangeButton_Click);
            // 
            // scaleSettingsComboBox
            // 
            resources.ApplyResources(this.scaleSettingsComboBox, "scaleSettingsComboBox");
            this.scaleSettingsComboBox.Name = "scaleSettingsComboBox";
            // 
            // errorProvider
            // 
            this.errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProvider.ContainerControl = this;
            // 
            // dualScalesRadioButton
            // 
            resources.ApplyResources(this.dualScalesRadioButton, "dualScalesRadioButton");
            this.dualScalesRadioButton.Name = "dualScalesRadioButton";
            this.dualScalesRadioButton.TabStop = true;
            this.dualScalesRadioButton.UseVisualStyleBackColor = true;
            this.dualScalesRadioButton.CheckedChanged += new System.EventHandler(this.dualScalesRadioButton_CheckedChanged);
            // 
            // YAxisPropertyPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.dualScalesRadioButton);
            this.Controls.Add(this.scaleSettingsGroupBox);
            this.Controls.Add(this.individualScalingGroupBox);
            this.Controls.Add(this.scaleLabelsGroupBox);
            this.Controls.Add(this.multipleScalesRadioButton);
            this.Controls.Add(this.singleScaleRadioButton);
            this.Controls.Add(this.zoomGroupBox);
            this.Controls.Add(this.scaleGroupBox);
            this.Controls.Add(this.settingsButton);
            this.Controls.Add(this.columnsLabel);
            this.Controls.Add(this.axisTrayControl);
            this.Name = "YAxisPropertyPage";
            this.scaleGroupBox.ResumeLayout(false);
            this.scaleGroupBox.PerformLayout();
            this.scaleLabelsGroupBox.ResumeLayout(false);
            this.zoomGroupBox.ResumeLayout(false);
            this.zoomGroupBox.PerformLayout();
            this.individualScalingGroupBox.ResumeLayout(false);
            this.individualScalingGroupBox.PerformLayout();
            this.scaleSettingsGroupBox.ResumeLayout(false);
            this.scaleSettingsGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
#pragma warning restore 1591
	}
}
