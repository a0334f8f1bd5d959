/*
 * A preference page, built in code, for the waterfall chart defaults. It edits a
 * WaterfallChartPreferences object in place. UpdateUi copies the preferences into the controls,
 * and Save copies the controls back. Save runs only when the page's Validated event fires. Reset
 * restores the defaults and then calls UpdateUi, so the next Save writes the defaults rather than
 * the previous values.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Application.UserPreferences
{
	/// <summary>
	/// Preference page for waterfall charts, laid out as the bar chart page. Written from its caller,
	/// without a designer file.
	/// </summary>
	[DoNotUseOutsideAssembly]
	[DesignTimeVisible(false)]
	internal sealed class WaterfallChartPreferenceDialog : UserControl, IPreferenceDialog
	{
		/// <summary>
		/// This object is shared with the caller and mutated directly: Save and Reset write into
		/// it, and there is no separate copy to commit or discard.
		/// </summary>
		private readonly WaterfallChartPreferences preferences;

		private IContainer components;
		private Label widthLabel;
		private TrackBar widthTrackBar;
		private CheckBox legendVisibleCheckBox;
		private Label labelOrientationLabel;
		private RadioButton horizontalLabelOrientation;
		private RadioButton verticalLabelOrientation;
		private Panel panel1;
		private Label barsOrientationLabel;
		private RadioButton verticalBarsRadioButton;
		private RadioButton horizontalBarsRadioButton;
		private CheckBox reverseBlockOrderCheckBox;
		private CheckBox showConnectingLinesCheckBox;
		private Label connectingLinesColorLabel;
		private ColorComboBox connectingLinesColorComboBox;
		private CheckBox showTotalBarCheckBox;
		private Label totalBarNameLabel;
		private TextBox totalBarNameTextBox;
		private Label totalBarColorLabel;
		private ColorComboBox totalBarColorComboBox;
		private CheckBox useSeparateColorForMarkedItems;
		private Label defaultTitleLabel;
		private TextBox defaultTitleTextBox;

		/// <param name="preferences">The waterfall chart preferences to edit.</param>
		public WaterfallChartPreferenceDialog(WaterfallChartPreferences preferences)
		{
			InitializeComponent();
			// UpdateUi and Save dereference the preferences without checks.
			Robustness.ValidateArgumentNotNull("preferences", preferences);
			this.preferences = preferences;
			// Both palettes are set before UpdateUi assigns the stored colors to the combo boxes.
			connectingLinesColorComboBox.Palette = ColorPalette.PaletteColors;
			totalBarColorComboBox.Palette = ColorPalette.PaletteColors;
			UpdateUi();
		}

		/// <summary>
		/// Returns the help topic ID of the page.
		/// </summary>
		public string HelpTopicId
		{
			// This page gives an empty help topic ID.
			get { return string.Empty; }
		}

		/// <summary>
		/// Resets the preferences to their defaults and shows them, so the next Validated does not
		/// write the old values back.
		/// </summary>
		public void Reset()
		{
			preferences.Reset();
			UpdateUi();
		}

		private void UpdateUi()
		{
			// BarWidth lies within the track bar's range of 0 to 100, as its preference bounds it.
			widthTrackBar.Value = preferences.BarWidth;
			legendVisibleCheckBox.Checked = preferences.LegendVisible;
			// Each radio pair is set from one enum value. If the value matches neither member,
			// both buttons stay unchecked.
			horizontalLabelOrientation.Checked = preferences.LabelOrientation == LabelOrientation.Horizontal;
			verticalLabelOrientation.Checked = preferences.LabelOrientation == LabelOrientation.Vertical;
			// As with the label orientation, an orientation outside the two listed values leaves
			// both bar radio buttons unchecked.
			verticalBarsRadioButton.Checked = preferences.Orientation == WaterfallChartOrientation.Vertical;
			horizontalBarsRadioButton.Checked = preferences.Orientation == WaterfallChartOrientation.Horizontal;
			reverseBlockOrderCheckBox.Checked = preferences.ReverseBlockOrder;
			showConnectingLinesCheckBox.Checked = preferences.ShowConnectingLines;
			// The stored colors are assigned directly here. The combo box's ColorInfo can still be
			// empty, which is why Save checks HasValue.
			connectingLinesColorComboBox.ColorInfo = preferences.ConnectingLinesColor;
			showTotalBarCheckBox.Checked = preferences.TotalBarVisibility;
			totalBarNameTextBox.Text = preferences.RootLevelTotalBarName;
			totalBarColorComboBox.ColorInfo = preferences.TotalBarColor;
			useSeparateColorForMarkedItems.Checked = preferences.UseSeparateColorForMarkedItems;
			defaultTitleTextBox.Text = preferences.DefaultTitle;
		}

		/// <summary>
		/// Mirror of UpdateUi.
		/// </summary>
		private void Save()
		{
			preferences.BarWidth = widthTrackBar.Value;
			preferences.LegendVisible = legendVisibleCheckBox.Checked;
			// Only the horizontal button is tested, so any state other than horizontal being
			// checked is saved as Vertical. This includes both buttons being unchecked.
			preferences.LabelOrientation = horizontalLabelOrientation.Checked ? LabelOrientation.Horizontal : LabelOrientation.Vertical;
			// The same rule as above: Vertical is saved unless the horizontal bars button is
			// checked.
			preferences.Orientation = horizontalBarsRadioButton.Checked ? WaterfallChartOrientation.Horizontal : WaterfallChartOrientation.Vertical;
			preferences.ReverseBlockOrder = reverseBlockOrderCheckBox.Checked;
			preferences.ShowConnectingLines = showConnectingLinesCheckBox.Checked;
			// A combo box without a colour leaves the stored colour as it is.
			if (connectingLinesColorComboBox.ColorInfo.HasValue)
			{
				preferences.ConnectingLinesColor = connectingLinesColorComboBox.ColorInfo.Value;
			}
			preferences.TotalBarVisibility = showTotalBarCheckBox.Checked;
			// The text is stored as typed, including empty or blank strings.
			preferences.RootLevelTotalBarName = totalBarNameTextBox.Text;
			// As with the connecting lines, an empty total bar color keeps the stored color.
			if (totalBarColorComboBox.ColorInfo.HasValue)
			{
				preferences.TotalBarColor = totalBarColorComboBox.ColorInfo.Value;
			}
			preferences.UseSeparateColorForMarkedItems = useSeparateColorForMarkedItems.Checked;
			preferences.DefaultTitle = defaultTitleTextBox.Text;
		}

		/// <summary>
		/// Edits reach the preferences only here, when focus leaves the page.
		/// </summary>
		private void WaterfallChartPreferenceDialog_Validated(object sender, EventArgs e)
		{
			Save();
		}

		/// <summary>
		/// The component container is disposed only on an explicit dispose. The base call then
		/// disposes the child controls.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(WaterfallChartPreferenceDialog));
			this.widthLabel = new Label();
			this.widthTrackBar = new TrackBar();
			this.legendVisibleCheckBox = new CheckBox();
			this.labelOrientationLabel = new Label();
			this.horizontalLabelOrientation = new RadioButton();
			this.verticalLabelOrientation = new RadioButton();
			this.panel1 = new Panel();
			this.barsOrientationLabel = new Label();
			this.verticalBarsRadioButton = new RadioButton();
			this.horizontalBarsRadioButton = new RadioButton();
			this.reverseBlockOrderCheckBox = new CheckBox();
			this.showConnectingLinesCheckBox = new CheckBox();
			this.connectingLinesColorLabel = new Label();
			this.connectingLinesColorComboBox = new ColorComboBox();
			this.showTotalBarCheckBox = new CheckBox();
			this.totalBarNameLabel = new Label();
			this.totalBarNameTextBox = new TextBox();
			this.totalBarColorLabel = new Label();
			this.totalBarColorComboBox = new ColorComboBox();
			this.useSeparateColorForMarkedItems = new CheckBox();
			this.defaultTitleLabel = new Label();
			this.defaultTitleTextBox = new TextBox();
			((ISupportInitialize)(this.widthTrackBar)).BeginInit();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// widthLabel
			// 
			resources.ApplyResources(this.widthLabel, "widthLabel");
			this.widthLabel.Name = "widthLabel";
			// 
			// widthTrackBar
			// 
			resources.ApplyResources(this.widthTrackBar, "widthTrackBar");
			this.widthTrackBar.LargeChange = 10;
			this.widthTrackBar.Maximum = 100;
			this.widthTrackBar.Name = "widthTrackBar";
			this.widthTrackBar.TickFrequency = 10;
			this.widthTrackBar.TickStyle = TickStyle.None;
			this.widthTrackBar.Value = 50;
			// 
			// legendVisibleCheckBox
			// 
			resources.ApplyResources(this.legendVisibleCheckBox, "legendVisibleCheckBox");
			this.legendVisibleCheckBox.Name = "legendVisibleCheckBox";
			this.legendVisibleCheckBox.UseVisualStyleBackColor = true;
			// 
			// labelOrientationLabel
			// 
			resources.ApplyResources(this.labelOrientationLabel, "labelOrientationLabel");
			this.labelOrientationLabel.Name = "labelOrientationLabel";
			// 
			// horizontalLabelOrientation
			// 
			resources.ApplyResources(this.horizontalLabelOrientation, "horizontalLabelOrientation");
			this.horizontalLabelOrientation.Name = "horizontalLabelOrientation";
			this.horizontalLabelOrientation.TabStop = true;
			this.horizontalLabelOrientation.UseVisualStyleBackColor = true;
			// 
			// verticalLabelOrientation
			// 
			resources.ApplyResources(this.verticalLabelOrientation, "verticalLabelOrientation");
			this.verticalLabelOrientation.Name = "verticalLabelOrientation";
			this.verticalLabelOrientation.TabStop = true;
			this.verticalLabelOrientation.UseVisualStyleBackColor = true;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.barsOrientationLabel);
			this.panel1.Controls.Add(this.verticalBarsRadioButton);
			this.panel1.Controls.Add(this.horizontalBarsRadioButton);
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Name = "panel1";
			// 
			// barsOrientationLabel
			// 
			resources.ApplyResources(this.barsOrientationLabel, "barsOrientationLabel");
			this.barsOrientationLabel.Name = "barsOrientationLabel";
			// 
			// verticalBarsRadioButton
			// 
			resources.ApplyResources(this.verticalBarsRadioButton, "verticalBarsRadioButton");
			this.verticalBarsRadioButton.Name = "verticalBarsRadioButton";
			this.verticalBarsRadioButton.TabStop = true;
			this.verticalBarsRadioButton.UseVisualStyleBackColor = true;
			// 
			// horizontalBarsRadioButton
			// 
			resources.ApplyResources(this.horizontalBarsRadioButton, "horizontalBarsRadioButton");
			this.horizontalBarsRadioButton.Name = "horizontalBarsRadioButton";
			this.horizontalBarsRadioButton.TabStop = true;
			this.horizontalBarsRadioButton.UseVisualStyleBackColor = true;
			// 
			// reverseBlockOrderCheckBox
			// 
			resources.ApplyResources(this.reverseBlockOrderCheckBox, "reverseBlockOrderCheckBox");
			this.reverseBlockOrderCheckBox.Name = "reverseBlockOrderCheckBox";
			this.reverseBlockOrderCheckBox.UseVisualStyleBackColor = true;
			// 
			// showConnectingLinesCheckBox
			// 
			resources.ApplyResources(this.showConnectingLinesCheckBox, "showConnectingLinesCheckBox");
			this.showConnectingLinesCheckBox.Name = "showConnectingLinesCheckBox";
			this.showConnectingLinesCheckBox.UseVisualStyleBackColor = true;
			// 
			// connectingLinesColorLabel
			// 
			resources.ApplyResources(this.connectingLinesColorLabel, "connectingLinesColorLabel");
			this.connectingLinesColorLabel.Name = "connectingLinesColorLabel";
			// 
			// connectingLinesColorComboBox
			// 
			resources.ApplyResources(this.connectingLinesColorComboBox, "connectingLinesColorComboBox");
			this.connectingLinesColorComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.connectingLinesColorComboBox.Name = "connectingLinesColorComboBox";
			// 
			// showTotalBarCheckBox
			// 
			resources.ApplyResources(this.showTotalBarCheckBox, "showTotalBarCheckBox");
			this.showTotalBarCheckBox.Name = "showTotalBarCheckBox";
			this.showTotalBarCheckBox.UseVisualStyleBackColor = true;
			// 
			// totalBarNameLabel
			// 
			resources.ApplyResources(this.totalBarNameLabel, "totalBarNameLabel");
			this.totalBarNameLabel.Name = "totalBarNameLabel";
			// 
			// totalBarNameTextBox
			// 
			resources.ApplyResources(this.totalBarNameTextBox, "totalBarNameTextBox");
			this.totalBarNameTextBox.Name = "totalBarNameTextBox";
			// 
			// totalBarColorLabel
			// 
			resources.ApplyResources(this.totalBarColorLabel, "totalBarColorLabel");
			this.totalBarColorLabel.Name = "totalBarColorLabel";
			// 
			// totalBarColorComboBox
			// 
			resources.ApplyResources(this.totalBarColorComboBox, "totalBarColorComboBox");
			this.totalBarColorComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.totalBarColorComboBox.Name = "totalBarColorComboBox";
			// 
			// useSeparateColorForMarkedItems
			// 
			resources.ApplyResources(this.useSeparateColorForMarkedItems, "useSeparateColorForMarkedItems");
			this.useSeparateColorForMarkedItems.Name = "useSeparateColorForMarkedItems";
			this.useSeparateColorForMarkedItems.UseVisualStyleBackColor = true;
			// 
			// defaultTitleLabel
			// 
			resources.ApplyResources(this.defaultTitleLabel, "defaultTitleLabel");
			this.defaultTitleLabel.Name = "defaultTitleLabel";
			// 
			// defaultTitleTextBox
			// 
			resources.ApplyResources(this.defaultTitleTextBox, "defaultTitleTextBox");
			this.defaultTitleTextBox.Name = "defaultTitleTextBox";
			// 
			// WaterfallChartPreferenceDialog
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.defaultTitleTextBox);
			this.Controls.Add(this.defaultTitleLabel);
			this.Controls.Add(this.useSeparateColorForMarkedItems);
			this.Controls.Add(this.totalBarColorComboBox);
			this.Controls.Add(this.totalBarColorLabel);
			this.Controls.Add(this.totalBarNameTextBox);
			this.Controls.Add(this.totalBarNameLabel);
			this.Controls.Add(this.showTotalBarCheckBox);
			this.Controls.Add(this.connectingLinesColorComboBox);
			this.Controls.Add(this.connectingLinesColorLabel);
			this.Controls.Add(this.showConnectingLinesCheckBox);
			this.Controls.Add(this.reverseBlockOrderCheckBox);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.verticalLabelOrientation);
			this.Controls.Add(this.horizontalLabelOrientation);
			this.Controls.Add(this.labelOrientationLabel);
			this.Controls.Add(this.legendVisibleCheckBox);
			this.Controls.Add(this.widthTrackBar);
			this.Controls.Add(this.widthLabel);
			this.Name = "WaterfallChartPreferenceDialog";
			this.Validated += new EventHandler(this.WaterfallChartPreferenceDialog_Validated);
			((ISupportInitialize)(this.widthTrackBar)).EndInit();
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
