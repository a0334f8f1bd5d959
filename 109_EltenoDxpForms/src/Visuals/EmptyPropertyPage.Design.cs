/*
 * Designer half of the empty page: builds one label on a window-colored background, with its text
 * and layout taken from resources.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals
{
	partial class EmptyPropertyPage
	{
		private IContainer components;
		private Label label1;
		
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			
			base.Dispose(disposing);
		}
		
		private void InitializeComponent()
		{
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(EmptyPropertyPage));
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.BackColor = System.Drawing.SystemColors.Window;
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// EmptyPropertyPage
			// 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.label1);
			this.Name = "EmptyPropertyPage";
			this.ResumeLayout(false);
		}
	}
}
