namespace Elteno.Dxp.Data.Adapters.Essbase.InstallerBuilder
{
	partial class OracleEssbaseClientFoundControl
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OracleEssbaseClientFoundControl));
			this.topPanel = new System.Windows.Forms.Panel();
			this.label4 = new System.Windows.Forms.Label();
			this.downloadLinkLabel = new System.Windows.Forms.LinkLabel();
			this.label3 = new System.Windows.Forms.Label();
			this.oracleEpmHomeDirectoryControl = new OracleEpmHomeDirectoryControl();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.topPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// topPanel
			// 
			this.topPanel.Controls.Add(this.label4);
			this.topPanel.Controls.Add(this.downloadLinkLabel);
			this.topPanel.Controls.Add(this.label3);
			this.topPanel.Controls.Add(this.oracleEpmHomeDirectoryControl);
			this.topPanel.Controls.Add(this.label2);
			this.topPanel.Controls.Add(this.label1);
			resources.ApplyResources(this.topPanel, "topPanel");
			this.topPanel.Name = "topPanel";
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// downloadLinkLabel
			// 
			resources.ApplyResources(this.downloadLinkLabel, "downloadLinkLabel");
			this.downloadLinkLabel.Name = "downloadLinkLabel";
			this.downloadLinkLabel.TabStop = true;
			this.downloadLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.HandleDownloadLinkLabelLinkClicked);
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// oracleEpmHomeDirectoryControl
			// 
			resources.ApplyResources(this.oracleEpmHomeDirectoryControl, "oracleEpmHomeDirectoryControl");
			this.oracleEpmHomeDirectoryControl.Name = "oracleEpmHomeDirectoryControl";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// OracleEssbaseClientFoundControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.topPanel);
			this.Name = "OracleEssbaseClientFoundControl";
			this.topPanel.ResumeLayout(false);
			this.topPanel.PerformLayout();
			this.ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.Panel topPanel;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private OracleEpmHomeDirectoryControl oracleEpmHomeDirectoryControl;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.LinkLabel downloadLinkLabel;
		private System.Windows.Forms.Label label4;
	}
}
