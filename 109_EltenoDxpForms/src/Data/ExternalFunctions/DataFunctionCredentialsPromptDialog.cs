/*
 * Prompts for a user name and password for a data function's service location and hands them to
 * the prompt model. Pressing OK wraps them in a NetworkCredential; if the model's validator
 * rejects them, an error is shown, the dialog stays open and the password is cleared.
 */
using System.Net;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Forms.Framework.ApplicationModel;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.ExternalFunctions
{
	[DoNotUseOutsideAssembly]
	internal partial class DataFunctionCredentialsPromptDialog : Dxp.Forms.Framework.ApplicationModel.CredentialsDialog
	{
		private readonly DataFunctionExecutorCredentialsPromptModel promptModel;
		public DataFunctionCredentialsPromptDialog(DataFunctionExecutorCredentialsPromptModel promptModel) : this()
		{
			this.promptModel = promptModel;
			// The service location from the credentials key is shown as the data source.
			DataSourceName = promptModel.CredentialsKey.ServiceLocation;
		}

		DataFunctionCredentialsPromptDialog() // for designer support only
		{
			InitializeComponent();
		}
		private void LoginButton_Click(object sender, System.EventArgs e)
		{
			ICredentials credentials = new NetworkCredential(Username, Password);
			// A null validator accepts any credentials.
			if (promptModel.ValidateCredentials == null || promptModel.ValidateCredentials(credentials))
			{
				promptModel.SetCredentials(credentials);
			}
			else
			{
				MessageBoxUtilities.ShowLocalizedError(this, Resources.DataFunctionCredentials_IncorrectPassword);
				DialogResult = System.Windows.Forms.DialogResult.None;
				ClearPassword();
			}
		}
	}
}
