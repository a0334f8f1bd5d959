/*
 * Holds the prompt contents and script supplied by the data access service. ValidatePrompt sends
 * the user's input to the DataAccessClient. On success it builds and stores credentials for the
 * Credentials property; on failure it clears them and keeps the returned error message.
 */
namespace Elteno.Dxp.Data.Access.Adapters.Proxy
{
	internal class ProxyAdapterCredentialsPromptModel : AdapterCredentialsPromptModelBase
	{
		private readonly DataAccessClient client;
		private readonly DataAdapterAuthenticationMethod authenticationMethod;
		private readonly string dataSourceLinkXml;
		private readonly CredentialsPromptOptions options;
		private string errorMessage;
		private AdapterCredentials credentials;

		public ProxyAdapterCredentialsPromptModel(DataAccessClient client, DataAdapterAuthenticationMethod authenticationMethod, string dataSourceLinkXml, CredentialsPromptOptions options,
			string contents, string script)
		{
			this.client = client;
			this.authenticationMethod = authenticationMethod;
			this.dataSourceLinkXml = dataSourceLinkXml;
			this.options = options;
			Contents = contents;
			Script = script;
		}

		public string Contents { get; }

		public string Script { get; }

		public string ErrorMessage
		{
			get { return errorMessage; }
		}

		internal override AdapterCredentials Credentials => credentials;

		public bool ValidatePrompt(string data)
		{
			DataAdapterCredentialsValidationInfo validationInfo = client.ValidateCredentialsPrompt(dataSourceLinkXml, options, data);
			if (validationInfo.ValidCredentials)
			{
				// The second and third cases build basic credentials from the returned user name
				// and password. The fourth parses the password field as a JSON token. The first
				// case is passed null.
				credentials = authenticationMethod.Handle<AdapterCredentials>(
					null,
					() => new BasicAdapterCredentials(validationInfo.Username, validationInfo.Password),
					() => new BasicAdapterCredentials(validationInfo.Username, validationInfo.Password),
					() => AdapterToken.FromJson(validationInfo.Password));
				errorMessage = null;
				return true;
			}
			else
			{
				credentials = null;
				errorMessage = validationInfo.ErrorMessage;
				return false;
			}
		}
	}
}
