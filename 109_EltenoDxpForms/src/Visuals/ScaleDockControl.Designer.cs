namespace Elteno.Dxp.Forms.Visuals
{
	partial class ScaleDockControl
	{
		private System.ComponentModel.IContainer components = null;

		#region Component Designer generated code

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScaleDockControl));
			this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.panel1 = new System.Windows.Forms.Panel();
			this.moveNearButton = new System.Windows.Forms.Button();
			this.moveFarButton = new System.Windows.Forms.Button();
			this.farPanel = new System.Windows.Forms.Panel();
			this.farLabel = new System.Windows.Forms.Label();
			this.farScaleDockListView = new Elteno.Dxp.Forms.Visuals.Plots.ScaleDockListView();
			this.leftPanel = new System.Windows.Forms.Panel();
			this.nearScaleDockListView = new Elteno.Dxp.Forms.Visuals.Plots.ScaleDockListView();
			this.nearLabel = new System.Windows.Forms.Label();
			this.tableLayoutPanel.SuspendLayout();
			this.panel1.SuspendLayout();
			this.farPanel.SuspendLayout();
			this.leftPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanel
			// 
			resources.ApplyResources(this.tableLayoutPanel, "tableLayoutPanel");
			this.tableLayoutPanel.Controls.Add(this.panel1, 1, 0);
			this.tableLayoutPanel.Controls.Add(this.farPanel, 2, 0);
			this.tableLayoutPanel.Controls.Add(this.leftPanel, 0, 0);
			this.tableLayoutPanel.Name = "tableLayoutPanel";
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.moveNearButton);
			this.panel1.Controls.Add(this.moveFarButton);
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Name = "panel1";
			// 
			// moveNearButton
			// 
			resources.ApplyResources(this.moveNearButton, "moveNearButton");
			this.moveNearButton.Name = "moveNearButton";
			this.moveNearButton.UseVisualStyleBackColor = true;
			this.moveNearButton.Click += new System.EventHandler(this.MoveNearButtonClick);
			// 
			// moveFarButton
			// 
			resources.ApplyResources(this.moveFarButton, "moveFarButton");
			this.moveFarButton.Name = "moveFarButton";
			this.moveFarButton.UseVisualStyleBackColor = true;
			this.moveFarButton.Click += new System.EventHandler(this.MoveFarButtonClick);
			// 
			// farPanel
			// 
			this.farPanel.Controls.Add(this.farLabel);
			this.farPanel.Controls.Add(this.farScaleDockListView);
			resources.ApplyResources(this.farPanel, "farPanel");
			this.farPanel.Name = "farPanel";
			// 
			// farLabel
			// 
			resources.ApplyResources(this.farLabel, "farLabel");
			this.farLabel.Name = "farLabel";
			// 
			// farScaleDockListView
			// 
			resources.ApplyResources(this.farScaleDockListView, "farScaleDockListView");
			this.farScaleDockListView.BackColor = System.Drawing.SystemColors.Window;
			this.farScaleDockListView.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.farScaleDockListView.Name = "farScaleDockListView";
			// 
			// leftPanel
			// 
			this.leftPanel.Controls.Add(this.nearScaleDockListView);
			this.leftPanel.Controls.Add(this.nearLabel);
			resources.ApplyResources(this.leftPanel, "leftPanel");
			this.leftPanel.Name = "leftPanel";
			// 
			// nearScaleDockListView
			// 
			resources.ApplyResources(this.nearScaleDockListView, "nearScaleDockListView");
			this.nearScaleDockListView.BackColor = System.Drawing.SystemColors.Window;
			this.nearScaleDockListView.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.nearScaleDockListView.Name = "nearScaleDockListView";
			// 
			// nearLabel
			// 
			resources.ApplyResources(this.nearLabel, "nearLabel");
			this.nearLabel.Name = "nearLabel";
			// 
			// ScaleDockControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tableLayoutPanel);
			this.Name = "ScaleDockControl";
			this.tableLayoutPanel.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.farPanel.ResumeLayout(false);
			this.farPanel.PerformLayout();
			this.leftPanel.ResumeLayout(false);
			this.leftPanel.PerformLayout();
			this.ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button moveNearButton;
		private System.Windows.Forms.Button moveFarButton;
		private System.Windows.Forms.Panel farPanel;
		private System.Windows.Forms.Label farLabel;
		private System.Windows.Forms.Panel leftPanel;
		private System.Windows.Forms.Label nearLabel;
		private Elteno.Dxp.Forms.Visuals.Plots.ScaleDockListView nearScaleDockListView;
		private Elteno.Dxp.Forms.Visuals.Plots.ScaleDockListView farScaleDockListView;
	}
}
