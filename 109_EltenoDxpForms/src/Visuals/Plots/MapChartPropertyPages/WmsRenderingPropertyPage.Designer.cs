using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Visuals.Plots.MapChartPropertyPages
{
	partial class WmsRenderingPropertyPage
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
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
				layer = null;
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WmsRenderingPropertyPage));
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.cacheImageCheckBox = new System.Windows.Forms.CheckBox();
            this.useTilesCheckBox = new System.Windows.Forms.CheckBox();
            this.showWarningsCheckBox = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();

            this.errorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
            this.errorProvider.ContainerControl = this;
            // 
            // cacheImageCheckBox
            // 
            resources.ApplyResources(this.cacheImageCheckBox, "cacheImageCheckBox");
            this.cacheImageCheckBox.Name = "cacheImageCheckBox";
            this.cacheImageCheckBox.UseVisualStyleBackColor = true;
            this.cacheImageCheckBox.CheckedChanged += new System.EventHandler(this.CacheImageCheckBoxCheckedChanged);
            // 
            // useTilesCheckBox
            // 
            resources.ApplyResources(this.useTilesCheckBox, "useTilesCheckBox");
            this.useTilesCheckBox.Name = "useTilesCheckBox";
            this.useTilesCheckBox.UseVisualStyleBackColor = true;
            this.useTilesCheckBox.CheckedChanged += new System.EventHandler(this.UseTilesCheckBoxCheckedChanged);
            // 
            // showWarningsCheckBox
            // 
            resources.ApplyResources(this.showWarningsCheckBox, "showWarningsCheckBox");
            this.showWarningsCheckBox.Name = "showWarningsCheckBox";
            this.showWarningsCheckBox.UseVisualStyleBackColor = true;
            this.showWarningsCheckBox.CheckedChanged += new System.EventHandler(this.ShowWarningsCheckBoxCheckedChanged);
            // 
            // WmsRenderingPropertyPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.showWarningsCheckBox);
            this.Controls.Add(this.useTilesCheckBox);
            this.Controls.Add(this.cacheImageCheckBox);
            this.Name = "WmsRenderingPropertyPage";
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
		}
		#endregion

        private ErrorProvider errorProvider;
        private CheckBox useTilesCheckBox;
        private CheckBox cacheImageCheckBox;
        private CheckBox showWarningsCheckBox;
    }
}
