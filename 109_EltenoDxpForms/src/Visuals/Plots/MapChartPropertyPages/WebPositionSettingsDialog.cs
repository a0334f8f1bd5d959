/*
 * A fixed-size dialog with four text boxes for the low and high x and y positions over a map
 * background image, plus OK, Cancel and Help buttons; OK and Cancel close it with their dialog
 * results through AcceptButton and CancelButton.
 */
using System;
using System.Windows.Forms;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Visuals.Plots.MapChartPropertyPages
{
	[DoNotUseOutsideAssembly]
	internal class WebPositionSettingsDialog : Form
	{
		private System.ComponentModel.IContainer components;
		private DxpHelpProvider helpProvider1;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button helpButton;
		private System.Windows.Forms.Button imageDefaultButton;
		private System.Windows.Forms.Panel imagePanel;
		private System.Windows.Forms.Label positionLabel;
		private System.Windows.Forms.TextBox yLowTextBox;
		private System.Windows.Forms.TextBox xLowTextBox;
		private System.Windows.Forms.TextBox xHighTextBox;
		private System.Windows.Forms.TextBox yHighTextBox;
		private System.Windows.Forms.Label yHighLabel;
		private System.Windows.Forms.Label yLowLabel;
		private System.Windows.Forms.Label xLowLabel;
		private System.Windows.Forms.Label xHighLabel;
		private System.Windows.Forms.ErrorProvider errorProvider1;

		public WebPositionSettingsDialog()
		{
			InitializeComponent();
		}

		private void HelpButtonClick(object sender, EventArgs e)
		{
			// Looks up the keyword stored for the form itself, not for the help button, so the
			// topic follows the form's "$this.HelpKeyword" resource.
			Help.ShowHelp(this, helpProvider1.HelpNamespace, HelpNavigator.TopicId, helpProvider1.GetHelpKeyword(this));
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Layout, text and each control's ShowHelp flag come from the form's resources.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WebPositionSettingsDialog));
			this.cancelButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.helpButton = new System.Windows.Forms.Button();
			this.imageDefaultButton = new System.Windows.Forms.Button();
			this.imagePanel = new System.Windows.Forms.Panel();
			this.positionLabel = new System.Windows.Forms.Label();
			this.yLowTextBox = new System.Windows.Forms.TextBox();
			this.xLowTextBox = new System.Windows.Forms.TextBox();
			this.xHighTextBox = new System.Windows.Forms.TextBox();
			this.yHighTextBox = new System.Windows.Forms.TextBox();
			this.yHighLabel = new System.Windows.Forms.Label();
			this.yLowLabel = new System.Windows.Forms.Label();
			this.xLowLabel = new System.Windows.Forms.Label();
			this.xHighLabel = new System.Windows.Forms.Label();
			this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
			this.helpProvider1 = new DxpHelpProvider();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
			this.SuspendLayout();
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.helpProvider1.SetShowHelp(this.cancelButton, ((bool)(resources.GetObject("cancelButton.ShowHelp"))));
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Name = "okButton";
			this.helpProvider1.SetShowHelp(this.okButton, ((bool)(resources.GetObject("okButton.ShowHelp"))));
			this.okButton.UseVisualStyleBackColor = true;
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpProvider1.SetHelpKeyword(this.helpButton, resources.GetString("helpButton.HelpKeyword"));
			this.helpButton.Name = "helpButton";
			this.helpProvider1.SetShowHelp(this.helpButton, ((bool)(resources.GetObject("helpButton.ShowHelp"))));
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new System.EventHandler(this.HelpButtonClick);
			// 
			// imageDefaultButton
			// 
			resources.ApplyResources(this.imageDefaultButton, "imageDefaultButton");
			this.imageDefaultButton.Name = "imageDefaultButton";
			this.helpProvider1.SetShowHelp(this.imageDefaultButton, ((bool)(resources.GetObject("imageDefaultButton.ShowHelp"))));
			this.imageDefaultButton.UseVisualStyleBackColor = true;
			// 
			// imagePanel
			// 
			this.imagePanel.BackgroundImage = Resources.MapImageBackground;
			resources.ApplyResources(this.imagePanel, "imagePanel");
			this.imagePanel.Name = "imagePanel";
			this.helpProvider1.SetShowHelp(this.imagePanel, ((bool)(resources.GetObject("imagePanel.ShowHelp"))));
			// 
			// positionLabel
			// 
			resources.ApplyResources(this.positionLabel, "positionLabel");
			this.positionLabel.Name = "positionLabel";
			this.helpProvider1.SetShowHelp(this.positionLabel, ((bool)(resources.GetObject("positionLabel.ShowHelp"))));
			// 
			// yLowTextBox
			// 
			resources.ApplyResources(this.yLowTextBox, "yLowTextBox");
			this.yLowTextBox.Name = "yLowTextBox";
			this.helpProvider1.SetShowHelp(this.yLowTextBox, ((bool)(resources.GetObject("yLowTextBox.ShowHelp"))));
			// 
			// xLowTextBox
			// 
			resources.ApplyResources(this.xLowTextBox, "xLowTextBox");
			this.xLowTextBox.Name = "xLowTextBox";
			this.helpProvider1.SetShowHelp(this.xLowTextBox, ((bool)(resources.GetObject("xLowTextBox.ShowHelp"))));
			// 
			// xHighTextBox
			// 
			resources.ApplyResources(this.xHighTextBox, "xHighTextBox");
			this.xHighTextBox.Name = "xHighTextBox";
			this.helpProvider1.SetShowHelp(this.xHighTextBox, ((bool)(resources.GetObject("xHighTextBox.ShowHelp"))));
			// 
			// yHighTextBox
			// 
			resources.ApplyResources(this.yHighTextBox, "yHighTextBox");
			this.yHighTextBox.Name = "yHighTextBox";
			this.helpProvider1.SetShowHelp(this.yHighTextBox, ((bool)(resources.GetObject("yHighTextBox.ShowHelp"))));
			// 
			// yHighLabel
			// 
			resources.ApplyResources(this.yHighLabel, "yHighLabel");
			this.yHighLabel.Name = "yHighLabel";
			this.helpProvider1.SetShowHelp(this.yHighLabel, ((bool)(resources.GetObject("yHighLabel.ShowHelp"))));
			// 
			// yLowLabel
			// 
			resources.ApplyResources(this.yLowLabel, "yLowLabel");
			this.yLowLabel.Name = "yLowLabel";
			this.helpProvider1.SetShowHelp(this.yLowLabel, ((bool)(resources.GetObject("yLowLabel.ShowHelp"))));
			// 
			// xLowLabel
			// 
			resources.ApplyResources(this.xLowLabel, "xLowLabel");
			this.xLowLabel.Name = "xLowLabel";
			this.helpProvider1.SetShowHelp(this.xLowLabel, ((bool)(resources.GetObject("xLowLabel.ShowHelp"))));
			// 
			// xHighLabel
			// 
			resources.ApplyResources(this.xHighLabel, "xHighLabel");
			this.xHighLabel.Name = "xHighLabel";
			this.helpProvider1.SetShowHelp(this.xHighLabel, ((bool)(resources.GetObject("xHighLabel.ShowHelp"))));
			// 
			// errorProvider1
			// 
			this.errorProvider1.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
			this.errorProvider1.ContainerControl = this;
			// 
			// helpProvider1
			// 
			resources.ApplyResources(this.helpProvider1, "helpProvider1");
			// 
			// WebPositionSettingsDialog
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.imageDefaultButton);
			this.Controls.Add(this.imagePanel);
			this.Controls.Add(this.positionLabel);
			this.Controls.Add(this.yLowTextBox);
			this.Controls.Add(this.xLowTextBox);
			this.Controls.Add(this.xHighTextBox);
			this.Controls.Add(this.yHighTextBox);
			this.Controls.Add(this.yHighLabel);
			this.Controls.Add(this.yLowLabel);
			this.Controls.Add(this.xLowLabel);
			this.Controls.Add(this.xHighLabel);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.helpButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.helpProvider1.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider1.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "WebPositionSettingsDialog";
			this.helpProvider1.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowInTaskbar = false;
			((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
