namespace Elteno.Dxp.Forms.Application.UserPreferences
{
	partial class DefaultRendererEditDialog
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button helpButton;
		private System.Windows.Forms.Label contentTypeLabel;
		private System.Windows.Forms.TextBox contentTypeTextBox;
		private System.Windows.Forms.Label defaultRendererLabel;
		private System.Windows.Forms.ComboBox defaultRendererComboBox;
		private System.Windows.Forms.Button settingsButton;
		private System.Windows.Forms.ErrorProvider errorProvider;
		private DxpHelpProvider helpProvider;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
		/// Required method for Designer support.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DefaultRendererEditDialog));
			this.cancelButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.helpButton = new System.Windows.Forms.Button();
			this.contentTypeLabel = new System.Windows.Forms.Label();
			this.contentTypeTextBox = new System.Windows.Forms.TextBox();
			this.defaultRendererLabel = new System.Windows.Forms.Label();
			this.defaultRendererComboBox = new System.Windows.Forms.ComboBox();
			this.settingsButton = new System.Windows.Forms.Button();
			this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.helpProvider = new DxpHelpProvider();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.CausesValidation = false;
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.helpProvider.SetHelpKeyword(this.cancelButton, resources.GetString("cancelButton.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this.cancelButton, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("cancelButton.HelpNavigator"))));
			this.cancelButton.Name = "cancelButton";
			this.helpProvider.SetShowHelp(this.cancelButton, ((bool)(resources.GetObject("cancelButton.ShowHelp"))));
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.helpProvider.SetHelpKeyword(this.okButton, resources.GetString("okButton.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this.okButton, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("okButton.HelpNavigator"))));
			this.okButton.Name = "okButton";
			this.helpProvider.SetShowHelp(this.okButton, ((bool)(resources.GetObject("okButton.ShowHelp"))));
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpProvider.SetHelpKeyword(this.helpButton, resources.GetString("helpButton.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this.helpButton, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("helpButton.HelpNavigator"))));
			this.helpButton.Name = "helpButton";
			this.helpProvider.SetShowHelp(this.helpButton, ((bool)(resources.GetObject("helpButton.ShowHelp"))));
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
			// 
			// contentTypeLabel
			// 
			resources.ApplyResources(this.contentTypeLabel, "contentTypeLabel");
			this.helpProvider.SetHelpKeyword(this.contentTypeLabel, resources.GetString("contentTypeLabel.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this.contentTypeLabel, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("contentTypeLabel.HelpNavigator"))));
			this.contentTypeLabel.Name = "contentTypeLabel";
			this.helpProvider.SetShowHelp(this.contentTypeLabel, ((bool)(resources.GetObject("contentTypeLabel.ShowHelp"))));
			// 
			// contentTypeTextBox
			// 
			resources.ApplyResources(this.contentTypeTextBox, "contentTypeTextBox");
			this.helpProvider.SetHelpKeyword(this.contentTypeTextBox, resources.GetString("contentTypeTextBox.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this.contentTypeTextBox, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("contentTypeTextBox.HelpNavigator"))));
			this.contentTypeTextBox.Name = "contentTypeTextBox";
			this.helpProvider.SetShowHelp(this.contentTypeTextBox, ((bool)(resources.GetObject("contentTypeTextBox.ShowHelp"))));
			this.contentTypeTextBox.TextChanged += new System.EventHandler(this.contentTypeTextBox_TextChanged);
			this.contentTypeTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.contentTypeTextBox_Validating);
			// 
			// defaultRendererLabel
			// 
			resources.ApplyResources(this.defaultRendererLabel, "defaultRendererLabel");
			this.helpProvider.SetHelpKeyword(this.defaultRendererLabel, resources.GetString("defaultRendererLabel.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this.defaultRendererLabel, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("defaultRendererLabel.HelpNavigator"))));
			this.defaultRendererLabel.Name = "defaultRendererLabel";
			this.helpProvider.SetShowHelp(this.defaultRendererLabel, ((bool)(resources.GetObject("defaultRendererLabel.ShowHelp"))));
			// 
			// defaultRendererComboBox
			// 
			resources.ApplyResources(this.defaultRendererComboBox, "defaultRendererComboBox");
			this.defaultRendererComboBox.DisplayMember = "DisplayName";
			this.defaultRendererComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.defaultRendererComboBox.FormattingEnabled = true;
			this.helpProvider.SetHelpKeyword(this.defaultRendererComboBox, resources.GetString("defaultRendererComboBox.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this.defaultRendererComboBox, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("defaultRendererComboBox.HelpNavigator"))));
			this.defaultRendererComboBox.Name = "defaultRendererComboBox";
			this.helpProvider.SetShowHelp(this.defaultRendererComboBox, ((bool)(resources.GetObject("defaultRendererComboBox.ShowHelp"))));
			this.defaultRendererComboBox.SelectedIndexChanged += new System.EventHandler(this.defaultRendererComboBox_SelectedIndexChanged);
			// 
			// settingsButton
			// 
			resources.ApplyResources(this.settingsButton, "settingsButton");
			this.helpProvider.SetHelpKeyword(this.settingsButton, resources.GetString("settingsButton.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this.settingsButton, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("settingsButton.HelpNavigator"))));
			this.settingsButton.Name = "settingsButton";
			this.helpProvider.SetShowHelp(this.settingsButton, ((bool)(resources.GetObject("settingsButton.ShowHelp"))));
			this.settingsButton.UseVisualStyleBackColor = true;
			this.settingsButton.Click += new System.EventHandler(this.settingsButton_Click);
			// 
			// errorProvider
			// 
			this.errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
			this.errorProvider.ContainerControl = this;
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// DefaultRendererEditDialog
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.settingsButton);
			this.Controls.Add(this.defaultRendererComboBox);
			this.Controls.Add(this.defaultRendererLabel);
			this.Controls.Add(this.contentTypeTextBox);
			this.Controls.Add(this.contentTypeLabel);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.helpButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DefaultRendererEditDialog";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Load += new System.EventHandler(this.DefaultRendererEditDialog_Load);
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
