/*
 * Designer half of the web page panel dialog. It creates the labels, buttons and two multiline
 * text boxes, loads their text and layout from resources, and wires the help, text-change and
 * OK/Cancel behavior.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Forms.Application;

namespace Elteno.Dxp.Forms.Visuals
{
	partial class EditWebPagePanelDialog
	{
		private IContainer components;
		private Label label1;
		private Button helpButton;
		private Button cancelButton;
		private Button okButton;
		private DxpHelpProvider helpProvider;
		/// <summary>
		/// Read-only list of allowed URL patterns, filled or hidden by the constructor.
		/// </summary>
		private MultilineTextbox allowedBaseUrlTextbox;
		private Label allowedBaseUrlsLabel;
		private MultilineTextbox configurationTextBox;
		
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(EditWebPagePanelDialog));
			this.label1 = new System.Windows.Forms.Label();
			this.helpButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.allowedBaseUrlsLabel = new System.Windows.Forms.Label();
            this.configurationTextBox = new MultilineTextbox();
            this.allowedBaseUrlTextbox = new MultilineTextbox();
			this.helpProvider = new Elteno.Dxp.Forms.DxpHelpProvider();
			this.SuspendLayout();
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new System.EventHandler(this.HelpButton_Click);
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Name = "okButton";
			this.okButton.UseVisualStyleBackColor = true;
			// 
			// allowedBaseUrlsLabel
			// 
			resources.ApplyResources(this.allowedBaseUrlsLabel, "allowedBaseUrlsLabel");
			this.allowedBaseUrlsLabel.Name = "allowedBaseUrlsLabel";
			// 
			// configurationTextBox
			// 
			this.configurationTextBox.AcceptsReturn = true;
			resources.ApplyResources(this.configurationTextBox, "configurationTextBox");
			this.configurationTextBox.Name = "configurationTextBox";
			this.configurationTextBox.TextChanged += new System.EventHandler(this.ConfigurationTextBoxTextChanged);
			// 
			// allowedBaseUrlTextbox
			// 
			this.allowedBaseUrlTextbox.AcceptsReturn = true;
			resources.ApplyResources(this.allowedBaseUrlTextbox, "allowedBaseUrlTextbox");
			this.allowedBaseUrlTextbox.Name = "allowedBaseUrlTextbox";
			this.allowedBaseUrlTextbox.ReadOnly = true;
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
			this.Controls.Add(this.allowedBaseUrlsLabel);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.configurationTextBox);
			this.Controls.Add(this.allowedBaseUrlTextbox);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
            this.Name = "EditWebPagePanelDialog";
            this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
