namespace Elteno.Dxp.Forms.Data.Formatter
{
	partial class DatePartSettingsControl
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DatePartSettingsControl));
			this.labelDecimalPlaces = new System.Windows.Forms.Label();
			this.timeLevelComboBox = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			// 
			// labelDecimalPlaces
			// 
			resources.ApplyResources(this.labelDecimalPlaces, "labelDecimalPlaces");
			this.labelDecimalPlaces.Name = "labelDecimalPlaces";
			// 
			// timeLevelComboBox
			// 
			this.timeLevelComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.timeLevelComboBox.FormattingEnabled = true;
			resources.ApplyResources(this.timeLevelComboBox, "timeLevelComboBox");
			this.timeLevelComboBox.Name = "timeLevelComboBox";
			this.timeLevelComboBox.SelectedIndexChanged += new System.EventHandler(this.TimeLevelComboBoxSelectedIndexChanged);
			// 
			// DatePartSettingsControl
			// 
			this.Controls.Add(this.timeLevelComboBox);
			this.Controls.Add(this.labelDecimalPlaces);
			this.Name = "DatePartSettingsControl";
			resources.ApplyResources(this, "$this");
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.Label labelDecimalPlaces;
		private System.Windows.Forms.ComboBox timeLevelComboBox;
	}
}
