/*
 * A user control that edits a ScatterPlotPreferences object in place. The public constructor
 * checks that the object is not null, stores it and copies its values into the controls through
 * UpdateUi. Whenever the control raises Validated, Save copies the control values back into the
 * same object, so edits reach the preferences without a separate apply step. Reset calls Reset on
 * the preferences and then reloads the controls from them.
 */
using System;
using Elteno.Dxp.Internal;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Forms.Visuals;


namespace Elteno.Dxp.Forms.Application.UserPreferences
{
	[System.ComponentModel.DesignTimeVisible(false)]
	[DoNotUseOutsideAssemblyAttribute]
	internal class ScatterPlotPreferenceDialog : UserControl, IPreferenceDialog
	{
		/// <summary>
		/// Shared by UpdateUi, which reads it, and Save, which writes it; assigned only by the
		/// public constructor.
		/// </summary>
		private Elteno.Dxp.Application.UserPreferences.ScatterPlotPreferences preferences;
		
		private System.ComponentModel.IContainer components;
		private ShapeComboBox fixedShapeComboBox;
		private System.Windows.Forms.Label defaultShapeLabel;
		private System.Windows.Forms.NumericUpDown pieDecimalsControl;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.NumericUpDown pieThresholdControl;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.CheckBox pieSectorCategoryCheckBox;
		private System.Windows.Forms.CheckBox pieSectorValueCheckBox;
		private System.Windows.Forms.CheckBox pieSectorPercentageCheckBox;
		private LabelWithDivider pieLabelDivider;
		private System.Windows.Forms.CheckBox legendVisibleCheckBox;
		private System.Windows.Forms.CheckBox useSeparateColorForMarkedItems;
		private System.Windows.Forms.TextBox defaultTitleTextBox;
		private System.Windows.Forms.Label defaultTitleLabel;
		/// <summary>
		/// Returned unchanged by HelpTopicId.
		/// </summary>
		private string helpTopicId = "309010";

		/// <summary>
		/// Builds the child controls; the public constructor chains here so they exist before
		/// UpdateUi sets them.
		/// </summary>
		ScatterPlotPreferenceDialog()
		{
			InitializeComponent();
		}

		public ScatterPlotPreferenceDialog(Elteno.Dxp.Application.UserPreferences.ScatterPlotPreferences preferences) : this()
		{
			Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("preferences", preferences);
			this.preferences = preferences;
			UpdateUi();
		}

		/// <summary>
		/// A new default marker palette is assigned on every call, including the call made after
		/// Reset.
		/// </summary>
		private void UpdateUi()
		{
			this.legendVisibleCheckBox.Checked = preferences.LegendVisible;
			MarkerShapePalette palette = new MarkerShapePalette();
			palette.SetDefault();
			this.fixedShapeComboBox.Palette = palette;
			this.fixedShapeComboBox.MarkerShape = new MarkerShape(preferences.FixedShape);
			this.pieSectorValueCheckBox.Checked = preferences.PieSectorValueLabel;
			this.pieSectorCategoryCheckBox.Checked = preferences.PieSectorCategoryLabel;
			this.pieSectorPercentageCheckBox.Checked = preferences.PieSectorPercentageLabel;
			// NumericUpDown.Value throws ArgumentOutOfRangeException for values outside
			// Minimum..Maximum, so a stored threshold or decimals count out of range (the decimals
			// Maximum is 6 here) makes this call fail.
			this.pieThresholdControl.Value = preferences.PieSectorPercentageThreshold;
			this.pieDecimalsControl.Value = preferences.PieSectorPercentageDecimals;
			this.useSeparateColorForMarkedItems.Checked = preferences.UseSeparateColorForMarkedItems;
            this.defaultTitleTextBox.Text = preferences.DefaultTitle;
		}

		private void Save()
		{
			preferences.LegendVisible = this.legendVisibleCheckBox.Checked;
			// With no shape selected, the previous FixedShape is kept rather than cleared.
			if (this.fixedShapeComboBox.MarkerShape != null)
			{
				preferences.FixedShape = this.fixedShapeComboBox.MarkerShape.MarkerType;
			}
			preferences.PieSectorValueLabel = this.pieSectorValueCheckBox.Checked;
			preferences.PieSectorCategoryLabel = this.pieSectorCategoryCheckBox.Checked;
			preferences.PieSectorPercentageLabel = this.pieSectorPercentageCheckBox.Checked;
			// The decimal-to-int casts drop any fractional part of the spinner values.
			preferences.PieSectorPercentageThreshold = (int) this.pieThresholdControl.Value;
			preferences.PieSectorPercentageDecimals = (int) this.pieDecimalsControl.Value;
			preferences.UseSeparateColorForMarkedItems = this.useSeparateColorForMarkedItems.Checked;
            preferences.DefaultTitle = this.defaultTitleTextBox.Text;
		}

		/// <summary>
		/// Runs Save when the control raises Validated, for example when focus leaves it after
		/// validation succeeds; changes are not written back on each edit.
		/// </summary>
		private void ScatterPlotPreferenceDialog_Validated(object sender, System.EventArgs e)
		{
			Save();
		}

		#region IPreferenceDialog Members

		public void Reset()
		{
			preferences.Reset();
			UpdateUi();
		}

		public string HelpTopicId
		{
			get { return helpTopicId; }
		}

		#endregion

		#region Component Designer generated code
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null ) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}


		/// <summary>
		/// BeginInit and EndInit on the two spinners let Maximum and Value be set in either order
		/// without range checks in between; the Validated handler that saves is wired near the end.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScatterPlotPreferenceDialog));
			this.fixedShapeComboBox = new ShapeComboBox();
			this.defaultShapeLabel = new System.Windows.Forms.Label();
			this.pieDecimalsControl = new System.Windows.Forms.NumericUpDown();
			this.label3 = new System.Windows.Forms.Label();
			this.pieThresholdControl = new System.Windows.Forms.NumericUpDown();
			this.label2 = new System.Windows.Forms.Label();
			this.pieSectorCategoryCheckBox = new System.Windows.Forms.CheckBox();
			this.pieSectorValueCheckBox = new System.Windows.Forms.CheckBox();
			this.pieSectorPercentageCheckBox = new System.Windows.Forms.CheckBox();
			this.pieLabelDivider = new LabelWithDivider();
			this.legendVisibleCheckBox = new System.Windows.Forms.CheckBox();
			this.useSeparateColorForMarkedItems = new System.Windows.Forms.CheckBox();
			this.defaultTitleTextBox = new System.Windows.Forms.TextBox();
			this.defaultTitleLabel = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.pieDecimalsControl)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pieThresholdControl)).BeginInit();
			this.SuspendLayout();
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
			// defaultShapeLabel
			// 
			resources.ApplyResources(this.defaultShapeLabel, "defaultShapeLabel");
			this.defaultShapeLabel.Name = "defaultShapeLabel";
			// 
			// pieDecimalsControl
			// 
			resources.ApplyResources(this.pieDecimalsControl, "pieDecimalsControl");
			this.pieDecimalsControl.Maximum = new System.Decimal(new int[] {
																			   6,
																			   0,
																			   0,
																			   0});
			this.pieDecimalsControl.Name = "pieDecimalsControl";
			this.pieDecimalsControl.Value = new System.Decimal(new int[] {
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
			this.pieThresholdControl.Value = new System.Decimal(new int[] {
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
			// pieLabelDivider
			// 
			resources.ApplyResources(this.pieLabelDivider, "pieLabelDivider");
			this.pieLabelDivider.Name = "pieLabelDivider";
			// 
			// legendVisibleCheckBox
			// 
			resources.ApplyResources(this.legendVisibleCheckBox, "legendVisibleCheckBox");
			this.legendVisibleCheckBox.Name = "legendVisibleCheckBox";
			this.legendVisibleCheckBox.UseVisualStyleBackColor = true;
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
			// ScatterPlotPreferenceDialog
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.defaultTitleTextBox);
			this.Controls.Add(this.defaultTitleLabel);
			this.Controls.Add(this.useSeparateColorForMarkedItems);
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
			this.Name = "ScatterPlotPreferenceDialog";
			this.Validated += new System.EventHandler(this.ScatterPlotPreferenceDialog_Validated);
			((System.ComponentModel.ISupportInitialize)(this.pieDecimalsControl)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pieThresholdControl)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

	    #endregion
	}
}
