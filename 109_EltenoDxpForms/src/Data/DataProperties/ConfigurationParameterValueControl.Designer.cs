namespace Elteno.Dxp.Forms.Data.DataProperties
{
	partial class ConfigurationParameterValueControl
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label headerLabel;
		private System.Windows.Forms.TextBox parameterValueTextBox;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Label textLabel;
		private System.Windows.Forms.Label exampleLabel;

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigurationParameterValueControl));
			this.headerLabel = new System.Windows.Forms.Label();
			this.parameterValueTextBox = new System.Windows.Forms.TextBox();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.textLabel = new System.Windows.Forms.Label();
			this.exampleLabel = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// headerLabel
			// 
			resources.ApplyResources(this.headerLabel, "headerLabel");
			this.headerLabel.Name = "headerLabel";
			// 
			// parameterValueTextBox
			// 
			resources.ApplyResources(this.parameterValueTextBox, "parameterValueTextBox");
			this.parameterValueTextBox.Name = "parameterValueTextBox";
			this.parameterValueTextBox.TextChanged += new System.EventHandler(this.ParameterValueTextBox_TextChanged);
			// 
			// pictureBox1
			// 
			resources.ApplyResources(this.pictureBox1, "pictureBox1");
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.TabStop = false;
			// 
			// textLabel
			// 
			resources.ApplyResources(this.textLabel, "textLabel");
			this.textLabel.Name = "textLabel";
			// 
			// exampleLabel
			// 
			resources.ApplyResources(this.exampleLabel, "exampleLabel");
			this.exampleLabel.Name = "exampleLabel";
			// 
			// ConfigurationParameterValueControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.exampleLabel);
			this.Controls.Add(this.textLabel);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.parameterValueTextBox);
			this.Controls.Add(this.headerLabel);
			this.Name = "ConfigurationParameterValueControl";
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
