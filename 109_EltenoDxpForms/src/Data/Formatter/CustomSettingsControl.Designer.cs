namespace Elteno.Dxp.Forms.Data.Formatter
{
	partial class CustomSettingsControl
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
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CustomSettingsControl));
			this.textBoxFormatString = new System.Windows.Forms.TextBox();
			this.labelFormatString = new System.Windows.Forms.Label();
			this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.refreshTimer = new System.Windows.Forms.Timer(this.components);
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// textBoxFormatString
			// 
			resources.ApplyResources(this.textBoxFormatString, "textBoxFormatString");
			this.textBoxFormatString.Name = "textBoxFormatString";
			this.textBoxFormatString.Leave += new System.EventHandler(this.TextBoxFormatStringLeave);
			this.textBoxFormatString.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.TextBoxFormatStringPreviewKeyDown);
			this.textBoxFormatString.TextChanged += new System.EventHandler(this.TextBoxFormatStringTextChanged);
			// 
			// labelFormatString
			// 
			resources.ApplyResources(this.labelFormatString, "labelFormatString");
			this.labelFormatString.Name = "labelFormatString";
			// 
			// errorProvider
			// 
			this.errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
			this.errorProvider.ContainerControl = this;
			// 
			// CustomSettingsControl
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.Controls.Add(this.textBoxFormatString);
			this.Controls.Add(this.labelFormatString);
			this.Name = "CustomSettingsControl";
			resources.ApplyResources(this, "$this");
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.TextBox textBoxFormatString;
		private System.Windows.Forms.Label labelFormatString;
		private System.Windows.Forms.ErrorProvider errorProvider;
		private System.Windows.Forms.Timer refreshTimer;
	}
}
