namespace Elteno.Dxp.Forms.Visuals.HtmlTextAreaSupport {
	partial class SelectionConstraintsDialog {
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button helpButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button okButton;
		private DxpHelpProvider helpProvider;
		private System.Windows.Forms.NumericUpDown minimumSelections;
		private System.Windows.Forms.NumericUpDown maximumSelections;
		private System.Windows.Forms.CheckBox minCheckBox;
		private System.Windows.Forms.CheckBox maxCheckBox;
		private System.Windows.Forms.ErrorProvider errorProvider;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectionConstraintsDialog));
			this.helpButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.helpProvider = new DxpHelpProvider();
			this.minimumSelections = new System.Windows.Forms.NumericUpDown();
			this.maximumSelections = new System.Windows.Forms.NumericUpDown();
			this.minCheckBox = new System.Windows.Forms.CheckBox();
			this.maxCheckBox = new System.Windows.Forms.CheckBox();
			this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			((System.ComponentModel.ISupportInitialize)(this.minimumSelections)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.maximumSelections)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
			this.SuspendLayout();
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
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// minimumSelections
			// 
			resources.ApplyResources(this.minimumSelections, "minimumSelections");
			this.minimumSelections.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
			this.minimumSelections.Name = "minimumSelections";
			// 
			// maximumSelections
			// 
			resources.ApplyResources(this.maximumSelections, "maximumSelections");
			this.maximumSelections.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
			this.maximumSelections.Name = "maximumSelections";
			// 
			// minCheckBox
			// 
			resources.ApplyResources(this.minCheckBox, "minCheckBox");
			this.minCheckBox.Name = "minCheckBox";
			this.minCheckBox.UseVisualStyleBackColor = true;
			// 
			// maxCheckBox
			// 
			resources.ApplyResources(this.maxCheckBox, "maxCheckBox");
			this.maxCheckBox.Name = "maxCheckBox";
			this.maxCheckBox.UseVisualStyleBackColor = true;
			// 
			// errorProvider
			// 
			this.errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
			this.errorProvider.ContainerControl = this;
			// 
			// SelectionConstraintsDialog
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.maxCheckBox);
			this.Controls.Add(this.minimumSelections);
			this.Controls.Add(this.minCheckBox);
			this.Controls.Add(this.maximumSelections);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.helpButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SelectionConstraintsDialog";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			((System.ComponentModel.ISupportInitialize)(this.minimumSelections)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.maximumSelections)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
