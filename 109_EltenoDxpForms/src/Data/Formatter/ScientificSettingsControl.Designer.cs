namespace Elteno.Dxp.Forms.Data.Formatter {
	partial class ScientificSettingsControl {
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

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScientificSettingsControl));
			this.labelDecimalPlaces = new System.Windows.Forms.Label();
			this.numericDecimalPlacesComboBox = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			// 
			// labelDecimalPlaces
			// 
			resources.ApplyResources(this.labelDecimalPlaces, "labelDecimalPlaces");
			this.labelDecimalPlaces.Name = "labelDecimalPlaces";
			// 
			// numericDecimalPlacesComboBox
			// 
			this.numericDecimalPlacesComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.numericDecimalPlacesComboBox.FormattingEnabled = true;
			resources.ApplyResources(this.numericDecimalPlacesComboBox, "numericDecimalPlacesComboBox");
			this.numericDecimalPlacesComboBox.Name = "numericDecimalPlacesComboBox";
			this.numericDecimalPlacesComboBox.SelectedIndexChanged += new System.EventHandler(this.numericDecimalPlacesComboBox_SelectedIndexChanged);
			// 
			// ScientificSettingsControl
			// 
			this.Controls.Add(this.numericDecimalPlacesComboBox);
			this.Controls.Add(this.labelDecimalPlaces);
			this.Name = "ScientificSettingsControl";
			resources.ApplyResources(this, "$this");
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label labelDecimalPlaces;
		private System.Windows.Forms.ComboBox numericDecimalPlacesComboBox;
	}
}
