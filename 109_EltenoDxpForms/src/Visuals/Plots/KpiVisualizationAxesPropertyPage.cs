/*
 * Lets the user edit the axes of a KPI visualization: four axis tray controls are bound to the
 * model's tile, X, Y and comparative axes. A checkbox controls whether the X label shows in tiles,
 * and two buttons open advanced settings dialogs for the X and tile axes. The constructor builds
 * the controls, binds each tray to its axis, and registers a trigger on the Y axis that re-syncs
 * the page through UpdateControls. OnUpdateControls copies model state into the checkbox. The
 * checkbox handler writes back to the model only when IsUpdating is false, so a programmatic
 * refresh is not echoed back into the model.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application.ExpressionAdapter;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots {
	/// <summary>
	/// Represents the axes property page for the KPI visualization.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class KpiVisualizationAxesPropertyPage : PropertyPage {
		private readonly KpiVisualization model;
		private System.ComponentModel.IContainer components;
		private Label comparativeValueLabel;
		private AxisTrayControl performanceAxisTrayControl;
		private AxisTrayControl tileAxisTrayControl;
		private Button buttonTileSettings;
		private Label label1;
		private AxisTrayControl yAxisTrayControl;
		private Label yAxisLabel;
		private AxisTrayControl xAxisTrayControl;
		private Button xAxisSettingsButton;
		private Label xAxisLabel;
		private CheckBox showTimeLabelInTileCheckBox;
		private LabelWithDivider dividerLabel;

		/// <summary>
		/// Initializes a new instance of the <see cref="KpiVisualizationAxesPropertyPage" /> class.
		/// </summary>
		////<param name="model">the model to use</param>
		////<param name="topicId">the default help topic</param>
		public KpiVisualizationAxesPropertyPage(KpiVisualization model, string topicId)
			: base(topicId) {

			// InitializeComponent creates the tray and checkbox fields, so it must run before any
			// of the lines below that touch them.
			InitializeComponent();

			this.model = model;

			// AutoSize is turned off after the designer resources have been applied, so each tray
			// keeps its laid-out size instead of resizing to fit its content.
			tileAxisTrayControl.AutoSize = false;
			xAxisTrayControl.AutoSize = false;
			yAxisTrayControl.AutoSize = false;
			performanceAxisTrayControl.AutoSize = false;

			tileAxisTrayControl.Init(this.model.TileAxis);
			xAxisTrayControl.Init(this.model.XAxis);
			yAxisTrayControl.Init(this.model.YAxis);
			performanceAxisTrayControl.Init(this.model.ComparativeAxis);

			// The trigger fires when the Y axis changes its IndividualScaling or PlotExpression
			// property, and the page then refreshes its controls.
			Trigger axisTrigger = Trigger.CreatePropertyTrigger(model.YAxis, SparklineYAxisBase.PropertyNames.IndividualScaling, Axis.PropertyNames.PlotExpression);
			EventManager.AddEventHandler(UpdateControls, axisTrigger);

			// Syncs the controls once up front, because the trigger only fires on later changes.
			UpdateControls();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="KpiVisualizationAxesPropertyPage"/> class.
		/// </summary>
		private KpiVisualizationAxesPropertyPage() {
			// Builds the controls only; the model stays null and no tray is bound to an axis.
			InitializeComponent();
		}

		/// <summary>
		/// Called when the page is constructed or when it is re-activated using a different page proxy.
		/// </summary>
		protected override void OnUpdateControls() {
			base.OnUpdateControls();

			showTimeLabelInTileCheckBox.Checked = model.ShowXLabelInTile;
		}

		private void XAxisSettingsButtonClick(object sender, EventArgs e) {
			// The modal dialog edits model.XAxis directly with this page as owner, and its result
			// is ignored; the using block disposes the dialog after it closes.
			using (AxisAdvancedSettingsDialog settingsDialog = new AxisAdvancedSettingsDialog(model.XAxis))
				settingsDialog.ShowDialog(this);
		}

		private void TileAxisSettingsButtonClick(object sender, EventArgs e) {
			using (AxisAdvancedSettingsDialog settingsDialog = new AxisAdvancedSettingsDialog(model.TileAxis))
				settingsDialog.ShowDialog(this);
		}

		private void ShowTimeLabelInTileCheckBoxCheckedChanged(object sender, EventArgs e) {
			// Setting Checked in OnUpdateControls raises this event, and the guard keeps that
			// refresh from writing the same value back to the model.
			if(IsUpdating) return;
			model.ShowXLabelInTile = showTimeLabelInTileCheckBox.Checked;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(KpiVisualizationAxesPropertyPage));
			this.comparativeValueLabel = new System.Windows.Forms.Label();
			this.performanceAxisTrayControl = new Elteno.Dxp.Forms.Visuals.AxisTrayControl();
			this.tileAxisTrayControl = new Elteno.Dxp.Forms.Visuals.AxisTrayControl();
			this.buttonTileSettings = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.yAxisTrayControl = new Elteno.Dxp.Forms.Visuals.AxisTrayControl();
			this.yAxisLabel = new System.Windows.Forms.Label();
			this.xAxisTrayControl = new Elteno.Dxp.Forms.Visuals.AxisTrayControl();
			this.xAxisSettingsButton = new System.Windows.Forms.Button();
			this.xAxisLabel = new System.Windows.Forms.Label();
			this.showTimeLabelInTileCheckBox = new System.Windows.Forms.CheckBox();
			this.dividerLabel = new Elteno.Dxp.Forms.Visuals.LabelWithDivider();
			this.SuspendLayout();
			// 
			// comparativeValueLabel
			// 
			resources.ApplyResources(this.comparativeValueLabel, "comparativeValueLabel");
			this.comparativeValueLabel.Name = "comparativeValueLabel";
			// 
			// performanceAxisTrayControl
			// 
			this.performanceAxisTrayControl.AllowDrop = true;
			resources.ApplyResources(this.performanceAxisTrayControl, "performanceAxisTrayControl");
			this.performanceAxisTrayControl.BackColor = System.Drawing.Color.White;
			this.performanceAxisTrayControl.BorderColor = System.Drawing.SystemColors.ActiveBorder;
			this.performanceAxisTrayControl.Centered = false;
			this.performanceAxisTrayControl.DisplayExpression = false;
			this.performanceAxisTrayControl.ExcludeExpressionAlias = false;
			this.performanceAxisTrayControl.Name = "performanceAxisTrayControl";
			this.performanceAxisTrayControl.PreventDrag = false;
			this.performanceAxisTrayControl.ShowBorder = true;
			this.performanceAxisTrayControl.ShowCumulativeSum = false;
			this.performanceAxisTrayControl.Vertical = false;
			// 
			// tileAxisTrayControl
			// 
			this.tileAxisTrayControl.AllowDrop = true;
			resources.ApplyResources(this.tileAxisTrayControl, "tileAxisTrayControl");
			this.tileAxisTrayControl.BackColor = System.Drawing.Color.White;
			this.tileAxisTrayControl.BorderColor = System.Drawing.SystemColors.ActiveBorder;
			this.tileAxisTrayControl.Centered = false;
			this.tileAxisTrayControl.DisplayExpression = false;
			this.tileAxisTrayControl.ExcludeExpressionAlias = false;
			this.tileAxisTrayControl.Name = "tileAxisTrayControl";
			this.tileAxisTrayControl.PreventDrag = false;
			this.tileAxisTrayControl.ShowBorder = true;
			this.tileAxisTrayControl.ShowCumulativeSum = false;
			this.tileAxisTrayControl.Vertical = false;
			// 
			// buttonTileSettings
			// 
			resources.ApplyResources(this.buttonTileSettings, "buttonTileSettings");
			this.buttonTileSettings.Name = "buttonTileSettings";
			this.buttonTileSettings.UseVisualStyleBackColor = true;
			this.buttonTileSettings.Click += new System.EventHandler(this.TileAxisSettingsButtonClick);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// yAxisTrayControl
			// 
			this.yAxisTrayControl.AllowDrop = true;
			resources.ApplyResources(this.yAxisTrayControl, "yAxisTrayControl");
			this.yAxisTrayControl.BackColor = System.Drawing.Color.White;
			this.yAxisTrayControl.BorderColor = System.Drawing.SystemColors.ActiveBorder;
			this.yAxisTrayControl.Centered = false;
			this.yAxisTrayControl.DisplayExpression = false;
			this.yAxisTrayControl.ExcludeExpressionAlias = false;
			this.yAxisTrayControl.Name = "yAxisTrayControl";
			this.yAxisTrayControl.PreventDrag = false;
			this.yAxisTrayControl.ShowBorder = true;
			this.yAxisTrayControl.ShowCumulativeSum = false;
			this.yAxisTrayControl.Vertical = false;
			// 
			// yAxisLabel
			// 
			resources.ApplyResources(this.yAxisLabel, "yAxisLabel");
			this.yAxisLabel.Name = "yAxisLabel";
			// 
			// xAxisTrayControl
			// 
			this.xAxisTrayControl.AllowDrop = true;
			resources.ApplyResources(this.xAxisTrayControl, "xAxisTrayControl");
			this.xAxisTrayControl.BackColor = System.Drawing.Color.White;
			this.xAxisTrayControl.BorderColor = System.Drawing.SystemColors.ActiveBorder;
			this.xAxisTrayControl.Centered = false;
			this.xAxisTrayControl.DisplayExpression = false;
			this.xAxisTrayControl.ExcludeExpressionAlias = false;
			this.xAxisTrayControl.Name = "xAxisTrayControl";
			this.xAxisTrayControl.PreventDrag = false;
			this.xAxisTrayControl.ShowBorder = true;
			this.xAxisTrayControl.ShowCumulativeSum = false;
			this.xAxisTrayControl.Vertical = false;
			// 
			// xAxisSettingsButton
			// 
			resources.ApplyResources(this.xAxisSettingsButton, "xAxisSettingsButton");
			this.xAxisSettingsButton.Name = "xAxisSettingsButton";
			this.xAxisSettingsButton.UseVisualStyleBackColor = true;
			this.xAxisSettingsButton.Click += new System.EventHandler(this.XAxisSettingsButtonClick);
			// 
			// xAxisLabel
			// 
			resources.ApplyResources(this.xAxisLabel, "xAxisLabel");
			this.xAxisLabel.Name = "xAxisLabel";
			// 
			// showTimeLabelInTileCheckBox
			// 
			resources.ApplyResources(this.showTimeLabelInTileCheckBox, "showTimeLabelInTileCheckBox");
			this.showTimeLabelInTileCheckBox.Name = "showTimeLabelInTileCheckBox";
			this.showTimeLabelInTileCheckBox.UseVisualStyleBackColor = true;
			this.showTimeLabelInTileCheckBox.CheckedChanged += new System.EventHandler(this.ShowTimeLabelInTileCheckBoxCheckedChanged);
			// 
			// dividerLabel
			// 
			resources.ApplyResources(this.dividerLabel, "dividerLabel");
			this.dividerLabel.Name = "dividerLabel";
			// 
			// KpiVisualizationAxesPropertyPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.dividerLabel);
			this.Controls.Add(this.showTimeLabelInTileCheckBox);
			this.Controls.Add(this.comparativeValueLabel);
			this.Controls.Add(this.performanceAxisTrayControl);
			this.Controls.Add(this.tileAxisTrayControl);
			this.Controls.Add(this.buttonTileSettings);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.yAxisTrayControl);
			this.Controls.Add(this.yAxisLabel);
			this.Controls.Add(this.xAxisTrayControl);
			this.Controls.Add(this.xAxisSettingsButton);
			this.Controls.Add(this.xAxisLabel);
			this.Name = "KpiVisualizationAxesPropertyPage";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
