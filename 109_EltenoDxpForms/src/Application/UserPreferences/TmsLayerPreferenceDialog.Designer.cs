namespace Elteno.Dxp.Forms.Application.UserPreferences
{
	partial class TmsLayerPreferenceDialog
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose( bool disposing )
		{
			if( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TmsLayerPreferenceDialog));
			this.helpProvider = new global::Elteno.Dxp.Forms.DxpHelpProvider();
			this.nameLabel = new System.Windows.Forms.Label();
			this.titleTextBox = new System.Windows.Forms.TextBox();
			this.copyrightTextLabel = new System.Windows.Forms.Label();
			this.copyrightTextBox = new System.Windows.Forms.TextBox();
			this.copyrightLinkTextBox = new System.Windows.Forms.TextBox();
			this.copyrightLinkLabel = new System.Windows.Forms.Label();
			this.helpButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.uriLabel = new System.Windows.Forms.Label();
			this.urlTextBox = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// nameLabel
			// 
			resources.ApplyResources(this.nameLabel, "nameLabel");
			this.nameLabel.Name = "nameLabel";
			this.helpProvider.SetShowHelp(this.nameLabel, ((bool)(resources.GetObject("nameLabel.ShowHelp"))));
			// 
			// titleTextBox
			// 
			resources.ApplyResources(this.titleTextBox, "titleTextBox");
			this.titleTextBox.Name = "titleTextBox";
			this.helpProvider.SetShowHelp(this.titleTextBox, ((bool)(resources.GetObject("titleTextBox.ShowHelp"))));
			this.titleTextBox.TextChanged += new System.EventHandler(this.TitleTextBoxTextChanged);
			// 
			// copyrightTextLabel
			// 
			resources.ApplyResources(this.copyrightTextLabel, "copyrightTextLabel");
			this.copyrightTextLabel.Name = "copyrightTextLabel";
			this.helpProvider.SetShowHelp(this.copyrightTextLabel, ((bool)(resources.GetObject("copyrightTextLabel.ShowHelp"))));
			// 
			// copyrightTextBox
			// 
			resources.ApplyResources(this.copyrightTextBox, "copyrightTextBox");
			this.copyrightTextBox.Name = "copyrightTextBox";
			this.helpProvider.SetShowHelp(this.copyrightTextBox, ((bool)(resources.GetObject("copyrightTextBox.ShowHelp"))));
			// 
			// copyrightLinkTextBox
			// 
			resources.ApplyResources(this.copyrightLinkTextBox, "copyrightLinkTextBox");
			this.copyrightLinkTextBox.Name = "copyrightLinkTextBox";
			this.helpProvider.SetShowHelp(this.copyrightLinkTextBox, ((bool)(resources.GetObject("copyrightLinkTextBox.ShowHelp"))));
			// 
			// copyrightLinkLabel
			// 
			resources.ApplyResources(this.copyrightLinkLabel, "copyrightLinkLabel");
			this.copyrightLinkLabel.Name = "copyrightLinkLabel";
			this.helpProvider.SetShowHelp(this.copyrightLinkLabel, ((bool)(resources.GetObject("copyrightLinkLabel.ShowHelp"))));
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpProvider.SetShowHelp(this.helpButton, ((bool)(resources.GetObject("helpButton.ShowHelp"))));
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new System.EventHandler(this.HelpButtonClick);
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.helpProvider.SetShowHelp(this.cancelButton, ((bool)(resources.GetObject("cancelButton.ShowHelp"))));
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Name = "okButton";
			this.helpProvider.SetShowHelp(this.okButton, ((bool)(resources.GetObject("okButton.ShowHelp"))));
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.OkButtonClick);
			// 
			// uriLabel
			// 
			resources.ApplyResources(this.uriLabel, "uriLabel");
			this.uriLabel.Name = "uriLabel";
			this.helpProvider.SetShowHelp(this.uriLabel, ((bool)(resources.GetObject("uriLabel.ShowHelp"))));
			// 
			// urlTextBox
			// 
			resources.ApplyResources(this.urlTextBox, "urlTextBox");
			this.urlTextBox.Name = "urlTextBox";
			this.helpProvider.SetShowHelp(this.urlTextBox, ((bool)(resources.GetObject("urlTextBox.ShowHelp"))));
			this.urlTextBox.TextChanged += new System.EventHandler(this.UrlTextBoxTextChanged);
			// 
			// TmsLayerPreferenceDialog
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.copyrightLinkLabel);
			this.Controls.Add(this.copyrightTextLabel);
			this.Controls.Add(this.uriLabel);
			this.Controls.Add(this.nameLabel);
			this.Controls.Add(this.copyrightLinkTextBox);
			this.Controls.Add(this.copyrightTextBox);
			this.Controls.Add(this.urlTextBox);
			this.Controls.Add(this.titleTextBox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TmsLayerPreferenceDialog";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private DxpHelpProvider helpProvider;
        private System.Windows.Forms.Label nameLabel;
        private System.Windows.Forms.TextBox titleTextBox;
        private System.Windows.Forms.Label copyrightTextLabel;
        private System.Windows.Forms.TextBox copyrightTextBox;
        private System.Windows.Forms.TextBox copyrightLinkTextBox;
        private System.Windows.Forms.Label copyrightLinkLabel;
        private System.Windows.Forms.Button helpButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Label uriLabel;
        private System.Windows.Forms.TextBox urlTextBox;
	}
}
