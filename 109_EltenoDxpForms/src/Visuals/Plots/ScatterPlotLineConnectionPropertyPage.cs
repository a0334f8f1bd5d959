/*
 * Binds the controls of a scatter layer's line-connection page in both directions to that layer's
 * LineConnection. Init fills the axis trays and the placement list, subscribes UpdateControls to
 * the connection's property changes, and then refreshes once. OnUpdateControls copies model values
 * into the controls. Each change handler does nothing while IsUpdating is set; otherwise it writes
 * one control's value back inside a transaction. An optional trigger and delegate control whether
 * the whole page is enabled.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	[DoNotUseOutsideAssembly]
	[System.ComponentModel.DesignTimeVisible(false)]
	internal class ScatterPlotLineConnectionPropertyPage : PropertyPage
	{
		private LineConnection lineConnection;

		private const float maxSize = 50;

		/// <summary>
		/// Returns whether the page should be enabled; OnUpdateControls evaluates it on every
		/// refresh.
		/// </summary>
		public delegate bool EnabledCompute();

		private static readonly EnabledCompute alwaysEnabledCompute = () => true;

		private ScatterPlotLineConnectionPropertyPage() { InitializeComponent(); }

		public ScatterPlotLineConnectionPropertyPage(ScatterLayer layer, string topicId) : base(topicId)
		{
			Robustness.ValidateArgumentNotNull("layer", layer);
			lineConnection = layer.LineConnection;
			Init();
		}

		/// <summary>
		/// Needs lineConnection to be assigned first, because the tray controls, the property
		/// trigger and the first refresh all read it.
		/// </summary>
		private void Init()
		{
			InitializeComponent();
			connectByTrayControl.AutoSize = false;
			orderByTrayControl.AutoSize = false;

			connectByTrayControl.Init(lineConnection.ConnectionAxis);
			// The connect-by and order-by trays get their axes here only; the trigger below does
			// not refresh them.
			orderByTrayControl.Init(lineConnection.OrderAxis);
			colorComboBox.Palette = ColorPalette.PaletteColors;
			placementComboBox.Sorted = false;
			// The order of these two items sets the index mapping used elsewhere: 0 is foreground
			// and 1 is background.
			placementComboBox.Items.Add(Resources.PlacementForeground);
			placementComboBox.Items.Add(Resources.PlacementBackground);
			EventManager.AddEventHandler(UpdateControls, Trigger.CreatePropertyTrigger(lineConnection, LineConnection.PropertyNames.ShowArrows, LineConnection.PropertyNames.Color, LineConnection.PropertyNames.UseMarkerColor, LineConnection.PropertyNames.Width, LineConnection.PropertyNames.IsBackground));
			UpdateControls();
		}

		public ScatterPlotLineConnectionPropertyPage(ScatterLayer layer, string topicId, Trigger enabledTrigger, EnabledCompute enabledCompute) : base(topicId)
		{
			Robustness.ValidateArgumentNotNull("enabledTrigger", enabledTrigger);
			Robustness.ValidateArgumentNotNull("enabledCompute", enabledCompute);
			Robustness.ValidateArgumentNotNull("layer", layer);
			lineConnection = layer.LineConnection;
			// Assigned before Init, so the refresh that Init runs already uses the caller's
			// delegate rather than the always-true default.
			this.enabledCompute = enabledCompute;
			EventManager.AddEventHandler(UpdateControls, enabledTrigger);
			Init();
		}

		protected override void OnUpdateControls()
		{
			Enabled = enabledCompute();
			colorSameAsMarkerRadioButton.Checked = lineConnection.UseMarkerColor;
			colorCustomRadioButton.Checked = !lineConnection.UseMarkerColor;
			colorComboBox.Color = lineConnection.Color;
			colorComboBox.Enabled = !lineConnection.UseMarkerColor;
			// The width is rounded half up, then clamped to the control's range of 1 to 6 set in
			// InitializeComponent. For example, 2.6 becomes 3, 0.2 becomes 0 and then 1, and 10
			// becomes 6.
			widthNumericUpDown.Value = Math.Min(widthNumericUpDown.Maximum, Math.Max(widthNumericUpDown.Minimum, (int)(lineConnection.Width + 0.5)));
			placementComboBox.SelectedIndex = lineConnection.IsBackground ? 1 : 0;
			drawArrowsCheckBox.Checked = lineConnection.ShowArrows;
		}

		/// <summary>
		/// Defaults to always enabled; only the constructor that takes a trigger replaces it.
		/// </summary>
		private EnabledCompute enabledCompute = alwaysEnabledCompute;

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
				lineConnection = null;
			}
			base.Dispose(disposing);
		}

		private void drawArrowsCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			// Changes made by OnUpdateControls while IsUpdating is set are not written back to the
			// model.
			if (IsUpdating) { return; }
			lineConnection.Transactions.ExecuteTransaction(() =>
			{
				lineConnection.ShowArrows = drawArrowsCheckBox.Checked;
			});
		}

		private void widthNumericUpDown_ValueChanged(object sender, EventArgs e)
		{
			if (IsUpdating) { return; }
			lineConnection.Transactions.ExecuteTransaction(() =>
			{
				// The control only allows whole values from 1 to 6, so rounding normally leaves
				// the value unchanged.
				lineConnection.Width = (float)Math.Round(widthNumericUpDown.Value);
			});
		}

		private void colorComboBox_ColorChanged(object sender, EventArgs e)
		{
			if (IsUpdating) { return; }
			lineConnection.Transactions.ExecuteTransaction(() =>
			{
				lineConnection.Color = colorComboBox.Color;
			});
		}

		/// <summary>
		/// Both radio buttons write the same flag. Switching between them raises CheckedChanged on
		/// each one, and both writes agree.
		/// </summary>
		private void colorSameAsMarkerRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			if (IsUpdating) { return; }
			lineConnection.Transactions.ExecuteTransaction(() =>
			{
				lineConnection.UseMarkerColor = colorSameAsMarkerRadioButton.Checked;
			});
		}

		private void colorCustomRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			if (IsUpdating) { return; }
			lineConnection.Transactions.ExecuteTransaction(() =>
			{
				lineConnection.UseMarkerColor = (!colorCustomRadioButton.Checked);
			});
		}

		private void placementComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (IsUpdating) { return; }
			lineConnection.Transactions.ExecuteTransaction(() =>
			{
				// Index 1 is the background item added second in Init.
				lineConnection.IsBackground = placementComboBox.SelectedIndex == 1;
			});
		}

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label orderByLabel;
		private System.Windows.Forms.CheckBox drawArrowsCheckBox;
		private AxisTrayControl orderByTrayControl;
		private System.Windows.Forms.Label connectMarkersByLabel;
		private AxisTrayControl connectByTrayControl;
		private ColorComboBox colorComboBox;
		private System.Windows.Forms.NumericUpDown widthNumericUpDown;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.RadioButton colorCustomRadioButton;
		private System.Windows.Forms.RadioButton colorSameAsMarkerRadioButton;
		private System.Windows.Forms.ComboBox placementComboBox;
		private System.Windows.Forms.Label curvePlacementLabel;

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScatterPlotLineConnectionPropertyPage));
			this.orderByLabel = new System.Windows.Forms.Label();
			this.drawArrowsCheckBox = new System.Windows.Forms.CheckBox();
			this.orderByTrayControl = new Elteno.Dxp.Forms.Visuals.AxisTrayControl();
			this.connectMarkersByLabel = new System.Windows.Forms.Label();
			this.connectByTrayControl = new Elteno.Dxp.Forms.Visuals.AxisTrayControl();
			this.colorComboBox = new Elteno.Dxp.Forms.Visuals.ColorComboBox();
			this.widthNumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.colorCustomRadioButton = new System.Windows.Forms.RadioButton();
			this.colorSameAsMarkerRadioButton = new System.Windows.Forms.RadioButton();
			this.placementComboBox = new System.Windows.Forms.ComboBox();
			this.curvePlacementLabel = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.widthNumericUpDown)).BeginInit();
			this.SuspendLayout();
			// 
			// orderByLabel
			// 
			resources.ApplyResources(this.orderByLabel, "orderByLabel");
			this.orderByLabel.Name = "orderByLabel";
			// 
			// drawArrowsCheckBox
			// 
			resources.ApplyResources(this.drawArrowsCheckBox, "drawArrowsCheckBox");
			this.drawArrowsCheckBox.Name = "drawArrowsCheckBox";
			this.drawArrowsCheckBox.UseVisualStyleBackColor = true;
			this.drawArrowsCheckBox.CheckedChanged += new System.EventHandler(this.drawArrowsCheckBox_CheckedChanged);
			// 
			// orderByTrayControl
			// 
			this.orderByTrayControl.AllowDrop = true;
			resources.ApplyResources(this.orderByTrayControl, "orderByTrayControl");
			this.orderByTrayControl.BackColor = System.Drawing.Color.White;
			this.orderByTrayControl.BorderColor = System.Drawing.SystemColors.ActiveBorder;
			this.orderByTrayControl.Centered = false;
			this.orderByTrayControl.Name = "orderByTrayControl";
			this.orderByTrayControl.ShowBorder = true;
			this.orderByTrayControl.Vertical = false;
			// 
			// connectMarkersByLabel
			// 
			resources.ApplyResources(this.connectMarkersByLabel, "connectMarkersByLabel");
			this.connectMarkersByLabel.Name = "connectMarkersByLabel";
			// 
			// connectByTrayControl
			// 
			this.connectByTrayControl.AllowDrop = true;
			resources.ApplyResources(this.connectByTrayControl, "connectByTrayControl");
			this.connectByTrayControl.BackColor = System.Drawing.Color.White;
			this.connectByTrayControl.BorderColor = System.Drawing.SystemColors.ActiveBorder;
			this.connectByTrayControl.Centered = false;
			this.connectByTrayControl.Name = "connectByTrayControl";
			this.connectByTrayControl.ShowBorder = true;
			this.connectByTrayControl.Vertical = false;
			// 
			// colorComboBox
			// 
			this.colorComboBox.Color = System.Drawing.Color.Empty;
			this.colorComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.colorComboBox.DropDownHeight = 1;
			this.colorComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.colorComboBox.DropDownWidth = 1;
			this.colorComboBox.FormattingEnabled = true;
			resources.ApplyResources(this.colorComboBox, "colorComboBox");
			this.colorComboBox.Name = "colorComboBox";
			this.colorComboBox.ColorChanged += new System.EventHandler(this.colorComboBox_ColorChanged);
			// 
			// widthNumericUpDown
			// 
			resources.ApplyResources(this.widthNumericUpDown, "widthNumericUpDown");
			this.widthNumericUpDown.Maximum = new decimal(new int[] {
            6,
            0,
            0,
            0});
			this.widthNumericUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.widthNumericUpDown.Name = "widthNumericUpDown";
			this.widthNumericUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.widthNumericUpDown.ValueChanged += new System.EventHandler(this.widthNumericUpDown_ValueChanged);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// colorCustomRadioButton
			// 
			resources.ApplyResources(this.colorCustomRadioButton, "colorCustomRadioButton");
			this.colorCustomRadioButton.Name = "colorCustomRadioButton";
			this.colorCustomRadioButton.TabStop = true;
			this.colorCustomRadioButton.UseVisualStyleBackColor = true;
			this.colorCustomRadioButton.CheckedChanged += new System.EventHandler(this.colorCustomRadioButton_CheckedChanged);
			// 
			// colorSameAsMarkerRadioButton
			// 
			resources.ApplyResources(this.colorSameAsMarkerRadioButton, "colorSameAsMarkerRadioButton");
			this.colorSameAsMarkerRadioButton.Name = "colorSameAsMarkerRadioButton";
			this.colorSameAsMarkerRadioButton.TabStop = true;
			this.colorSameAsMarkerRadioButton.UseVisualStyleBackColor = true;
			this.colorSameAsMarkerRadioButton.CheckedChanged += new System.EventHandler(this.colorSameAsMarkerRadioButton_CheckedChanged);
			// 
			// placementComboBox
			// 
			this.placementComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.placementComboBox.FormattingEnabled = true;
			resources.ApplyResources(this.placementComboBox, "placementComboBox");
			this.placementComboBox.Name = "placementComboBox";
			this.placementComboBox.SelectedIndexChanged += new System.EventHandler(this.placementComboBox_SelectedIndexChanged);
			// 
			// curvePlacementLabel
			// 
			resources.ApplyResources(this.curvePlacementLabel, "curvePlacementLabel");
			this.curvePlacementLabel.Name = "curvePlacementLabel";
			// 
			// ScatterPlotLineConnectionPropertyPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.placementComboBox);
			this.Controls.Add(this.curvePlacementLabel);
			this.Controls.Add(this.colorCustomRadioButton);
			this.Controls.Add(this.colorSameAsMarkerRadioButton);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.widthNumericUpDown);
			this.Controls.Add(this.colorComboBox);
			this.Controls.Add(this.orderByTrayControl);
			this.Controls.Add(this.connectByTrayControl);
			this.Controls.Add(this.orderByLabel);
			this.Controls.Add(this.drawArrowsCheckBox);
			this.Controls.Add(this.connectMarkersByLabel);
			this.Name = "ScatterPlotLineConnectionPropertyPage";
			((System.ComponentModel.ISupportInitialize)(this.widthNumericUpDown)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

	}
}
