namespace Elteno.Dxp.Forms.WebView
{
	partial class PromptWebViewForm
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

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PromptWebViewForm));
			this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.footerLabel = new System.Windows.Forms.Label();
			this.buttonsPanel = new System.Windows.Forms.FlowLayoutPanel();
			this.webViewPanel = new System.Windows.Forms.Panel();
			this.helpProvider = new DxpHelpProvider();
			this.tableLayoutPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanel
			// 
			this.tableLayoutPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(248)))), ((int)(((byte)(248)))));
			resources.ApplyResources(this.tableLayoutPanel, "tableLayoutPanel");
			this.tableLayoutPanel.Controls.Add(this.footerLabel, 0, 1);
			this.tableLayoutPanel.Controls.Add(this.buttonsPanel, 1, 1);
			this.tableLayoutPanel.Controls.Add(this.webViewPanel, 0, 0);
			this.tableLayoutPanel.Name = "tableLayoutPanel";
			this.helpProvider.SetShowHelp(this.tableLayoutPanel, ((bool)(resources.GetObject("tableLayoutPanel.ShowHelp"))));
			// 
			// footerLabel
			// 
			resources.ApplyResources(this.footerLabel, "footerLabel");
			this.footerLabel.Name = "footerLabel";
			this.helpProvider.SetShowHelp(this.footerLabel, ((bool)(resources.GetObject("footerLabel.ShowHelp"))));
			// 
			// buttonsPanel
			// 
			resources.ApplyResources(this.buttonsPanel, "buttonsPanel");
			this.buttonsPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(248)))), ((int)(((byte)(248)))));
			this.buttonsPanel.Name = "buttonsPanel";
			this.helpProvider.SetShowHelp(this.buttonsPanel, ((bool)(resources.GetObject("buttonsPanel.ShowHelp"))));
			// 
			// webViewPanel
			// 
			this.webViewPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(248)))), ((int)(((byte)(248)))));
			this.tableLayoutPanel.SetColumnSpan(this.webViewPanel, 2);
			resources.ApplyResources(this.webViewPanel, "webViewPanel");
			this.webViewPanel.Name = "webViewPanel";
			this.helpProvider.SetShowHelp(this.webViewPanel, ((bool)(resources.GetObject("webViewPanel.ShowHelp"))));
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// PromptWebViewForm
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tableLayoutPanel);
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PromptWebViewForm";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.tableLayoutPanel.ResumeLayout(false);
			this.tableLayoutPanel.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion

		private DxpHelpProvider helpProvider;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
		private System.Windows.Forms.Panel webViewPanel;
		private System.Windows.Forms.FlowLayoutPanel buttonsPanel;
		private System.Windows.Forms.Label footerLabel;
	}
}
