/*
 * Copies the prompt's name and skip options once from CredentialsPromptOptions at construction.
 * SetCredentials then hands a username and token to the base class as valid credentials.
 */
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.GoogleCommon
{
	public class GoogleCredentialsPromptModel : BasicCredentialsPromptModelBase
	{
		public GoogleCredentialsPromptModel(IDataAdapterExecutionContext context, CredentialsPromptOptions options)
		{
			ExecutionContext = context;
			Name = options.Name;
			AllowSkip = options.AllowSkip;
			SkipButtonText = options.SkipButtonText;
		}

		public IDataAdapterExecutionContext ExecutionContext { get; private set; }

		public string Name { get; private set; }

		public bool AllowSkip { get; private set; }

		public string SkipButtonText { get; private set; }

		public void SetCredentials(string username, string token)
		{
			SetValidCredentials(username, token);
		}
	}
}
