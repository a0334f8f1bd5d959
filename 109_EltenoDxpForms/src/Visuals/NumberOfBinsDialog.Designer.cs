namespace Elteno.Dxp.Forms.Visuals
{
	partial class NumberOfBinsDialog
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NumberOfBinsDialog));
			this.cancelButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.numberOfBinsLabel = new System.Windows.Forms.Label();
			this.numberOfBinsSpinButton = new System.Windows.Forms.NumericUpDown();
			((System.ComponentModel.ISupportInitialize)(this.numberOfBinsSpinButton)).BeginInit();
			this.SuspendLayout();
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Name = "okButton";
			this.okButton.UseVisualStyleBackColor = true;
			// 
			// numberOfBinsLabel
			// 
			resources.ApplyResources(this.numberOfBinsLabel, "numberOfBinsLabel");
			this.numberOfBinsLabel.Name = "numberOfBinsLabel";
			// 
			// numberOfBinsSpinButton
			// 
			resources.ApplyResources(this.numberOfBinsSpinButton, "numberOfBinsSpinButton");
			this.numberOfBinsSpinButton.Maximum = new decimal(new int[] {
			1000,
			0,
			0,
			0});
			this.numberOfBinsSpinButton.Minimum = new decimal(new int[] {
			1,
			0,
			0,
			0});
			this.numberOfBinsSpinButton.Name = "numberOfBinsSpinButton";
			this.numberOfBinsSpinButton.Value = new decimal(new int[] {
			1,
			0,
			0,
			0});
			// 
			// NumberOfBinsDialog
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.numberOfBinsSpinButton);
			this.Controls.Add(this.numberOfBinsLabel);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "NumberOfBinsDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Shown += new System.EventHandler(this.NumberOfBinsDialog_Shown);
			((System.ComponentModel.ISupportInitialize)(this.numberOfBinsSpinButton)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Label numberOfBinsLabel;
		private System.Windows.Forms.NumericUpDown numberOfBinsSpinButton;
	}
}
