namespace Elteno.Dxp.Automation.Tasks.Views
{
	using Elteno.Dxp.Automation.Tasks.Views.SubControls;

	/// <summary>
	/// View for the Export Data to Library Task.
	/// </summary>
	internal partial class ExportDataToLibraryControl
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExportDataToLibraryControl));
			this.dataTableLabel = new System.Windows.Forms.Label();
			this.dataTableComboBox = new DataTableComboBox();
			this.errorProvider = new InformationErrorProvider(this.components);
			this.libraryPathLabel = new System.Windows.Forms.Label();
			this.libraryPathTextBox = new System.Windows.Forms.TextBox();
			this.browsLibraryButton = new System.Windows.Forms.Button();
			this.keywordsLabel = new System.Windows.Forms.Label();
			this.keywordsTextBox = new System.Windows.Forms.TextBox();
			this.descriptionLabel = new System.Windows.Forms.Label();
			this.descriptionTextBox = new System.Windows.Forms.TextBox();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// dataTableLabel
			// 
			resources.ApplyResources(this.dataTableLabel, "dataTableLabel");
			this.dataTableLabel.Name = "dataTableLabel";
			// 
			// dataTableComboBox
			// 
			resources.ApplyResources(this.dataTableComboBox, "dataTableComboBox");
			this.dataTableComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.dataTableComboBox.FormattingEnabled = true;
			this.dataTableComboBox.Name = "dataTableComboBox";
			this.TooltipControl.SetToolTip(this.dataTableComboBox, resources.GetString("dataTableComboBox.ToolTip"));
			this.dataTableComboBox.SelectedIndexChanged += new System.EventHandler(this.DataTableComboBoxSelectedIndexChanged);
			// 
			// errorProvider
			// 
			this.errorProvider.ContainerControl = this;
			// 
			// libraryPathLabel
			// 
			resources.ApplyResources(this.libraryPathLabel, "libraryPathLabel");
			this.libraryPathLabel.Name = "libraryPathLabel";
			// 
			// libraryPathTextBox
			// 
			resources.ApplyResources(this.libraryPathTextBox, "libraryPathTextBox");
			this.libraryPathTextBox.Name = "libraryPathTextBox";
			this.TooltipControl.SetToolTip(this.libraryPathTextBox, resources.GetString("libraryPathTextBox.ToolTip"));
			this.libraryPathTextBox.TextChanged += new System.EventHandler(this.LibraryPathTextBoxTextChanged);
			// 
			// browsLibraryButton
			// 
			resources.ApplyResources(this.browsLibraryButton, "browsLibraryButton");
			this.browsLibraryButton.Name = "browsLibraryButton";
			this.browsLibraryButton.UseVisualStyleBackColor = true;
			this.browsLibraryButton.Click += new System.EventHandler(this.BrowsLibraryButtonClick);
			// 
			// keywordsLabel
			// 
			resources.ApplyResources(this.keywordsLabel, "keywordsLabel");
			this.keywordsLabel.Name = "keywordsLabel";
			// 
			// keywordsTextBox
			// 
			resources.ApplyResources(this.keywordsTextBox, "keywordsTextBox");
			this.keywordsTextBox.Name = "keywordsTextBox";
			this.TooltipControl.SetToolTip(this.keywordsTextBox, resources.GetString("keywordsTextBox.ToolTip"));
			this.keywordsTextBox.TextChanged += new System.EventHandler(this.KeywordsTextBoxTextChanged);
			// 
			// descriptionLabel
			// 
			resources.ApplyResources(this.descriptionLabel, "descriptionLabel");
			this.descriptionLabel.Name = "descriptionLabel";
			// 
			// descriptionTextBox
			// 
			resources.ApplyResources(this.descriptionTextBox, "descriptionTextBox");
			this.descriptionTextBox.Name = "descriptionTextBox";
			this.TooltipControl.SetToolTip(this.descriptionTextBox, resources.GetString("descriptionTextBox.ToolTip"));
			this.descriptionTextBox.TextChanged += new System.EventHandler(this.DescriptionTextBoxTextChanged);
			// 
			// ExportDataToLibraryControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.browsLibraryButton);
			this.Controls.Add(this.descriptionTextBox);
			this.Controls.Add(this.keywordsTextBox);
			this.Controls.Add(this.descriptionLabel);
			this.Controls.Add(this.libraryPathTextBox);
			this.Controls.Add(this.keywordsLabel);
			this.Controls.Add(this.libraryPathLabel);
			this.Controls.Add(this.dataTableComboBox);
			this.Controls.Add(this.dataTableLabel);
			this.Name = "ExportDataToLibraryControl";
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label dataTableLabel;
		private DataTableComboBox dataTableComboBox;
		private InformationErrorProvider errorProvider;
		private System.Windows.Forms.Label libraryPathLabel;
		private System.Windows.Forms.Button browsLibraryButton;
		private System.Windows.Forms.TextBox libraryPathTextBox;
		private System.Windows.Forms.TextBox keywordsTextBox;
		private System.Windows.Forms.Label keywordsLabel;
		private System.Windows.Forms.TextBox descriptionTextBox;
		private System.Windows.Forms.Label descriptionLabel;
	}
}
