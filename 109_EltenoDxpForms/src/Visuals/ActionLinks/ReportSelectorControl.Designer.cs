namespace Elteno.Dxp.Forms.Visuals.ActionLinks
{
	partial class ReportSelectorControl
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

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReportSelectorControl));
			this.label1 = new System.Windows.Forms.Label();
			this.reportComboBox = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// reportComboBox
			// 
			resources.ApplyResources(this.reportComboBox, "reportComboBox");
			this.reportComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.reportComboBox.FormattingEnabled = true;
			this.reportComboBox.Name = "reportComboBox";
			this.reportComboBox.SelectedIndexChanged += new System.EventHandler(this.ReportComboBoxSelectedIndexChanged);
			// 
			// ReportSelectorControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.reportComboBox);
			this.Controls.Add(this.label1);
			this.Name = "ReportSelectorControl";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox reportComboBox;
	}
}
