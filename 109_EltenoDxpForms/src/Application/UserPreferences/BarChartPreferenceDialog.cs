/*
 * Edits a BarChartPreferences object through checkboxes, a track bar, radio button pairs and a
 * text box. The constructor copies the preference values into the controls with UpdateUi. The
 * Validated event copies them back with Save, so edits reach the preferences only when the control
 * validates. Reset restores the preferences' own defaults and refreshes the controls.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Application.UserPreferences
{
	[DesignTimeVisible(false)]
	[DoNotUseOutsideAssembly]
	internal class BarChartPreferenceDialog : UserControl, IPreferenceDialog
	{
		private BarChartPreferences preferences;

		private IContainer components;
		private Label widthLabel;
		private TrackBar widthTrackBar;
		private CheckBox legendVisibleCheckBox;
		private RadioButton horizontalLabelOrientation;
		private RadioButton verticalLabelOrientation;
		private Label labelOrientationLabel;
		/// <summary>
		/// Holds the bar orientation radio buttons so they form their own exclusive group, apart
		/// from the label orientation pair placed directly on the control.
		/// </summary>
		private Panel panel1;
		private Label barsOrientationLabel;
		private RadioButton verticalBarsRadioButton;
		private RadioButton horizontalBarsRadioButton;
		private CheckBox useSeparateColorForMarkedItems;
		private TextBox defaultTitleTextBox;
		private Label defaultTitleLabel;

		private string helpTopicId = "309006";

		private BarChartPreferenceDialog()
		{
			InitializeComponent();
		}

		public BarChartPreferenceDialog(BarChartPreferences preferences) : this()
		{
			Robustness.ValidateArgumentNotNull("preferences", preferences);
			this.preferences = preferences;
			UpdateUi();
		}

		private void UpdateUi()
		{
			legendVisibleCheckBox.Checked = preferences.LegendVisible;
			// The track bar accepts only 0 to 100, as set in InitializeComponent, so a stored
			// BarWidth outside that range makes this assignment throw.
			widthTrackBar.Value = preferences.BarWidth;
			horizontalLabelOrientation.Checked = preferences.LabelOrientation == Elteno.Dxp.Application.Visuals.LabelOrientation.Horizontal;
			verticalLabelOrientation.Checked = preferences.LabelOrientation == Elteno.Dxp.Application.Visuals.LabelOrientation.Vertical;
			horizontalBarsRadioButton.Checked = preferences.Orientation == Elteno.Dxp.Application.Visuals.BarChartOrientation.Horizontal;
			verticalBarsRadioButton.Checked = preferences.Orientation == Elteno.Dxp.Application.Visuals.BarChartOrientation.Vertical;
			useSeparateColorForMarkedItems.Checked = preferences.UseSeparateColorForMarkedItems;
			defaultTitleTextBox.Text = preferences.DefaultTitle;
		}

		/// <summary>
		/// Each radio pair is read through its horizontal button alone. When that button is
		/// unchecked, Vertical is written, including when UpdateUi left both buttons of the pair
		/// unchecked.
		/// </summary>
		private void Save()
		{
			preferences.LegendVisible = legendVisibleCheckBox.Checked;
			preferences.BarWidth = widthTrackBar.Value;
			preferences.LabelOrientation = horizontalLabelOrientation.Checked
				? Elteno.Dxp.Application.Visuals.LabelOrientation.Horizontal
				: Elteno.Dxp.Application.Visuals.LabelOrientation.Vertical;
			preferences.Orientation = horizontalBarsRadioButton.Checked
				? Elteno.Dxp.Application.Visuals.BarChartOrientation.Horizontal
				: Elteno.Dxp.Application.Visuals.BarChartOrientation.Vertical;
			preferences.UseSeparateColorForMarkedItems = useSeparateColorForMarkedItems.Checked;
			preferences.DefaultTitle = defaultTitleTextBox.Text;
		}

		private void BarChartPreferenceDialog_Validated(object sender, EventArgs e)
		{
			Save();
		}

		/// <summary>
		/// The preferences are reset first and the controls reloaded afterwards. Without UpdateUi
		/// the controls would keep the old values, and the next Save would write them back over the
		/// reset.
		/// </summary>
		public void Reset()
		{
			preferences.Reset();
			UpdateUi();
		}

		public string HelpTopicId
		{
			get { return helpTopicId; }
		}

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
			ComponentResourceManager resources = new ComponentResourceManager(typeof(BarChartPreferenceDialog));
			this.widthLabel = new Label();
			this.widthTrackBar = new TrackBar();
			this.legendVisibleCheckBox = new CheckBox();
			this.horizontalLabelOrientation = new RadioButton();
			this.verticalLabelOrientation = new RadioButton();
			this.labelOrientationLabel = new Label();
			this.panel1 = new Panel();
			this.barsOrientationLabel = new Label();
			this.verticalBarsRadioButton = new RadioButton();
			this.horizontalBarsRadioButton = new RadioButton();
			this.useSeparateColorForMarkedItems = new CheckBox();
			this.defaultTitleTextBox = new TextBox();
			this.defaultTitleLabel = new Label();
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
			// labelOrientationLabel
			// 
			resources.ApplyResources(this.labelOrientationLabel, "labelOrientationLabel");
			this.labelOrientationLabel.Name = "labelOrientationLabel";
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
			// BarChartPreferenceDialog
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.defaultTitleTextBox);
			this.Controls.Add(this.defaultTitleLabel);
			this.Controls.Add(this.useSeparateColorForMarkedItems);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.labelOrientationLabel);
			this.Controls.Add(this.verticalLabelOrientation);
			this.Controls.Add(this.horizontalLabelOrientation);
			this.Controls.Add(this.legendVisibleCheckBox);
			this.Controls.Add(this.widthLabel);
			this.Controls.Add(this.widthTrackBar);
			this.Name = "BarChartPreferenceDialog";
			this.Validated += new EventHandler(this.BarChartPreferenceDialog_Validated);
			((ISupportInitialize)(this.widthTrackBar)).EndInit();
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
