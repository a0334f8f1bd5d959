/*
 * A server login prompt built on CredentialsDialog and fed from a prompt model. The user name is
 * fixed, and the server base URI is shown as the data source. Clicking OK copies the password into
 * the model and runs the model's optional ValidateCredentials callback. On failure it shows the
 * error and keeps the dialog open, clearing the password when the password box is in use.
 */
using System;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Framework.Login;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Framework.ApplicationModel
{
	/// <summary>
	/// Prompts for username/password.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal partial class EltenoServerCredentialsDialog : CredentialsDialog
	{
		readonly EltenoServerCredentialsPromptModel promptModel;

		/// <summary>
		/// Chains to the private constructor so this form's InitializeComponent runs before the
		/// model values are applied.
		/// </summary>
		public EltenoServerCredentialsDialog(EltenoServerCredentialsPromptModel promptModel) : this()
		{
			this.promptModel = promptModel;

			this.UsernameEnabled = false;
			this.Username = this.promptModel.Username;
			this.PasswordEnabled = this.promptModel.IsPasswordEnabled;
			this.DataSourceName = this.promptModel.Server.BaseUri.ToString();
		}

		EltenoServerCredentialsDialog()
		{
			this.InitializeComponent();
		}

		private void ButtonOkClick(object sender, EventArgs e)
		{
			if (this.promptModel.IsPasswordEnabled)
			{
				this.promptModel.Password = this.Password;
			}
			// OK is set first so that a passing or absent check closes the dialog. Resetting to
			// None after a failure keeps it open.
			this.DialogResult = DialogResult.OK;
			string errorMessage;
			// A null callback accepts the credentials unchecked; errorMessage is read only when
			// the callback returns false.
			if (this.promptModel.ValidateCredentials == null || this.promptModel.ValidateCredentials(this.promptModel.Username, this.promptModel.Password, out errorMessage))
			{
				return;
			}
			MessageBoxUtilities.ShowLocalizedError(this, errorMessage);
			this.DialogResult = DialogResult.None;
			if (this.promptModel.IsPasswordEnabled)
			{
				this.ClearPassword();
			}
		}
	}
}
