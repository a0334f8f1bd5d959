namespace Elteno.Dxp.Forms.Data.DataProperties
{
	partial class ColumnSelectionDialog
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button helpButton;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox propertyComboBox;
		private System.Windows.Forms.Button newPropertyButton;
		private System.Windows.Forms.Panel columnSelectorPanel;
		private DxpHelpProvider helpProvider;

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ColumnSelectionDialog));
			this.helpButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.propertyComboBox = new System.Windows.Forms.ComboBox();
			this.newPropertyButton = new System.Windows.Forms.Button();
			this.columnSelectorPanel = new System.Windows.Forms.Panel();
			this.helpProvider = new DxpHelpProvider();
			this.SuspendLayout();
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new System.EventHandler(this.HelpButton_Click);
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Name = "okButton";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.OkButton_Click);
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// propertyComboBox
			// 
			resources.ApplyResources(this.propertyComboBox, "propertyComboBox");
			this.propertyComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.propertyComboBox.FormattingEnabled = true;
			this.propertyComboBox.Name = "propertyComboBox";
			this.propertyComboBox.SelectedIndexChanged += new System.EventHandler(this.PropertyComboBox_SelectedIndexChanged);
			// 
			// newPropertyButton
			// 
			resources.ApplyResources(this.newPropertyButton, "newPropertyButton");
			this.newPropertyButton.Name = "newPropertyButton";
			this.newPropertyButton.UseVisualStyleBackColor = true;
			this.newPropertyButton.Click += new System.EventHandler(this.NewPropertyButton_Click);
			// 
			// columnSelectorPanel
			// 
			resources.ApplyResources(this.columnSelectorPanel, "columnSelectorPanel");
			this.columnSelectorPanel.Name = "columnSelectorPanel";
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// ColumnSelectionDialog
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.columnSelectorPanel);
			this.Controls.Add(this.newPropertyButton);
			this.Controls.Add(this.propertyComboBox);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.helpButton);
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ColumnSelectionDialog";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
