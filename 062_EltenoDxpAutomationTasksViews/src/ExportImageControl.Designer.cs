using Elteno.Dxp.Automation.Tasks.Views.SubControls;

namespace Elteno.Dxp.Automation.Tasks.Views
{
	/// <summary>
	/// View for the export image task.
	/// </summary>
	internal partial class ExportImageControl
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExportImageControl));
			this.label1 = new System.Windows.Forms.Label();
			this.DestinationPathTextBox = new System.Windows.Forms.TextBox();
			this.BrowseButton = new System.Windows.Forms.Button();
			this.VisualizationSelector = new VisualizationSelector();
			this.errorProvider = new InformationErrorProvider(this.components);
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// DestinationPathTextBox
			// 
			resources.ApplyResources(this.DestinationPathTextBox, "DestinationPathTextBox");
			this.DestinationPathTextBox.Name = "DestinationPathTextBox";
			this.TooltipControl.SetToolTip(this.DestinationPathTextBox, resources.GetString("DestinationPathTextBox.ToolTip"));
			this.DestinationPathTextBox.TextChanged += new System.EventHandler(this.DestinationPathTextBoxTextChanged);
			// 
			// BrowseButton
			// 
			resources.ApplyResources(this.BrowseButton, "BrowseButton");
			this.BrowseButton.Name = "BrowseButton";
			this.BrowseButton.UseVisualStyleBackColor = true;
			this.BrowseButton.Click += new System.EventHandler(this.BrowseButtonClick);
			// 
			// VisualizationSelector
			// 
			resources.ApplyResources(this.VisualizationSelector, "VisualizationSelector");
			this.VisualizationSelector.Name = "VisualizationSelector";
			// 
			// errorProvider
			//
			this.errorProvider.ContainerControl = this;
			// 
			// ExportImageControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.BrowseButton);
			this.Controls.Add(this.DestinationPathTextBox);
			this.Controls.Add(this.VisualizationSelector);
			this.Controls.Add(this.label1);
			this.Name = "ExportImageControl";
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox DestinationPathTextBox;
		private VisualizationSelector VisualizationSelector;
		private System.Windows.Forms.Button BrowseButton;
		private InformationErrorProvider errorProvider;
	}
}
