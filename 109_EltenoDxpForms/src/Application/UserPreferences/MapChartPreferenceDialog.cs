/*
 * Shows a MapChartPreferences object in checkboxes, radio buttons, combo boxes and numeric fields,
 * and writes their state back into it. The public constructor validates and stores the
 * preferences, initialises the default-layers child control, then fills every control through
 * UpdateUi. Serverless connectivity also disables geocoding autoload. Edits reach the preferences
 * only through Save, which runs from the Validated event, and Reset reloads the controls after the
 * preferences reset themselves. Coordinate systems are the exception: they are written directly
 * when the nested coordinate dialog returns OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Application.UserPreferences
{
	using LayerType = Elteno.Dxp.Application.UserPreferences.LayerType;
	/// <summary>
	/// Implements IPreferenceDialog through Reset and HelpTopicId; all reading and writing of
	/// settings goes through the preferences field.
	/// </summary>
	[SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "Correct disposal requires design changes")]
	[DesignTimeVisible(false)]
	[DoNotUseOutsideAssembly]
	internal class MapChartPreferenceDialog : UserControl, IPreferenceDialog
	{
		/// <summary>
		/// Shared by UpdateUi, Save, Reset and SelectProjectionsClick; assigned once in the public
		/// constructor and never replaced.
		/// </summary>
		readonly MapChartPreferences preferences;
		private IContainer components = null;
		/// <summary>
		/// Only builds the child controls; the public constructor chains here so every control
		/// exists before UpdateUi reads into them.
		/// </summary>
		private MapChartPreferenceDialog()
		{
			InitializeComponent();
		}

		public MapChartPreferenceDialog(MapChartPreferences preferences, ConnectivityService connectivityService) : this()
		{
			Robustness.ValidateArgumentNotNull("preferences", preferences);
			this.preferences = preferences;

			// Must come before UpdateUi, which sets Layers and
			// StandardTileLayerDefaultServiceBaseUri on this same control.
			defaultLayersControl.Init(preferences);
			UpdateUi();
			// With a null service, the options keep the values UpdateUi gave them.
			if(connectivityService != null)
			{
				// Runs after UpdateUi, so the forced unchecked state overrides the stored value,
				// and the next Save writes false to AutoloadGeocodingTables.
				if(connectivityService.Serverless)
				{
					defaultLayersControl.ServerLess = true;
					autoloadGeocodingTablesCheckBox.Checked = false;
					autoloadGeocodingTablesCheckBox.Enabled = false;
				}
			}				
		}

		/// <summary>
		/// Copies every preference into its control; called from the constructor and from Reset.
		/// </summary>
		private void UpdateUi()
		{
			autoZoomCheckBox.Checked = preferences.AutoZoom;
			showInteractionOverlayCheckBox.Checked = preferences.ShowInteractionOverlay;
			// FeatureLayer checks the box; any other layer type leaves it clear, and Save maps a
			// clear box back to MarkerLayer.
			useFeatureLayerAsDefaultLayerCheckBox.Checked = preferences.DefaultLayerType == LayerType.FeatureLayer;
			legendVisibleCheckBox.Checked = preferences.LegendVisible;
			showSearchAroundCheckBox.Checked = preferences.ShowSearchAround;
			showNavigationCheckBox.Checked = preferences.ShowNavigation;
			showInteractionModeCheckBox.Checked = preferences.ShowInteractionMode;
			showScaleCheckBox.Checked = preferences.ShowScale;
			showLayerHandlerCheckBox.Checked = preferences.ShowLayerHandler;
			showExtentLimit.Checked = preferences.ShowExtentLimit;
			preserveSharpEdges.Checked = preferences.PreserveSharpEdgesWhenUpscalingImages;
			autoloadGeocodingTablesCheckBox.Checked = preferences.AutoloadGeocodingTables;

			// A new default palette is built on each call, so the shape combo offers the standard
			// shapes before the stored FixedShape is selected.
			MarkerShapePalette palette = new MarkerShapePalette();
			palette.SetDefault();
			fixedShapeComboBox.Palette = palette;
			fixedShapeComboBox.MarkerShape = new MarkerShape(preferences.FixedShape);

			pieSectorValueCheckBox.Checked = preferences.PieSectorValueLabel;
			pieSectorCategoryCheckBox.Checked = preferences.PieSectorCategoryLabel;
			pieSectorPercentageCheckBox.Checked = preferences.PieSectorPercentageLabel;
			// NumericUpDown throws ArgumentOutOfRangeException for values outside its Minimum and
			// Maximum; the designer caps the decimals control at 6.
			pieThresholdControl.Value = preferences.PieSectorPercentageThreshold;
			pieDecimalsControl.Value = preferences.PieSectorPercentageDecimals;

			useSeparateColorForMarkedItems.Checked = preferences.UseSeparateColorForMarkedItems;

			defaultTitleTextBox.Text = preferences.DefaultTitle;
			defaultLayersControl.Layers = preferences.DefaultLayers;
			featureLayerFixedColorComboBox.Palette = Elteno.Dxp.Framework.Drawing.ColorPalette.PaletteColors;
			featureLayerFixedColorComboBox.Color	= preferences.FeatureLayerFixedColor;

			// Only UseDefaultWebMapService picks the default list URL. For example, with that flag
			// false and UseDefaultHttpsWebMapService true, the custom URL is passed to the layers
			// control.
			string serviceUrlToUse = preferences.UseDefaultWebMapService ? preferences.DefaultWebMapServiceListUrl : preferences.CustomWebMapServiceListUrl;
			defaultLayersControl.StandardTileLayerDefaultServiceBaseUri = serviceUrlToUse;

			UseDefaultWebMapServiceUrlRadioButton.Checked = preferences.UseDefaultWebMapService;
			UseDefaultHttpsWebMapServiceUrlRadioButton.Checked = preferences.UseDefaultHttpsWebMapService;
			// Custom counts as chosen when neither default flag is set; the URL box is enabled in
			// the same case.
			UseCustomWebMapServiceUrlRadioButton.Checked = ((!preferences.UseDefaultWebMapService) && (!preferences.UseDefaultHttpsWebMapService));
			// Always shows the stored custom URL, even while the box is disabled.
			DefaultWebMapServiceUrlTextBox.Text = preferences.CustomWebMapServiceListUrl;
			DefaultWebMapServiceUrlTextBox.Enabled = ((!preferences.UseDefaultWebMapService) && (!preferences.UseDefaultHttpsWebMapService));

			wmsUrlTextBox.Text = preferences.DefaultWmsUrl;

			UseMetricUnitsRadioButton.Checked = preferences.DistanceUnits == DistanceUnits.Metric;
			UseImperialUnitsRadioButton.Checked = preferences.DistanceUnits == DistanceUnits.Imperial;
			UseNauticalMilesRadioButton.Checked = preferences.DistanceUnits == DistanceUnits.NauticalMiles;
		}

		/// <summary>
		/// Reverses UpdateUi control by control; its only caller is OnValidated.
		/// </summary>
		private void Save()
		{
			preferences.AutoZoom = autoZoomCheckBox.Checked;
			preferences.ShowInteractionOverlay = showInteractionOverlayCheckBox.Checked;

			preferences.DefaultLayerType = useFeatureLayerAsDefaultLayerCheckBox.Checked ? LayerType.FeatureLayer : LayerType.MarkerLayer;
			preferences.LegendVisible = legendVisibleCheckBox.Checked;
			preferences.ShowSearchAround = showSearchAroundCheckBox.Checked;
			preferences.ShowNavigation = showNavigationCheckBox.Checked;
			preferences.ShowInteractionMode = showInteractionModeCheckBox.Checked;
			preferences.ShowScale = showScaleCheckBox.Checked;
			preferences.ShowLayerHandler = showLayerHandlerCheckBox.Checked;
			preferences.ShowExtentLimit = showExtentLimit.Checked;
			preferences.PreserveSharpEdgesWhenUpscalingImages = preserveSharpEdges.Checked;
			preferences.AutoloadGeocodingTables = autoloadGeocodingTablesCheckBox.Checked;
			// When no shape is selected, the stored FixedShape is kept.
			if (fixedShapeComboBox.MarkerShape != null)
			{
				preferences.FixedShape = fixedShapeComboBox.MarkerShape.MarkerType;
			}
			preferences.PieSectorValueLabel = pieSectorValueCheckBox.Checked;
			preferences.PieSectorCategoryLabel = pieSectorCategoryCheckBox.Checked;
			preferences.PieSectorPercentageLabel = pieSectorPercentageCheckBox.Checked;
			// Casting decimal to int truncates toward zero; a value of 5.7 would be stored as 5.
			preferences.PieSectorPercentageThreshold = (int)pieThresholdControl.Value;
			preferences.PieSectorPercentageDecimals = (int)pieDecimalsControl.Value;

			preferences.UseSeparateColorForMarkedItems = useSeparateColorForMarkedItems.Checked;

			preferences.DefaultTitle = defaultTitleTextBox.Text;
			preferences.DefaultLayers = defaultLayersControl.Layers;
			preferences.FeatureLayerFixedColor = featureLayerFixedColorComboBox.Color;
			// Stores both flags from their buttons, so custom is implied when both are false, as
			// UpdateUi reads it.
			preferences.UseDefaultWebMapService = UseDefaultWebMapServiceUrlRadioButton.Checked;
			preferences.UseDefaultHttpsWebMapService = UseDefaultHttpsWebMapServiceUrlRadioButton.Checked;
			preferences.CustomWebMapServiceListUrl = DefaultWebMapServiceUrlTextBox.Text;
			preferences.DefaultWmsUrl = wmsUrlTextBox.Text;

			// Metric wins if checked, then Imperial. Any other state, including no button checked,
			// stores NauticalMiles.
			preferences.DistanceUnits = UseMetricUnitsRadioButton.Checked ? DistanceUnits.Metric : UseImperialUnitsRadioButton.Checked ? DistanceUnits.Imperial : DistanceUnits.NauticalMiles;
		}

		/// <summary>
		/// Validated fires after the control validates successfully, for example when focus leaves
		/// it; until then, edits stay in the controls.
		/// </summary>
		private void OnValidated(object sender, EventArgs e)
		{
			Save();
		}

		/// <summary>
		/// Order matters: UpdateUi reads the preferences, so they must be reset first.
		/// </summary>
		public void Reset()
		{
			preferences.Reset();
			UpdateUi();
		}

		public string HelpTopicId
		{
			get
			{
				return "309011";
			}
		}

		/// <summary>
		/// Opens a modal coordinate-system dialog seeded from the current preferences. The results
		/// are read inside the using block, before disposal. They are written only on OK, so a
		/// cancelled dialog leaves the preferences untouched.
		/// </summary>
		private void SelectProjectionsClick(object sender, EventArgs e)
		{
			string[] ili;
			string dc, dcd;
			DialogResult res;
			using (var cspd = new CoordinateSystemPreferenceDialog(false, preferences.SelectedCoordinateSystems, preferences.SelectedDefaultDisplayCoordinateReferenceSystem, preferences.SelectedDefaultDataCoordinateReferenceSystem, "309035"))
			{
				cspd.ShowDialog(this);
				res = cspd.DialogResult;
				ili = cspd.SelectedCoordinateSystems;
				dc = cspd.SelectedDefaultDisplayCoordinateRefereneceSystem;
				dcd = cspd.SelectedDefaultDataCoordinateReferenceSystem;

			}
			if(res == DialogResult.OK)
			{
				preferences.SelectedCoordinateSystems = ili;
				preferences.SelectedDefaultDisplayCoordinateReferenceSystem = dc;
				preferences.SelectedDefaultDataCoordinateReferenceSystem = dcd;
			}
		}

		/// <summary>
		/// After the click the default button is checked. Tracing through: HTTPS becomes !true
		/// &amp;&amp; … = false, custom becomes false, and the URL box is disabled.
		/// </summary>
		private void UseDefaultWebMapServiceUrlRadioButtonClick(object sender, EventArgs e)
		{
			UseDefaultHttpsWebMapServiceUrlRadioButton.Checked = !UseDefaultWebMapServiceUrlRadioButton.Checked && !UseCustomWebMapServiceUrlRadioButton.Checked;
			UseCustomWebMapServiceUrlRadioButton.Checked = !UseDefaultWebMapServiceUrlRadioButton.Checked && !UseDefaultHttpsWebMapServiceUrlRadioButton.Checked;
			DefaultWebMapServiceUrlTextBox.Enabled = !UseDefaultWebMapServiceUrlRadioButton.Checked && !UseDefaultHttpsWebMapServiceUrlRadioButton.Checked;
		}

		/// <summary>
		/// Mirrors the default-button handler. With HTTPS checked, the plain default and custom
		/// buttons both resolve to false and the URL box is disabled.
		/// </summary>
		private void UseDefaultHttpsWebMapServiceUrlRadioButtonClick(object sender, EventArgs e)
		{
			UseDefaultWebMapServiceUrlRadioButton.Checked = !UseDefaultHttpsWebMapServiceUrlRadioButton.Checked && !UseCustomWebMapServiceUrlRadioButton.Checked;
			UseCustomWebMapServiceUrlRadioButton.Checked = !UseDefaultWebMapServiceUrlRadioButton.Checked && !UseDefaultHttpsWebMapServiceUrlRadioButton.Checked;
			DefaultWebMapServiceUrlTextBox.Enabled = !UseDefaultWebMapServiceUrlRadioButton.Checked && !UseDefaultHttpsWebMapServiceUrlRadioButton.Checked;
		}

		/// <summary>
		/// Choosing custom clears both default options and enables the URL box for editing.
		/// </summary>
		private void UseCustomWebMapServiceUrlRadioButtonClick(object sender, EventArgs e)
		{
			UseDefaultHttpsWebMapServiceUrlRadioButton.Checked = false;
			UseDefaultWebMapServiceUrlRadioButton.Checked = false;
			DefaultWebMapServiceUrlTextBox.Enabled = true;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			// Child components are disposed only on an explicit Dispose(true) call, not from
			// finalization.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Designer Code
		#pragma warning disable 1591

		/// <summary>
		/// Creates and lays out the child controls from resources and wires the click handlers and
		/// the Validated handler. The HTTPS button starts checked here, but UpdateUi overwrites
		/// that state.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MapChartPreferenceDialog));
			this.pieDecimalsControl = new System.Windows.Forms.NumericUpDown();
			this.label3 = new System.Windows.Forms.Label();
			this.pieThresholdControl = new System.Windows.Forms.NumericUpDown();
			this.label2 = new System.Windows.Forms.Label();
			this.pieSectorCategoryCheckBox = new System.Windows.Forms.CheckBox();
			this.pieSectorValueCheckBox = new System.Windows.Forms.CheckBox();
			this.pieSectorPercentageCheckBox = new System.Windows.Forms.CheckBox();
			this.defaultShapeLabel = new System.Windows.Forms.Label();
			this.legendVisibleCheckBox = new System.Windows.Forms.CheckBox();
			this.showNavigationCheckBox = new System.Windows.Forms.CheckBox();
			this.useSeparateColorForMarkedItems = new System.Windows.Forms.CheckBox();
			this.defaultTitleTextBox = new System.Windows.Forms.TextBox();
			this.defaultTitleLabel = new System.Windows.Forms.Label();
			this.showInteractionModeCheckBox = new System.Windows.Forms.CheckBox();
			this.showScaleCheckBox = new System.Windows.Forms.CheckBox();
			this.showLayerHandlerCheckBox = new System.Windows.Forms.CheckBox();
			this.DefaultWebMapServiceUrlTextBox = new System.Windows.Forms.TextBox();
			this.UseCustomWebMapServiceUrlRadioButton = new System.Windows.Forms.RadioButton();
			this.UseDefaultWebMapServiceUrlRadioButton = new System.Windows.Forms.RadioButton();
			this.featureLayerFixedColorLabel = new System.Windows.Forms.Label();
			this.autoZoomCheckBox = new System.Windows.Forms.CheckBox();
			this.useFeatureLayerAsDefaultLayerCheckBox = new System.Windows.Forms.CheckBox();
			this.wmsUrlTextBox = new System.Windows.Forms.TextBox();
			this.selectCoordinateSystemsButton = new System.Windows.Forms.Button();
			this.UseMetricUnitsRadioButton = new System.Windows.Forms.RadioButton();
			this.UseImperialUnitsRadioButton = new System.Windows.Forms.RadioButton();
			this.distanceUnitsPanel = new System.Windows.Forms.Panel();
			this.labelWithDivider3 = new LabelWithDivider();
			this.UseNauticalMilesRadioButton = new System.Windows.Forms.RadioButton();
			this.UseDefaultHttpsWebMapServiceUrlRadioButton = new System.Windows.Forms.RadioButton();
			this.showSearchAroundCheckBox = new System.Windows.Forms.CheckBox();
			this.autoloadGeocodingTablesCheckBox = new System.Windows.Forms.CheckBox();
			this.showExtentLimit = new CheckBox();
			this.showInteractionOverlayCheckBox = new System.Windows.Forms.CheckBox();
			this.preserveSharpEdges = new System.Windows.Forms.CheckBox();
			this.imageLayerDividerLabel = new LabelWithDivider();
			this.labelWithDivider4 = new LabelWithDivider();
			this.WmsLabelWithDivider = new LabelWithDivider();
			this.featureLayerFixedColorLabelWithDivider = new LabelWithDivider();
			this.featureLayerFixedColorComboBox = new Elteno.Dxp.Forms.Visuals.ColorComboBox();
			this.MapServiceUrlLabelWithDivider = new LabelWithDivider();
			this.defaultLayersControl = new MapChartDefaultLayersControl();
			this.labelWithDivider2 = new LabelWithDivider();
			this.labelWithDivider1 = new LabelWithDivider();
			this.pieLabelDivider = new LabelWithDivider();
			this.fixedShapeComboBox = new Elteno.Dxp.Forms.Visuals.ShapeComboBox();
			((System.ComponentModel.ISupportInitialize)(this.pieDecimalsControl)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pieThresholdControl)).BeginInit();
			this.distanceUnitsPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// pieDecimalsControl
			// 
			resources.ApplyResources(this.pieDecimalsControl, "pieDecimalsControl");
			this.pieDecimalsControl.Maximum = new decimal(new int[] {
            6,
            0,
            0,
            0});
			this.pieDecimalsControl.Name = "pieDecimalsControl";
			this.pieDecimalsControl.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// pieThresholdControl
			// 
			resources.ApplyResources(this.pieThresholdControl, "pieThresholdControl");
			this.pieThresholdControl.Name = "pieThresholdControl";
			this.pieThresholdControl.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// pieSectorCategoryCheckBox
			// 
			resources.ApplyResources(this.pieSectorCategoryCheckBox, "pieSectorCategoryCheckBox");
			this.pieSectorCategoryCheckBox.Name = "pieSectorCategoryCheckBox";
			this.pieSectorCategoryCheckBox.UseVisualStyleBackColor = true;
			// 
			// pieSectorValueCheckBox
			// 
			resources.ApplyResources(this.pieSectorValueCheckBox, "pieSectorValueCheckBox");
			this.pieSectorValueCheckBox.Name = "pieSectorValueCheckBox";
			this.pieSectorValueCheckBox.UseVisualStyleBackColor = true;
			// 
			// pieSectorPercentageCheckBox
			// 
			resources.ApplyResources(this.pieSectorPercentageCheckBox, "pieSectorPercentageCheckBox");
			this.pieSectorPercentageCheckBox.Name = "pieSectorPercentageCheckBox";
			this.pieSectorPercentageCheckBox.UseVisualStyleBackColor = true;
			// 
			// defaultShapeLabel
			// 
			resources.ApplyResources(this.defaultShapeLabel, "defaultShapeLabel");
			this.defaultShapeLabel.Name = "defaultShapeLabel";
			// 
			// legendVisibleCheckBox
			// 
			resources.ApplyResources(this.legendVisibleCheckBox, "legendVisibleCheckBox");
			this.legendVisibleCheckBox.Name = "legendVisibleCheckBox";
			this.legendVisibleCheckBox.UseVisualStyleBackColor = true;
			// 
			// showNavigationCheckBox
			// 
			resources.ApplyResources(this.showNavigationCheckBox, "showNavigationCheckBox");
			this.showNavigationCheckBox.Name = "showNavigationCheckBox";
			this.showNavigationCheckBox.UseVisualStyleBackColor = true;
			// 
			// useSeparateColorForMarkedItems
			// 
			resources.ApplyResources(this.useSeparateColorForMarkedItems, "useSeparateColorForMarkedItems");
			this.useSeparateColorForMarkedItems.Name = "useSeparateColorForMarkedItems";
			this.useSeparateColorForMarkedItems.UseVisualStyleBackColor = true;
			// 
			// defaultTitleTextBox
			// 
			resources.ApplyResources(this.defaultTitleTextBox, "defaultTitleTextBox");
			this.defaultTitleTextBox.Name = "defaultTitleTextBox";
			// 
			// defaultTitleLabel
			// 
			resources.ApplyResources(this.defaultTitleLabel, "defaultTitleLabel");
			this.defaultTitleLabel.Name = "defaultTitleLabel";
			// 
			// showInteractionModeCheckBox
			// 
			resources.ApplyResources(this.showInteractionModeCheckBox, "showInteractionModeCheckBox");
			this.showInteractionModeCheckBox.Name = "showInteractionModeCheckBox";
			this.showInteractionModeCheckBox.UseVisualStyleBackColor = true;
			// 
			// showScaleCheckBox
			// 
			resources.ApplyResources(this.showScaleCheckBox, "showScaleCheckBox");
			this.showScaleCheckBox.Name = "showScaleCheckBox";
			this.showScaleCheckBox.UseVisualStyleBackColor = true;
			// 
			// showLayerHandlerCheckBox
			// 
			resources.ApplyResources(this.showLayerHandlerCheckBox, "showLayerHandlerCheckBox");
			this.showLayerHandlerCheckBox.Name = "showLayerHandlerCheckBox";
			this.showLayerHandlerCheckBox.UseVisualStyleBackColor = true;
			// 
			// DefaultWebMapServiceUrlTextBox
			// 
			resources.ApplyResources(this.DefaultWebMapServiceUrlTextBox, "DefaultWebMapServiceUrlTextBox");
			this.DefaultWebMapServiceUrlTextBox.Name = "DefaultWebMapServiceUrlTextBox";
			// 
			// UseCustomWebMapServiceUrlRadioButton
			// 
			resources.ApplyResources(this.UseCustomWebMapServiceUrlRadioButton, "UseCustomWebMapServiceUrlRadioButton");
			this.UseCustomWebMapServiceUrlRadioButton.Name = "UseCustomWebMapServiceUrlRadioButton";
			this.UseCustomWebMapServiceUrlRadioButton.UseVisualStyleBackColor = true;
			this.UseCustomWebMapServiceUrlRadioButton.Click += new System.EventHandler(this.UseCustomWebMapServiceUrlRadioButtonClick);
			// 
			// UseDefaultWebMapServiceUrlRadioButton
			// 
			resources.ApplyResources(this.UseDefaultWebMapServiceUrlRadioButton, "UseDefaultWebMapServiceUrlRadioButton");
			this.UseDefaultWebMapServiceUrlRadioButton.Name = "UseDefaultWebMapServiceUrlRadioButton";
			this.UseDefaultWebMapServiceUrlRadioButton.UseVisualStyleBackColor = true;
			this.UseDefaultWebMapServiceUrlRadioButton.Click += new System.EventHandler(this.UseDefaultWebMapServiceUrlRadioButtonClick);
			// 
			// featureLayerFixedColorLabel
			// 
			resources.ApplyResources(this.featureLayerFixedColorLabel, "featureLayerFixedColorLabel");
			this.featureLayerFixedColorLabel.Name = "featureLayerFixedColorLabel";
			// 
			// autoZoomCheckBox
			// 
			resources.ApplyResources(this.autoZoomCheckBox, "autoZoomCheckBox");
			this.autoZoomCheckBox.Name = "autoZoomCheckBox";
			this.autoZoomCheckBox.UseVisualStyleBackColor = true;
			// 
			// useFeatureLayerAsDefaultLayerCheckBox
			// 
			resources.ApplyResources(this.useFeatureLayerAsDefaultLayerCheckBox, "useFeatureLayerAsDefaultLayerCheckBox");
			this.useFeatureLayerAsDefaultLayerCheckBox.Name = "useFeatureLayerAsDefaultLayerCheckBox";
			this.useFeatureLayerAsDefaultLayerCheckBox.UseVisualStyleBackColor = true;
			// 
			// wmsUrlTextBox
			// 
			resources.ApplyResources(this.wmsUrlTextBox, "wmsUrlTextBox");
			this.wmsUrlTextBox.Name = "wmsUrlTextBox";
			this.wmsUrlTextBox.ReadOnly = true;
			// 
			// selectCoordinateSystemsButton
			// 
			resources.ApplyResources(this.selectCoordinateSystemsButton, "selectCoordinateSystemsButton");
			this.selectCoordinateSystemsButton.Name = "selectCoordinateSystemsButton";
			this.selectCoordinateSystemsButton.UseVisualStyleBackColor = true;
			this.selectCoordinateSystemsButton.Click += new System.EventHandler(this.SelectProjectionsClick);
			// 
			// UseMetricUnitsRadioButton
			// 
			resources.ApplyResources(this.UseMetricUnitsRadioButton, "UseMetricUnitsRadioButton");
			this.UseMetricUnitsRadioButton.Name = "UseMetricUnitsRadioButton";
			this.UseMetricUnitsRadioButton.UseVisualStyleBackColor = true;
			// 
			// UseImperialUnitsRadioButton
			// 
			resources.ApplyResources(this.UseImperialUnitsRadioButton, "UseImperialUnitsRadioButton");
			this.UseImperialUnitsRadioButton.Name = "UseImperialUnitsRadioButton";
			this.UseImperialUnitsRadioButton.UseVisualStyleBackColor = true;
			// 
			// distanceUnitsPanel
			// 
			resources.ApplyResources(this.distanceUnitsPanel, "distanceUnitsPanel");
			this.distanceUnitsPanel.Controls.Add(this.labelWithDivider3);
			this.distanceUnitsPanel.Controls.Add(this.UseMetricUnitsRadioButton);
			this.distanceUnitsPanel.Controls.Add(this.UseNauticalMilesRadioButton);
			this.distanceUnitsPanel.Controls.Add(this.UseImperialUnitsRadioButton);
			this.distanceUnitsPanel.Name = "distanceUnitsPanel";
			// 
			// labelWithDivider3
			// 
			resources.ApplyResources(this.labelWithDivider3, "labelWithDivider3");
			this.labelWithDivider3.Name = "labelWithDivider3";
			// 
			// UseNauticalMilesRadioButton
			// 
			resources.ApplyResources(this.UseNauticalMilesRadioButton, "UseNauticalMilesRadioButton");
			this.UseNauticalMilesRadioButton.Name = "UseNauticalMilesRadioButton";
			this.UseNauticalMilesRadioButton.UseVisualStyleBackColor = true;
			// 
			// UseDefaultHttpsWebMapServiceUrlRadioButton
			// 
			resources.ApplyResources(this.UseDefaultHttpsWebMapServiceUrlRadioButton, "UseDefaultHttpsWebMapServiceUrlRadioButton");
			this.UseDefaultHttpsWebMapServiceUrlRadioButton.Checked = true;
			this.UseDefaultHttpsWebMapServiceUrlRadioButton.Name = "UseDefaultHttpsWebMapServiceUrlRadioButton";
			this.UseDefaultHttpsWebMapServiceUrlRadioButton.TabStop = true;
			this.UseDefaultHttpsWebMapServiceUrlRadioButton.UseVisualStyleBackColor = true;
			this.UseDefaultHttpsWebMapServiceUrlRadioButton.Click += new System.EventHandler(this.UseDefaultHttpsWebMapServiceUrlRadioButtonClick);
			// 
			// showSearchAroundCheckBox
			// 
			resources.ApplyResources(this.showSearchAroundCheckBox, "showSearchAroundCheckBox");
			this.showSearchAroundCheckBox.Name = "showSearchAroundCheckBox";
			this.showSearchAroundCheckBox.UseVisualStyleBackColor = true;
			// 
			// autoloadGeocodingTablesCheckBox
			// 
			resources.ApplyResources(this.autoloadGeocodingTablesCheckBox, "autoloadGeocodingTablesCheckBox");
			this.autoloadGeocodingTablesCheckBox.Name = "autoloadGeocodingTablesCheckBox";
			this.autoloadGeocodingTablesCheckBox.UseVisualStyleBackColor = true;
			// 
			// showExtentLimit
			// 
			resources.ApplyResources(this.showExtentLimit, "showExtentLimit");
			this.showExtentLimit.Name = "showExtentLimit";
			this.showExtentLimit.UseVisualStyleBackColor = true;
			// 
			// showInteractionOverlayCheckBox
			// 
			resources.ApplyResources(this.showInteractionOverlayCheckBox, "showInteractionOverlayCheckBox");
			this.showInteractionOverlayCheckBox.Name = "showInteractionOverlayCheckBox";
			this.showInteractionOverlayCheckBox.UseVisualStyleBackColor = true;
			// 
			// preserveSharpEdges
			// 
			resources.ApplyResources(this.preserveSharpEdges, "preserveSharpEdges");
			this.preserveSharpEdges.Name = "preserveSharpEdges";
			this.preserveSharpEdges.UseVisualStyleBackColor = true;
			// 
			// imageLayerDividerLabel
			// 
			resources.ApplyResources(this.imageLayerDividerLabel, "imageLayerDividerLabel");
			this.imageLayerDividerLabel.Name = "imageLayerDividerLabel";
			// 
			// labelWithDivider4
			// 
			resources.ApplyResources(this.labelWithDivider4, "labelWithDivider4");
			this.labelWithDivider4.Name = "labelWithDivider4";
			// 
			// WmsLabelWithDivider
			// 
			resources.ApplyResources(this.WmsLabelWithDivider, "WmsLabelWithDivider");
			this.WmsLabelWithDivider.Name = "WmsLabelWithDivider";
			// 
			// featureLayerFixedColorLabelWithDivider
			// 
			resources.ApplyResources(this.featureLayerFixedColorLabelWithDivider, "featureLayerFixedColorLabelWithDivider");
			this.featureLayerFixedColorLabelWithDivider.Name = "featureLayerFixedColorLabelWithDivider";
			// 
			// featureLayerFixedColorComboBox
			// 
			this.featureLayerFixedColorComboBox.Color = global::System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
			this.featureLayerFixedColorComboBox.ColorInfo = ((global::System.Nullable<Elteno.Dxp.Framework.Styles.ColorInfo>)(resources.GetObject("featureLayerFixedColorComboBox.ColorInfo")));
			this.featureLayerFixedColorComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.featureLayerFixedColorComboBox.DropDownHeight = 1;
			this.featureLayerFixedColorComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.featureLayerFixedColorComboBox.DropDownWidth = 1;
			this.featureLayerFixedColorComboBox.FormattingEnabled = true;
			resources.ApplyResources(this.featureLayerFixedColorComboBox, "featureLayerFixedColorComboBox");
			this.featureLayerFixedColorComboBox.Items.AddRange(new object[] {
            resources.GetString("featureLayerFixedColorComboBox.Items"),
            resources.GetString("featureLayerFixedColorComboBox.Items1"),
            resources.GetString("featureLayerFixedColorComboBox.Items2"),
            resources.GetString("featureLayerFixedColorComboBox.Items3"),
            resources.GetString("featureLayerFixedColorComboBox.Items4"),
            resources.GetString("featureLayerFixedColorComboBox.Items5"),
            resources.GetString("featureLayerFixedColorComboBox.Items6"),
            resources.GetString("featureLayerFixedColorComboBox.Items7"),
            resources.GetString("featureLayerFixedColorComboBox.Items8"),
            resources.GetString("featureLayerFixedColorComboBox.Items9"),
            resources.GetString("featureLayerFixedColorComboBox.Items10"),
            resources.GetString("featureLayerFixedColorComboBox.Items11")});
			this.featureLayerFixedColorComboBox.Name = "featureLayerFixedColorComboBox";
			this.featureLayerFixedColorComboBox.ShowResetButton = false;
			// 
			// MapServiceUrlLabelWithDivider
			// 
			resources.ApplyResources(this.MapServiceUrlLabelWithDivider, "MapServiceUrlLabelWithDivider");
			this.MapServiceUrlLabelWithDivider.Name = "MapServiceUrlLabelWithDivider";
			// 
			// defaultLayersControl
			// 
			resources.ApplyResources(this.defaultLayersControl, "defaultLayersControl");
			this.defaultLayersControl.Name = "defaultLayersControl";
			this.defaultLayersControl.ServerLess = false;
			this.defaultLayersControl.StandardTileLayerDefaultServiceBaseUri = null;
			// 
			// labelWithDivider2
			// 
			resources.ApplyResources(this.labelWithDivider2, "labelWithDivider2");
			this.labelWithDivider2.Name = "labelWithDivider2";
			// 
			// labelWithDivider1
			// 
			resources.ApplyResources(this.labelWithDivider1, "labelWithDivider1");
			this.labelWithDivider1.Name = "labelWithDivider1";
			// 
			// pieLabelDivider
			// 
			resources.ApplyResources(this.pieLabelDivider, "pieLabelDivider");
			this.pieLabelDivider.Name = "pieLabelDivider";
			// 
			// fixedShapeComboBox
			// 
			this.fixedShapeComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.fixedShapeComboBox.DropDownHeight = 1;
			this.fixedShapeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.fixedShapeComboBox.DropDownWidth = 1;
			this.fixedShapeComboBox.FormattingEnabled = true;
			resources.ApplyResources(this.fixedShapeComboBox, "fixedShapeComboBox");
			this.fixedShapeComboBox.Name = "fixedShapeComboBox";
			// 
			// MapChartPreferenceDialog
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.imageLayerDividerLabel);
			this.Controls.Add(this.preserveSharpEdges);
			this.Controls.Add(this.showExtentLimit);
			this.Controls.Add(this.labelWithDivider4);
			this.Controls.Add(this.autoloadGeocodingTablesCheckBox);
			this.Controls.Add(this.UseDefaultHttpsWebMapServiceUrlRadioButton);
			this.Controls.Add(this.selectCoordinateSystemsButton);
			this.Controls.Add(this.wmsUrlTextBox);
			this.Controls.Add(this.WmsLabelWithDivider);
			this.Controls.Add(this.useFeatureLayerAsDefaultLayerCheckBox);
			this.Controls.Add(this.showInteractionOverlayCheckBox);
			this.Controls.Add(this.autoZoomCheckBox);
			this.Controls.Add(this.featureLayerFixedColorLabelWithDivider);
			this.Controls.Add(this.featureLayerFixedColorComboBox);
			this.Controls.Add(this.featureLayerFixedColorLabel);
			this.Controls.Add(this.MapServiceUrlLabelWithDivider);
			this.Controls.Add(this.DefaultWebMapServiceUrlTextBox);
			this.Controls.Add(this.UseCustomWebMapServiceUrlRadioButton);
			this.Controls.Add(this.UseDefaultWebMapServiceUrlRadioButton);
			this.Controls.Add(this.defaultLayersControl);
			this.Controls.Add(this.labelWithDivider2);
			this.Controls.Add(this.labelWithDivider1);
			this.Controls.Add(this.showLayerHandlerCheckBox);
			this.Controls.Add(this.showScaleCheckBox);
			this.Controls.Add(this.showInteractionModeCheckBox);
			this.Controls.Add(this.defaultTitleTextBox);
			this.Controls.Add(this.defaultTitleLabel);
			this.Controls.Add(this.useSeparateColorForMarkedItems);
			this.Controls.Add(this.showNavigationCheckBox);
			this.Controls.Add(this.showSearchAroundCheckBox);
			this.Controls.Add(this.legendVisibleCheckBox);
			this.Controls.Add(this.pieLabelDivider);
			this.Controls.Add(this.pieDecimalsControl);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.pieThresholdControl);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.pieSectorCategoryCheckBox);
			this.Controls.Add(this.pieSectorValueCheckBox);
			this.Controls.Add(this.pieSectorPercentageCheckBox);
			this.Controls.Add(this.fixedShapeComboBox);
			this.Controls.Add(this.defaultShapeLabel);
			this.Controls.Add(this.distanceUnitsPanel);
			this.Name = "MapChartPreferenceDialog";
			this.Validated += new System.EventHandler(this.OnValidated);
			((System.ComponentModel.ISupportInitialize)(this.pieDecimalsControl)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pieThresholdControl)).EndInit();
			this.distanceUnitsPanel.ResumeLayout(false);
			this.distanceUnitsPanel.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#pragma warning restore 1591
		#endregion

		/// <summary>
		/// The distance-unit buttons share distanceUnitsPanel, apart from the map-service buttons
		/// placed directly on this control, so picking a unit does not clear a service choice.
		/// </summary>
		private LabelWithDivider pieLabelDivider;
		private NumericUpDown pieDecimalsControl;
		private Label label3;
		private NumericUpDown pieThresholdControl;
		private Label label2;
		private CheckBox pieSectorCategoryCheckBox;
		private CheckBox pieSectorValueCheckBox;
		private CheckBox pieSectorPercentageCheckBox;
		private ShapeComboBox fixedShapeComboBox;
		private Label defaultShapeLabel;
		private CheckBox legendVisibleCheckBox;
		private CheckBox showNavigationCheckBox;
		private CheckBox useSeparateColorForMarkedItems;
		private TextBox defaultTitleTextBox;
		private Label defaultTitleLabel;
		private CheckBox showInteractionModeCheckBox;
		private CheckBox showScaleCheckBox;
		private CheckBox showLayerHandlerCheckBox;
		private LabelWithDivider labelWithDivider1;
		private LabelWithDivider labelWithDivider2;
		private MapChartDefaultLayersControl defaultLayersControl;
		private TextBox DefaultWebMapServiceUrlTextBox;
		private RadioButton UseCustomWebMapServiceUrlRadioButton;
		private RadioButton UseDefaultWebMapServiceUrlRadioButton;
		private LabelWithDivider MapServiceUrlLabelWithDivider;
		private LabelWithDivider featureLayerFixedColorLabelWithDivider;
		private ColorComboBox featureLayerFixedColorComboBox;
		private Label featureLayerFixedColorLabel;
		private CheckBox autoZoomCheckBox;
		private CheckBox useFeatureLayerAsDefaultLayerCheckBox;
		private LabelWithDivider WmsLabelWithDivider;
		/// <summary>
		/// Read-only in the designer, so Save writes back the same DefaultWmsUrl that UpdateUi
		/// loaded.
		/// </summary>
		private TextBox wmsUrlTextBox;
		private Button selectCoordinateSystemsButton;
		private RadioButton UseMetricUnitsRadioButton;
		private RadioButton UseImperialUnitsRadioButton;
		private Panel distanceUnitsPanel;
		private RadioButton UseDefaultHttpsWebMapServiceUrlRadioButton;
		private RadioButton UseNauticalMilesRadioButton;
		private CheckBox showSearchAroundCheckBox;
		private CheckBox autoloadGeocodingTablesCheckBox;
		private LabelWithDivider labelWithDivider4;
		private CheckBox showExtentLimit;
		private CheckBox showInteractionOverlayCheckBox;
		private CheckBox preserveSharpEdges;
		private LabelWithDivider labelWithDivider3;
		private LabelWithDivider imageLayerDividerLabel;
	}
}
