/*
 * Edits a calculated value's value axis: a tray control is bound to the axis and a style rules
 * control to its Rules. Both are set up once in the constructor, and no model trigger is
 * subscribed, so the page has no refresh path of its own.
 */
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Forms.Visuals.Plots.Miniatures {
	class CalculatedValuePropertyPage : PropertyPage {
		readonly CalculatedValueMiniatureVisualization model;

		System.ComponentModel.IContainer components;
		AxisTrayControl valueAxisTrayControl;
		Label valueAxisLabel;
		StyleRulesControl styleRulesControl;
		Label rulesLabel;

		public CalculatedValuePropertyPage(CalculatedValueMiniatureVisualization model, string topicId)
			: base(topicId) {
			InitializeComponent();
			this.model = model;

			this.styleRulesControl.Initialize(this.model.ValueAxis.Rules, true, false, true, "117030");
			// AutoSize is cleared before Init binds the tray to the axis.
			this.valueAxisTrayControl.AutoSize = false;
			this.valueAxisTrayControl.Init(this.model.ValueAxis);

		}

		// Don't delete. Needed by WindowsFormsDesigner.
		CalculatedValuePropertyPage() {
			// The model stays null here, so no axis is bound to the tray or rules controls.
			InitializeComponent();
		}

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CalculatedValuePropertyPage));
			this.valueAxisTrayControl = new AxisTrayControl();
			this.valueAxisLabel = new Label();
			this.styleRulesControl = new StyleRulesControl();
			this.rulesLabel = new Label();
			this.SuspendLayout();
			// 
			// valueAxisTrayControl
			// 
			this.valueAxisTrayControl.AllowDrop = true;
			resources.ApplyResources(this.valueAxisTrayControl, "valueAxisTrayControl");
			this.valueAxisTrayControl.BackColor = Color.White;
			this.valueAxisTrayControl.BorderColor = SystemColors.ActiveBorder;
			this.valueAxisTrayControl.Centered = false;
			this.valueAxisTrayControl.ExcludeExpressionAlias = false;
			this.valueAxisTrayControl.Name = "valueAxisTrayControl";
			this.valueAxisTrayControl.ShowBorder = true;
			this.valueAxisTrayControl.ShowCumulativeSum = false;
			this.valueAxisTrayControl.Vertical = false;
			// 
			// valueAxisLabel
			// 
			resources.ApplyResources(this.valueAxisLabel, "valueAxisLabel");
			this.valueAxisLabel.Name = "valueAxisLabel";
			// 
			// styleRulesControl
			// 
			resources.ApplyResources(this.styleRulesControl, "styleRulesControl");
			this.styleRulesControl.Name = "styleRulesControl";
			// 
			// rulesLabel
			// 
			resources.ApplyResources(this.rulesLabel, "rulesLabel");
			this.rulesLabel.Name = "rulesLabel";
			// 
			// CalculatedValuePropertyPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.rulesLabel);
			this.Controls.Add(this.styleRulesControl);
			this.Controls.Add(this.valueAxisTrayControl);
			this.Controls.Add(this.valueAxisLabel);
			this.Name = "CalculatedValuePropertyPage";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
