namespace Elteno.Dxp.Forms.Data.Formatter
{
	partial class DateSettingsControl
	{
		private System.ComponentModel.IContainer components;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DateSettingsControl));
			this.listBoxTypes = new Elteno.Dxp.Forms.Data.Transformations.Common.ToolTipListBox();
			this.labelType = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// listBoxTypes
			// 
			resources.ApplyResources(this.listBoxTypes, "listBoxTypes");
			this.listBoxTypes.FormattingEnabled = true;
			this.listBoxTypes.Name = "listBoxTypes";
			this.listBoxTypes.SelectedIndexChanged += new System.EventHandler(this.listBoxTypes_SelectedIndexChanged);
			// 
			// labelType
			// 
			resources.ApplyResources(this.labelType, "labelType");
			this.labelType.Name = "labelType";
			// 
			// DateSettingsControl
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.Controls.Add(this.listBoxTypes);
			this.Controls.Add(this.labelType);
			this.Name = "DateSettingsControl";
			resources.ApplyResources(this, "$this");
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private Elteno.Dxp.Forms.Data.Transformations.Common.ToolTipListBox listBoxTypes;
		private System.Windows.Forms.Label labelType;
	}
}
