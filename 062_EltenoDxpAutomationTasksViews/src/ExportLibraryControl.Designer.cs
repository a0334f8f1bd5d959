namespace Elteno.Dxp.Automation.Tasks.Views
{
	using Elteno.Dxp.Automation.Tasks.Views.SubControls;
	/// <summary>
	/// View for exporting items to the library.
	/// </summary>
	internal partial class ExportLibraryControl
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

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

		#region Windows Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExportLibraryControl));
			this.libraryFolderLabel = new System.Windows.Forms.Label();
			this.fileNameTextBox = new System.Windows.Forms.TextBox();
			this.itemTypeComboBox = new System.Windows.Forms.ComboBox();
			this.exportItemsLabel = new System.Windows.Forms.Label();
			this.permissionsCheckBox = new System.Windows.Forms.CheckBox();
			this.fileNameLabel = new System.Windows.Forms.Label();
			this.libraryFolderTextBox = new System.Windows.Forms.TextBox();
			this.errorProvider = new InformationErrorProvider(this.components);
			this.libraryFolderBrowseButton = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// libraryFolderLabel
			// 
			resources.ApplyResources(this.libraryFolderLabel, "libraryFolderLabel");
			this.libraryFolderLabel.Name = "libraryFolderLabel";
			// 
			// fileNameTextBox
			// 
			resources.ApplyResources(this.fileNameTextBox, "fileNameTextBox");
			this.fileNameTextBox.Name = "fileNameTextBox";
			this.fileNameTextBox.TextChanged += new System.EventHandler(this.FileNameTextBoxTextChanged);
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
            resources.GetString("itemTypeComboBox.Items4")});
			this.itemTypeComboBox.Name = "itemTypeComboBox";
			this.itemTypeComboBox.SelectedIndexChanged += new System.EventHandler(this.ItemTypeComboBoxSelectedIndexChanged);
			// 
			// exportItemsLabel
			// 
			resources.ApplyResources(this.exportItemsLabel, "exportItemsLabel");
			this.exportItemsLabel.Name = "exportItemsLabel";
			// 
			// permissionsCheckBox
			// 
			resources.ApplyResources(this.permissionsCheckBox, "permissionsCheckBox");
			this.permissionsCheckBox.Name = "permissionsCheckBox";
			this.permissionsCheckBox.UseVisualStyleBackColor = true;
			this.permissionsCheckBox.CheckedChanged += new System.EventHandler(this.PermissionsCheckBoxCheckedChanged);
			// 
			// fileNameLabel
			// 
			resources.ApplyResources(this.fileNameLabel, "fileNameLabel");
			this.fileNameLabel.Name = "fileNameLabel";
			// 
			// libraryFolderTextBox
			// 
			resources.ApplyResources(this.libraryFolderTextBox, "libraryFolderTextBox");
			this.libraryFolderTextBox.Name = "libraryFolderTextBox";
			this.libraryFolderTextBox.TextChanged += new System.EventHandler(this.LibraryPathTextBoxTextChanged);
			//
			// errorProvider
			//
			this.errorProvider.ContainerControl = this;
			// 
			// libraryFolderBrowseButton
			// 
			resources.ApplyResources(this.libraryFolderBrowseButton, "libraryFolderBrowseButton");
			this.libraryFolderBrowseButton.Name = "libraryFolderBrowseButton";
			this.libraryFolderBrowseButton.UseVisualStyleBackColor = true;
			this.libraryFolderBrowseButton.Click += new System.EventHandler(this.LibraryFolderBrowseButtonClick);
			// 
			// ExportLibraryControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.libraryFolderBrowseButton);
			this.Controls.Add(this.libraryFolderTextBox);
			this.Controls.Add(this.fileNameLabel);
			this.Controls.Add(this.itemTypeComboBox);
			this.Controls.Add(this.exportItemsLabel);
			this.Controls.Add(this.permissionsCheckBox);
			this.Controls.Add(this.fileNameTextBox);
			this.Controls.Add(this.libraryFolderLabel);
			this.Name = "ExportLibraryControl";
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
		private System.Windows.Forms.Label libraryFolderLabel;
		private System.Windows.Forms.TextBox fileNameTextBox;
		private System.Windows.Forms.ComboBox itemTypeComboBox;
		private System.Windows.Forms.Label exportItemsLabel;
		private System.Windows.Forms.CheckBox permissionsCheckBox;
		private System.Windows.Forms.Label fileNameLabel;
		private System.Windows.Forms.TextBox libraryFolderTextBox;
		private InformationErrorProvider errorProvider;
		private System.Windows.Forms.Button libraryFolderBrowseButton;
	}
}
