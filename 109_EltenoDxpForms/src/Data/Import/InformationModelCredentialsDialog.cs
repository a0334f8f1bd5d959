namespace Elteno.Dxp.Forms.Data.Import
{
	using System;
	using Elteno.Dxp.Data.Exceptions;
	using Elteno.Dxp.Data.Import;
	using Elteno.Dxp.Forms.Framework;
	using Elteno.Dxp.Forms.Framework.ApplicationModel;
	using Elteno.Dxp.Forms.Framework.Utilities;
	using Elteno.Dxp.Forms.Properties;
	using Elteno.Dxp.Framework.ApplicationModel;
	using Elteno.Dxp.Framework.Security;
	using Elteno.Dxp.Internal;

	/// <summary>
	/// A dialog for prompting the user for credentials to an information model.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class InformationModelCredentialsDialog : CredentialsDialog
	{
		private readonly CredentialsPromptModel<InformationModelCredentialsKey, InformationModelCredentials> promptModel;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Initializes a new instance of the <see cref="InformationModelCredentialsDialog"/> class.
		/// </summary>
		/// <param name="promptModel">The model that handles the prompting for credentials.</param>
		public InformationModelCredentialsDialog(CredentialsPromptModel<InformationModelCredentialsKey, InformationModelCredentials> promptModel)
			: this()
		{
			// The prompt model is not checked for null, and both its key and the credentials are
			// read right away.
			this.promptModel = promptModel;

			// Null names become empty strings so the text fields are never given null.
			DataSourceName = this.promptModel.CredentialsKey.DataSourceName ?? string.Empty;
			if (this.promptModel.Credentials != null)
			{
				Username = this.promptModel.Credentials.Username ?? string.Empty;
			}
		}

		/// <summary>
		/// Stops the designer from getting confused when declaring constructors with arguments.
		/// </summary>
		private InformationModelCredentialsDialog()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// The dialog closes only when the model accepts the credentials; each failure path sets
		/// DialogResult to None so the user can try again.
		/// </summary>
		private void ButtonOk_Click(object sender, EventArgs e)
		{
			try
			{
				var credentials = new InformationModelCredentials(Username, Password);

				if (this.promptModel.Validate(credentials))
				{
					// Done!
					this.promptModel.SetCredentials(credentials);
					DialogResult = System.Windows.Forms.DialogResult.OK;
				}
				else
				{
					MessageBoxUtilities.ShowLocalizedError(this, Resources.DataSourceCredentials_Error);
					DialogResult = System.Windows.Forms.DialogResult.None;
					// After a rejected login only the password is cleared, so the username is kept
					// for the next attempt.
					ClearPassword();
				}
			}
			catch (InformationModelException exception)
			{
				// An exception from the model is shown with its details and the password is kept,
				// unlike a plain validation failure.
				ErrorDialog.ShowDialog(Text, Resources.DataSourceCredentials_Error, exception);
				DialogResult = System.Windows.Forms.DialogResult.None;
			}
		}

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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InformationModelCredentialsDialog));
			this.SuspendLayout();
			// 
			// buttonOk
			// 
			this.buttonOk.Click += new System.EventHandler(this.ButtonOk_Click);
			// 
			// InformationModelCredentialsDialog
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.HelpKeyword = "401012";
			this.Name = "InformationModelCredentialsDialog";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
