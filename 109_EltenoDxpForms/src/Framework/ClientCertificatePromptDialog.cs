/*
 * Asks the user to pick a client certificate for the model's server and logs in with it. The model
 * constructor fills the server host into the info label. When the dialog is shown, it runs the
 * same path as an OK click. A null certificate cancels the dialog, and a failed login keeps it
 * open with the error shown. Without a model, both handlers return at once.
 */
using System;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Properties;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.Login;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Framework
{
	/// <summary>
	/// Dialog while shows certificate prompt.
	/// </summary>
	[DoNotUseOutsideAssemblyAttribute]
	internal class ClientCertificatePromptDialog : Form
	{
		private readonly ClientCertificatePromptModel promptModel;

		#region Designer variables

		private System.ComponentModel.IContainer components;
		private Button okButton;
		private Button cancelButton;
		private Label infoLabel;
		private FlowLayoutPanel flowLayoutPanel1;
		private Label reLoginLabel;
		private Elteno.Dxp.Forms.Application.MultilineTextbox errorTextBox;

		#endregion

		/// <summary>
		/// Create a new instance of ClientCertificatePromptDialog
		/// </summary>
		public ClientCertificatePromptDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Create a new instance of ClientCertificatePromptDialog.
		/// </summary>
		public ClientCertificatePromptDialog(ClientCertificatePromptModel promptModel) : this()
		{
			this.promptModel = promptModel;
			// The label's resource text is a format string, so this must run after
			// InitializeComponent, which the this() chain guarantees.
			infoLabel.Text = Localization.FormatInvariant(infoLabel.Text, promptModel.Server.BaseUri.Host);
		}

		/// <summary>
		/// Called when the form is load.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		protected override void OnLoad(EventArgs e)
		{
			// The caption resource is a format string filled with the product caption.
			Text = Localization.FormatInvariant(Text, ProductConstants.ProductCaption);

			base.OnLoad(e);
		}

		private void OnShown(object sender, EventArgs e)
		{
			if (promptModel == null)
				return;

			// prompt for a certificate directly when the dialog is shown
			OkButtonClick(sender, e);
		}
		
		private void OkButtonClick(object sender, EventArgs e)
		{
			if (promptModel == null)
				return;

			var certificate = promptModel.SelectCertificate(Handle);
			if (certificate == null)
			{
				DialogResult = DialogResult.Cancel;
				return;
			}

			if (!promptModel.LoginCertificate(certificate, out var errorMessage))
			{
				// The OK button's designer DialogResult has already set OK before Click runs.
				// Resetting it to None keeps the modal dialog open so the user can read the error
				// and retry.
				DialogResult = DialogResult.None;
				errorTextBox.Text = Localization.FormatInvariant(Resources.CertificateNotValideForServer, errorMessage);
				return;
			}
			
			DialogResult = DialogResult.OK;
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ClientCertificatePromptDialog));
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.infoLabel = new System.Windows.Forms.Label();
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			this.reLoginLabel = new System.Windows.Forms.Label();
			this.errorTextBox = new Elteno.Dxp.Forms.Application.MultilineTextbox();
			this.flowLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Name = "okButton";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.OkButtonClick);
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// infoLabel
			// 
			resources.ApplyResources(this.infoLabel, "infoLabel");
			this.infoLabel.Name = "infoLabel";
			// 
			// flowLayoutPanel1
			// 
			resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
			this.flowLayoutPanel1.Controls.Add(this.cancelButton);
			this.flowLayoutPanel1.Controls.Add(this.okButton);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			// 
			// reLoginLabel
			// 
			resources.ApplyResources(this.reLoginLabel, "reLoginLabel");
			this.reLoginLabel.Name = "reLoginLabel";
			// 
			// errorTextBox
			// 
			this.errorTextBox.AcceptsReturn = true;
			resources.ApplyResources(this.errorTextBox, "errorTextBox");
			this.errorTextBox.Name = "errorTextBox";
			this.errorTextBox.ReadOnly = true;
			// 
			// ClientCertificatePromptDialog
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.errorTextBox);
			this.Controls.Add(this.reLoginLabel);
			this.Controls.Add(this.flowLayoutPanel1);
			this.Controls.Add(this.infoLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ClientCertificatePromptDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Shown += new System.EventHandler(this.OnShown);
			this.flowLayoutPanel1.ResumeLayout(false);
			this.flowLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
