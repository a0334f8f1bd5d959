using System;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Visuals.Plots.MapChartPropertyPages
{
	partial class LayerGeneralPropertyPage
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		private System.Windows.Forms.TextBox titleTextBox;
		private System.Windows.Forms.Label titleLabel;
		private System.Windows.Forms.Label transparencyLabel;
		private System.Windows.Forms.TrackBar transparencyTrackBar;

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof (LayerGeneralPropertyPage));
			this.titleTextBox = new System.Windows.Forms.TextBox();
			this.titleLabel = new System.Windows.Forms.Label();
			this.transparencyLabel = new System.Windows.Forms.Label();
			this.transparencyTrackBar = new System.Windows.Forms.TrackBar();
			((System.ComponentModel.ISupportInitialize)(this.transparencyTrackBar)).BeginInit();
			this.SuspendLayout();
			// 
			// titleTextBox
			// 
			resources.ApplyResources(this.titleTextBox, "titleTextBox");
			this.titleTextBox.Name = "titleTextBox";
			this.titleTextBox.TextChanged += new System.EventHandler(this.DisplayNameTextBoxTextChanged);
			// 
			// titleLabel
			// 
			resources.ApplyResources(this.titleLabel, "titleLabel");
			this.titleLabel.Name = "titleLabel";
			// 
			// transparencyLabel
			// 
			resources.ApplyResources(this.transparencyLabel, "transparencyLabel");
			this.transparencyLabel.Name = "transparencyLabel";
			// 
			// transparencyTrackBar
			// 
			resources.ApplyResources(this.transparencyTrackBar, "transparencyTrackBar");
			this.transparencyTrackBar.LargeChange = 10;
			this.transparencyTrackBar.Maximum = 100;
			this.transparencyTrackBar.Name = "transparencyTrackBar";
			this.transparencyTrackBar.TickFrequency = 10;
			this.transparencyTrackBar.TickStyle = System.Windows.Forms.TickStyle.None;
			this.transparencyTrackBar.Scroll += new System.EventHandler(this.TransparencyTrackBar_Scroll);
			// 
			// LayerGeneralPropertyPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.transparencyLabel);
			this.Controls.Add(this.transparencyTrackBar);
			this.Controls.Add(this.titleTextBox);
			this.Controls.Add(this.titleLabel);
			this.Name = "LayerGeneralPropertyPage";
			((System.ComponentModel.ISupportInitialize)(this.transparencyTrackBar)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
	}
}
