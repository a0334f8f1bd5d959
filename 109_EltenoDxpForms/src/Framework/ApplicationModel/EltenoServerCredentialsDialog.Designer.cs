using System.ComponentModel;

namespace Elteno.Dxp.Forms.Framework.ApplicationModel
{
	partial class EltenoServerCredentialsDialog
	{
		private IContainer components;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EltenoServerCredentialsDialog));
			this.SuspendLayout();
			//
			// buttonOk
			//
			resources.ApplyResources(this.buttonOk, "buttonOk");
			this.buttonOk.Click += new System.EventHandler(this.ButtonOkClick);
			//
			// labelDataSource
			//
			resources.ApplyResources(this.labelDataSource, "labelDataSource");
			//
			// labelCaption
			//
			resources.ApplyResources(this.labelCaption, "labelCaption");
			//
			// EltenoServerCredentialsDialog
			//
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.HelpKeyword = "12000";
			this.Name = "EltenoServerCredentialsDialog";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
