namespace Elteno.Dxp.Forms.Application.Library
{
	internal partial class ExportLibraryDialog
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox fileNameTextBox;
		private System.Windows.Forms.CheckBox permissionsCheckBox;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button helpButton;
		private DxpHelpProvider helpProvider;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox itemTypeComboBox;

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

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExportLibraryDialog));
			this.label1 = new System.Windows.Forms.Label();
			this.fileNameTextBox = new System.Windows.Forms.TextBox();
			this.permissionsCheckBox = new System.Windows.Forms.CheckBox();
			this.cancelButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.helpButton = new System.Windows.Forms.Button();
			this.helpProvider = new DxpHelpProvider();
			this.label2 = new System.Windows.Forms.Label();
			this.itemTypeComboBox = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// fileNameTextBox
			// 
			resources.ApplyResources(this.fileNameTextBox, "fileNameTextBox");
			this.fileNameTextBox.Name = "fileNameTextBox";
			this.fileNameTextBox.TextChanged += new System.EventHandler(this.fileNameTextBox_TextChanged);
			// 
			// permissionsCheckBox
			// 
			resources.ApplyResources(this.permissionsCheckBox, "permissionsCheckBox");
			this.permissionsCheckBox.Name = "permissionsCheckBox";
			this.permissionsCheckBox.UseVisualStyleBackColor = true;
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
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpProvider.SetShowHelp(this.helpButton, ((bool)(resources.GetObject("helpButton.ShowHelp"))));
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// itemTypeComboBox
			// 
			resources.ApplyResources(this.itemTypeComboBox, "itemTypeComboBox");
			this.itemTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.itemTypeComboBox.FormattingEnabled = true;
			this.itemTypeComboBox.Items.AddRange(new object[] {
			resources.GetString("itemTypeComboBox.Items"),
			resources.GetString("itemTypeComboBox.Items1"),
			resources.GetString("itemTypeComboBox.Items2"),
			resources.GetString("itemTypeComboBox.Items3"),
			resources.GetString("itemTypeComboBox.Items4"),
			resources.GetString("itemTypeComboBox.Items5"),
			resources.GetString("itemTypeComboBox.Items6"),
			resources.GetString("itemTypeComboBox.Items7"),
			resources.GetString("itemTypeComboBox.Items8")});
			this.itemTypeComboBox.Name = "itemTypeComboBox";
			// 
			// ExportLibraryDialog
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.itemTypeComboBox);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.permissionsCheckBox);
			this.Controls.Add(this.fileNameTextBox);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ExportLibraryDialog";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
