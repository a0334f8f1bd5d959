namespace Elteno.Dxp.Forms.Visuals.Coloring
{
	partial class ColumnControl
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ColumnControl));
			this.columnLabel = new System.Windows.Forms.Label();
			this.axisTrayControl = new Elteno.Dxp.Forms.Visuals.AxisTrayControl();
			this.settingsButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// columnLabel
			// 
			resources.ApplyResources(this.columnLabel, "columnLabel");
			this.columnLabel.Name = "columnLabel";
			// 
			// axisTrayControl
			// 
			this.axisTrayControl.AllowDrop = true;
			resources.ApplyResources(this.axisTrayControl, "axisTrayControl");
			this.axisTrayControl.BackColor = System.Drawing.Color.White;
			this.axisTrayControl.BorderColor = System.Drawing.SystemColors.ActiveBorder;
			this.axisTrayControl.Centered = false;
			this.axisTrayControl.Name = "axisTrayControl";
			this.axisTrayControl.ShowBorder = true;
			this.axisTrayControl.Vertical = false;
			// 
			// settingsButton
			// 
			resources.ApplyResources(this.settingsButton, "settingsButton");
			this.settingsButton.Name = "settingsButton";
			this.settingsButton.UseVisualStyleBackColor = true;
			this.settingsButton.Click += new System.EventHandler(this.SettingsButton_Click);
			// 
			// ColumnControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.settingsButton);
			this.Controls.Add(this.axisTrayControl);
			this.Controls.Add(this.columnLabel);
			this.MinimumSize = new System.Drawing.Size(239, 64);
			this.Name = "ColumnControl";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label columnLabel;
		private AxisTrayControl axisTrayControl;
		private System.Windows.Forms.Button settingsButton;
	}
}
