/*
 * Edits a map chart's display toggles, its coordinate reference system and its x/y scale factors.
 * A property trigger, together with a sub-tree trigger on the layer collection's Items, calls
 * UpdateControls. OnUpdateControls copies the plot's values into the check boxes and text boxes
 * and rebuilds the CRS combo box. Toggle handlers write straight back unless IsUpdating is set. A
 * CRS choice, from the combo box or from a dialog, goes through ProjectionService.SetProjection.
 * Edits to the scale text are parsed with the current culture, flagged through an ErrorProvider
 * when invalid, and applied in a single transaction. Resizing the page rebuilds the combo box,
 * because its display names are shortened to fit its width.
 */
namespace Elteno.Dxp.Forms.Visuals.Plots {
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Globalization;
	using System.Windows.Forms;
	using Elteno.Dxp.Application.Visuals;
	using Elteno.Dxp.Application.Visuals.Maps;
	using Elteno.Dxp.Framework.ApplicationModel;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Forms.Properties;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using MapChart = Elteno.Dxp.Application.Visuals.Maps.MapChart;
	using MapChartLayerCollection = Elteno.Dxp.Application.Visuals.Maps.MapChartLayerCollection;

	/// <summary>
	/// A property page for <see cref="MapChart"/> to adjust appearance.
	/// </summary>
	[DesignTimeVisible(false)]
	[DoNotUseOutsideAssembly]
	internal class MapChartAppearancePropertyPage : PropertyPage {
		/// <summary>
		/// The map chart this page reads and edits; fixed for the page's lifetime.
		/// </summary>
		private readonly MapChart plot;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.CheckBox showNavigationCheckBox;
		private System.Windows.Forms.CheckBox showScaleCheckBox;
		private System.Windows.Forms.CheckBox autoZoomCheckBox;
		private System.Windows.Forms.CheckBox showLayerHandlerCheckBox;
		private System.Windows.Forms.CheckBox showInteractionModeCheckBox;
		private System.Windows.Forms.ComboBox crsComboBox;
		private System.Windows.Forms.Label crsLabel;
		private System.Windows.Forms.TextBox yTextBox;
		private System.Windows.Forms.Label yLabel;
		private System.Windows.Forms.Label yRatioLabel;
		private System.Windows.Forms.Label xRatioLabel;
		private System.Windows.Forms.Label xLabel;
		private System.Windows.Forms.TextBox xTextBox;
		private System.Windows.Forms.GroupBox ratioSettingsGroupBox;
		private System.Windows.Forms.Panel imagePanel;
		/// <summary>
		/// Shows an icon beside whichever scale text box does not hold a number; RatioTextChanged
		/// clears it on every edit.
		/// </summary>
		private System.Windows.Forms.ErrorProvider ratioErrorProvider;
		private System.Windows.Forms.Button otherCrsButton;
		private System.Windows.Forms.CheckBox showDatumShiftWarningsCheckBox;
		private System.Windows.Forms.CheckBox showSearchAroundCheckBox;
		private System.Windows.Forms.CheckBox showGeocodingWarnings;
		private System.Windows.Forms.CheckBox showInteractionOverlayCheckBox;

		/// <summary>
		/// Empty constructor for designer
		/// </summary>
		private MapChartAppearancePropertyPage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MapChartAppearancePropertyPage"/> class.
		/// </summary>
		/// <param name="plot">The plot.</param>
		/// <param name="topicId">The help topic id.</param>
		public MapChartAppearancePropertyPage(MapChart plot, string topicId) : base(topicId) {
			Robustness.ValidateArgumentNotNull("plot", plot);
			this.plot = plot;

			InitializeComponent();
			// Besides the listed map properties, changes to UseSeparateColorForMarkedItems and to
			// the layer collection's Items also refresh the page.
			EventManager.AddEventHandler(new ExternalEventHandler(UpdateControls),
				Trigger.CreatePropertyTrigger(plot, MapChart.PropertyNames.AutoZoom,
				    MapChart.PropertyNames.ShowSearchField,
					MapChart.PropertyNames.ShowNavigationControls,
					MapChart.PropertyNames.ShowLayerHandler,
					MapChart.PropertyNames.ShowScale,
					MapChart.PropertyNames.ShowInteractionMode,
					MapChart.PropertyNames.Projection,
					MapChart.PropertyNames.ShowDatumShiftWarnings,
                    MapChart.PropertyNames.ShowGeocodingWarnings,
				    MapChart.PropertyNames.ShowInteractionOverlay,
					Visualization.PropertyNames.UseSeparateColorForMarkedItems),
				    Trigger.CreateSubTreeTrigger(plot, typeof(MapChartLayerCollection), MapChartLayerCollection.PropertyNames.Items));

			// Fills the controls once with the plot's current state.
			UpdateControls();
		}

		#region PropertyPage Members

		/// <summary>
		/// Updates all controls on the page.
		/// </summary>
		protected override void OnUpdateControls() {
			base.OnUpdateControls();

			autoZoomCheckBox.Checked = plot.AutoZoom;
			
			showNavigationCheckBox.Checked = plot.ShowNavigationControls;
			showLayerHandlerCheckBox.Checked = plot.ShowLayerHandler;
			showSearchAroundCheckBox.Checked = plot.ShowSearchField;
			showScaleCheckBox.Checked = plot.ShowScale; 
			showInteractionModeCheckBox.Checked = plot.ShowInteractionMode;
			showDatumShiftWarningsCheckBox.Checked = plot.ShowDatumShiftWarnings;
			showGeocodingWarnings.Checked = plot.ShowGeocodingWarnings;
			showInteractionOverlayCheckBox.Checked = plot.ShowInteractionOverlay;
						
			// Rebuilds the list and reselects the plot's current projection.
			UpdateCrsComboBox();

			// Scales are formatted in the current culture, the same culture RatioTextChanged
			// parses with, so the shown text parses back to the same value.
			xTextBox.Text = plot.Transform.XScale.ToString(CultureInfo.CurrentCulture);
			yTextBox.Text = plot.Transform.YScale.ToString(CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Releases unmanaged resources and performs other cleanup operations before the <see cref="T:System.Windows.Forms.Control"/> is reclaimed by garbage collection.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			} 
			base.Dispose(disposing);
		}
		#endregion PropertyPage Members
		#region Private mehtods

		/// <summary>
		/// Refills the combo box from SavedProjections, adding a copy of each item whose display
		/// name is shortened to fit the box; BeginUpdate/EndUpdate suppress redrawing while the
		/// list is rebuilt.
		/// </summary>
		private void UpdateCrsComboBox() {
			crsComboBox.BeginUpdate();
			crsComboBox.Items.Clear();

			foreach (ProjectionItem item in plot.SavedProjections) {
				// Estimates how many characters fit from the average pixel width per character:
				// with a 200 px box, a 17 px arrow and a 40-character name measuring 244 px, 183 *
				// 40 / 244 gives 30 characters in integer division.
				int maxLength = (crsComboBox.Width - SystemInformation.HorizontalScrollBarArrowWidth) * item.DisplayName.Length / TextRenderer.MeasureText(item.DisplayName, crsComboBox.Font).Width;
				// The copy keeps the identifier and Proj4 text and changes only the display name,
				// so selections are later matched with IsEqualTo.
				crsComboBox.Items.Add(new ProjectionItem(item.Identifier, Strings.EnforceMaxLength(item.DisplayName, maxLength, true, true), item.Proj4));
				if (item.IsEqualTo(plot.Projection)) {
					// The SavedProjections index equals the combo index because items are added in
					// the same order.
					crsComboBox.SelectedIndex = plot.SavedProjections.IndexOf(item);
				}
			}
			crsComboBox.EndUpdate();
		}

		#endregion Private mehtods

		#region Event handlers

		private void OnShowSearchAroundCheckBoxCheckedChanged(object sender, EventArgs e) 
		{
			if (IsUpdating) 
			{
				return;
			}
			// Unlike the CRS and scale handlers, the toggle handlers assign without comparing
			// first.
			plot.ShowSearchField = showSearchAroundCheckBox.Checked;
		}

		private void OnShowNavigationCheckBoxCheckedChanged(object sender, EventArgs e) {
			if (IsUpdating) {
				return;
			}
			plot.ShowNavigationControls = showNavigationCheckBox.Checked;
		}

		private void OnShowScaleCheckBoxCheckedChanged(object sender, EventArgs e) {
			if (IsUpdating) {
				return;
			}
			plot.ShowScale = showScaleCheckBox.Checked;
		}

		private void OnAutoZoomCheckBoxCheckedChanged(object sender, EventArgs e) {
			if (IsUpdating) {
				return;
			}
			plot.AutoZoom = autoZoomCheckBox.Checked;
		}

		private void OnShowLayerHandlerCheckBoxCheckedChanged(object sender, EventArgs e) {
			if (IsUpdating) {
				return;
			}
			plot.ShowLayerHandler = showLayerHandlerCheckBox.Checked;
		}

		private void OnShowInteractionModeCheckBoxCheckedChanged(object sender, EventArgs e) {
			if (IsUpdating) {
				return;
			}
			plot.ShowInteractionMode = showInteractionModeCheckBox.Checked;
		}

		private void CrsComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			if (IsUpdating) {
				return;
			}
			
			ProjectionItem item = crsComboBox.SelectedItem as ProjectionItem;
			// Returns when the selection already matches the plot, for example when a rebuild on
			// resize reselects the current projection.
			if (item != null && item.IsEqualTo(plot.Projection)) {
				return;
			}

			ProjectionService.SetProjection(plot, item);
		}

		private void RatioTextChanged(object sender, EventArgs e) {
			if (IsUpdating) {
				return;
			}

			double xScale;
			double yScale;
			// Clearing first removes the icon from a field that has been corrected since the last
			// edit.
			ratioErrorProvider.Clear();
			// NumberStyles.Number accepts a sign, decimal point and group separators but no
			// exponent; under a culture that uses a comma for decimals, "1,5" parses to 1.5.
			bool xValid = double.TryParse(xTextBox.Text, NumberStyles.Number, CultureInfo.CurrentCulture, out xScale);
			if (!xValid)
			{
				ratioErrorProvider.SetError(xTextBox, Resources.PleaseEnterANumber);
				// A negative padding of 17 pixels draws the icon over the right end of the text
				// box instead of beside it.
				ratioErrorProvider.SetIconPadding(xTextBox, -17);
			}
			bool yValid = double.TryParse(yTextBox.Text, NumberStyles.Number, CultureInfo.CurrentCulture, out yScale);
			if (!yValid)
			{
				ratioErrorProvider.SetError(yTextBox, Resources.PleaseEnterANumber);
				ratioErrorProvider.SetIconPadding(yTextBox, -17);
			}

			// Both values have already been parsed, so the non-short-circuit & only requires both
			// to be valid; a single bad field blocks the update.
			if (xValid & yValid)
			{
				// The new transform and the view-extent reset run in one transaction, so they are
				// applied together.
				plot.Transactions.ExecuteTransaction(
					delegate() {
						plot.Transform = MapChartTransform.FromScales(xScale, yScale);
						plot.ResetViewExtent();
						return;
					}
				);
			}
		}

		/// <summary>
		/// Not guarded by IsUpdating, since a button click only comes from the user; the chosen
		/// system is applied only when the dialog returns OK.
		/// </summary>
		private void OtherCrsButtonClick(object sender, EventArgs e) {
			// Show the coordinate system dialog for the plot.
			ICrsProvider crsProvider = plot.Context.GetService<ViewRegistry>().CreateView<ICrsProvider>(plot);
			crsProvider.ShowDialog();
			if (crsProvider.DialogResult != DialogResult.OK) {
				return;
			}

			// Set the selected CRS
			ProjectionService.SetProjection(plot, crsProvider.SelectedCoordinateSystem);
		}

		private void ShowDatumShiftWarningsCheckBoxCheckedChanged(object sender, EventArgs e) {
			if (IsUpdating) {
				return;
			}
			plot.ShowDatumShiftWarnings = showDatumShiftWarningsCheckBox.Checked;
		}

		/// <summary>
		/// The shortened display names depend on the combo box's width, so a resize rebuilds the
		/// list.
		/// </summary>
		private void MapChartAppearancePropertyPage_Resize(object sender, EventArgs e) {
			UpdateCrsComboBox();
		}

		private void ShowGeocodingWarningsCheckedChanged(object sender, EventArgs e) {
			if (IsUpdating) {
				return;
			}
			plot.ShowGeocodingWarnings = showGeocodingWarnings.Checked;
		}

		private void showScrollOverlayCheckBox_CheckedChanged(object sender, EventArgs e) {
			if (IsUpdating) {
				return;
			}
			plot.ShowInteractionOverlay = showInteractionOverlayCheckBox.Checked;
		}

		#endregion

		#region Component Designer generated code

		/// <summary>
		/// The components container owns the ErrorProvider, so Dispose releases it through
		/// components.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MapChartAppearancePropertyPage));
			this.showNavigationCheckBox = new System.Windows.Forms.CheckBox();
			this.showScaleCheckBox = new System.Windows.Forms.CheckBox();
			this.autoZoomCheckBox = new System.Windows.Forms.CheckBox();
			this.showLayerHandlerCheckBox = new System.Windows.Forms.CheckBox();
			this.showInteractionModeCheckBox = new System.Windows.Forms.CheckBox();
			this.crsComboBox = new System.Windows.Forms.ComboBox();
			this.crsLabel = new System.Windows.Forms.Label();
			this.yTextBox = new System.Windows.Forms.TextBox();
			this.yLabel = new System.Windows.Forms.Label();
			this.yRatioLabel = new System.Windows.Forms.Label();
			this.xRatioLabel = new System.Windows.Forms.Label();
			this.xLabel = new System.Windows.Forms.Label();
			this.xTextBox = new System.Windows.Forms.TextBox();
			this.ratioSettingsGroupBox = new System.Windows.Forms.GroupBox();
			this.imagePanel = new System.Windows.Forms.Panel();
			this.ratioErrorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.otherCrsButton = new System.Windows.Forms.Button();
			this.showDatumShiftWarningsCheckBox = new System.Windows.Forms.CheckBox();
			this.showSearchAroundCheckBox = new System.Windows.Forms.CheckBox();
			this.showGeocodingWarnings = new System.Windows.Forms.CheckBox();
			this.showInteractionOverlayCheckBox = new System.Windows.Forms.CheckBox();
			this.ratioSettingsGroupBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.ratioErrorProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// showNavigationCheckBox
			// 
			resources.ApplyResources(this.showNavigationCheckBox, "showNavigationCheckBox");
			this.showNavigationCheckBox.Name = "showNavigationCheckBox";
			this.showNavigationCheckBox.UseVisualStyleBackColor = true;
			this.showNavigationCheckBox.CheckedChanged += new System.EventHandler(this.OnShowNavigationCheckBoxCheckedChanged);
			// 
			// showScaleCheckBox
			// 
			resources.ApplyResources(this.showScaleCheckBox, "showScaleCheckBox");
			this.showScaleCheckBox.Name = "showScaleCheckBox";
			this.showScaleCheckBox.UseVisualStyleBackColor = true;
			this.showScaleCheckBox.CheckedChanged += new System.EventHandler(this.OnShowScaleCheckBoxCheckedChanged);
			// 
			// autoZoomCheckBox
			// 
			resources.ApplyResources(this.autoZoomCheckBox, "autoZoomCheckBox");
			this.autoZoomCheckBox.Name = "autoZoomCheckBox";
			this.autoZoomCheckBox.UseVisualStyleBackColor = true;
			this.autoZoomCheckBox.CheckedChanged += new System.EventHandler(this.OnAutoZoomCheckBoxCheckedChanged);
			// 
			// showLayerHandlerCheckBox
			// 
			resources.ApplyResources(this.showLayerHandlerCheckBox, "showLayerHandlerCheckBox");
			this.showLayerHandlerCheckBox.Name = "showLayerHandlerCheckBox";
			this.showLayerHandlerCheckBox.UseVisualStyleBackColor = true;
			this.showLayerHandlerCheckBox.CheckedChanged += new System.EventHandler(this.OnShowLayerHandlerCheckBoxCheckedChanged);
			// 
			// showInteractionModeCheckBox
			// 
			resources.ApplyResources(this.showInteractionModeCheckBox, "showInteractionModeCheckBox");
			this.showInteractionModeCheckBox.Name = "showInteractionModeCheckBox";
			this.showInteractionModeCheckBox.UseVisualStyleBackColor = true;
			this.showInteractionModeCheckBox.CheckedChanged += new System.EventHandler(this.OnShowInteractionModeCheckBoxCheckedChanged);
			// 
			// crsComboBox
			// 
			resources.ApplyResources(this.crsComboBox, "crsComboBox");
			this.crsComboBox.DisplayMember = "DisplayName";
			this.crsComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.crsComboBox.FormattingEnabled = true;
			this.crsComboBox.Name = "crsComboBox";
			this.crsComboBox.ValueMember = "Identifier";
			this.crsComboBox.SelectedIndexChanged += new System.EventHandler(this.CrsComboBoxSelectedIndexChanged);
			// 
			// crsLabel
			// 
			resources.ApplyResources(this.crsLabel, "crsLabel");
			this.crsLabel.Name = "crsLabel";
			// 
			// yTextBox
			// 
			resources.ApplyResources(this.yTextBox, "yTextBox");
			this.yTextBox.Name = "yTextBox";
			this.yTextBox.TextChanged += new System.EventHandler(this.RatioTextChanged);
			// 
			// yLabel
			// 
			resources.ApplyResources(this.yLabel, "yLabel");
			this.yLabel.Name = "yLabel";
			// 
			// yRatioLabel
			// 
			resources.ApplyResources(this.yRatioLabel, "yRatioLabel");
			this.yRatioLabel.Name = "yRatioLabel";
			// 
			// xRatioLabel
			// 
			resources.ApplyResources(this.xRatioLabel, "xRatioLabel");
			this.xRatioLabel.Name = "xRatioLabel";
			// 
			// xLabel
			// 
			resources.ApplyResources(this.xLabel, "xLabel");
			this.xLabel.Name = "xLabel";
			// 
			// xTextBox
			// 
			resources.ApplyResources(this.xTextBox, "xTextBox");
			this.xTextBox.Name = "xTextBox";
			this.xTextBox.TextChanged += new System.EventHandler(this.RatioTextChanged);
			// 
			// ratioSettingsGroupBox
			// 
			this.ratioSettingsGroupBox.Controls.Add(this.imagePanel);
			this.ratioSettingsGroupBox.Controls.Add(this.yTextBox);
			this.ratioSettingsGroupBox.Controls.Add(this.xRatioLabel);
			this.ratioSettingsGroupBox.Controls.Add(this.yLabel);
			this.ratioSettingsGroupBox.Controls.Add(this.xLabel);
			this.ratioSettingsGroupBox.Controls.Add(this.yRatioLabel);
			this.ratioSettingsGroupBox.Controls.Add(this.xTextBox);
			resources.ApplyResources(this.ratioSettingsGroupBox, "ratioSettingsGroupBox");
			this.ratioSettingsGroupBox.Name = "ratioSettingsGroupBox";
			this.ratioSettingsGroupBox.TabStop = false;
			// 
			// imagePanel
			// 
			this.imagePanel.BackgroundImage = Resources.MapImageBackground;
			resources.ApplyResources(this.imagePanel, "imagePanel");
			this.imagePanel.Name = "imagePanel";
			// 
			// ratioErrorProvider
			// 
			this.ratioErrorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
			this.ratioErrorProvider.ContainerControl = this;
			// 
			// otherCrsButton
			// 
			resources.ApplyResources(this.otherCrsButton, "otherCrsButton");
			this.otherCrsButton.Name = "otherCrsButton";
			this.otherCrsButton.UseVisualStyleBackColor = true;
			this.otherCrsButton.Click += new System.EventHandler(this.OtherCrsButtonClick);
			// 
			// showDatumShiftWarningsCheckBox
			// 
			resources.ApplyResources(this.showDatumShiftWarningsCheckBox, "showDatumShiftWarningsCheckBox");
			this.showDatumShiftWarningsCheckBox.Name = "showDatumShiftWarningsCheckBox";
			this.showDatumShiftWarningsCheckBox.UseVisualStyleBackColor = true;
			this.showDatumShiftWarningsCheckBox.CheckedChanged += new System.EventHandler(this.ShowDatumShiftWarningsCheckBoxCheckedChanged);
			// 
			// showSearchAroundCheckBox
			// 
			resources.ApplyResources(this.showSearchAroundCheckBox, "showSearchAroundCheckBox");
			this.showSearchAroundCheckBox.Name = "showSearchAroundCheckBox";
			this.showSearchAroundCheckBox.UseVisualStyleBackColor = true;
			this.showSearchAroundCheckBox.CheckedChanged += new System.EventHandler(this.OnShowSearchAroundCheckBoxCheckedChanged);
			// 
			// showGeocodingWarnings
			// 
			resources.ApplyResources(this.showGeocodingWarnings, "showGeocodingWarnings");
			this.showGeocodingWarnings.Name = "showGeocodingWarnings";
			this.showGeocodingWarnings.UseVisualStyleBackColor = true;
			this.showGeocodingWarnings.CheckedChanged += new System.EventHandler(this.ShowGeocodingWarningsCheckedChanged);
			// 
			// showInteractionOverlayCheckBox
			// 
			resources.ApplyResources(this.showInteractionOverlayCheckBox, "showInteractionOverlayCheckBox");
			this.showInteractionOverlayCheckBox.Name = "showInteractionOverlayCheckBox";
			this.showInteractionOverlayCheckBox.UseVisualStyleBackColor = true;
			this.showInteractionOverlayCheckBox.CheckedChanged += new System.EventHandler(this.showScrollOverlayCheckBox_CheckedChanged);
			// 
			// MapChartAppearancePropertyPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.showInteractionOverlayCheckBox);
			this.Controls.Add(this.showGeocodingWarnings);
			this.Controls.Add(this.showDatumShiftWarningsCheckBox);
			this.Controls.Add(this.otherCrsButton);
			this.Controls.Add(this.ratioSettingsGroupBox);
			this.Controls.Add(this.crsComboBox);
			this.Controls.Add(this.crsLabel);
			this.Controls.Add(this.showInteractionModeCheckBox);
			this.Controls.Add(this.showLayerHandlerCheckBox);
			this.Controls.Add(this.showSearchAroundCheckBox);
			this.Controls.Add(this.autoZoomCheckBox);
			this.Controls.Add(this.showScaleCheckBox);
			this.Controls.Add(this.showNavigationCheckBox);
			this.Name = "MapChartAppearancePropertyPage";
			this.Resize += new System.EventHandler(this.MapChartAppearancePropertyPage_Resize);
			this.ratioSettingsGroupBox.ResumeLayout(false);
			this.ratioSettingsGroupBox.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.ratioErrorProvider)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
