using Elteno.Dxp.Forms.Data.Transformations.Common;

namespace Elteno.Dxp.Forms.Data.Formatter {
	partial class TimeSpanSettingsControl {
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TimeSpanSettingsControl));
			this.ListBoxTypes = new ToolTipListBox();
			this.labelType = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// ListBoxTypes
			// 
			resources.ApplyResources(this.ListBoxTypes, "ListBoxTypes");
			this.ListBoxTypes.FormattingEnabled = true;
			this.ListBoxTypes.Name = "ListBoxTypes";
			this.ListBoxTypes.SelectedIndexChanged += new System.EventHandler(this.ListBoxTypes_SelectedIndexChanged);
			// 
			// labelType
			// 
			resources.ApplyResources(this.labelType, "labelType");
			this.labelType.Name = "labelType";
			// 
			// TimeSpanSettingsControl
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.Controls.Add(this.ListBoxTypes);
			this.Controls.Add(this.labelType);
			this.Name = "TimeSpanSettingsControl";
			resources.ApplyResources(this, "$this");
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
		private ToolTipListBox ListBoxTypes;
		private System.Windows.Forms.Label labelType;
	}
}
