namespace Elteno.Dxp.Forms.Visuals.Plots {
	partial class DataAxisPropertyPage {
		/// <summary> 
		/// Variable needed by the Designer.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DataAxisPropertyPage));
			this.axisTrayControl = new Elteno.Dxp.Forms.Visuals.AxisTrayControl();
			this.axisTitleLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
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
			// axisTitleLabel
			// 
			resources.ApplyResources(this.axisTitleLabel, "axisTitleLabel");
			this.axisTitleLabel.Name = "axisTitleLabel";
			// 
			// DataAxisPropertyPage
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.axisTitleLabel);
			this.Controls.Add(this.axisTrayControl);
			this.Name = "DataAxisPropertyPage";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private AxisTrayControl axisTrayControl;
		private System.Windows.Forms.Label axisTitleLabel;
	}
}
