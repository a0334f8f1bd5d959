/*
 * Carries what a token credentials prompt needs for the SharePoint adapter: the execution context,
 * the adapter and its token authentication settings. The prompt's name and skip options are copied
 * from the given options at construction, and every value is read-only afterwards.
 */
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.Sharepoint
{
	internal class SharepointCredentialsPromptModel : TokenCredentialsPromptModelBase
	{
		internal SharepointCredentialsPromptModel(IDataAdapterExecutionContext executionContext,
			SharepointAdapter adapter, TokenAuthenticationSettings tokenAuthenticationSettings, CredentialsPromptOptions options)
		{
			this.ExecutionContext = executionContext;
			this.Adapter = adapter;
			this.TokenAuthenticationSettings = tokenAuthenticationSettings;

			this.Name = options.Name;
			this.AllowSkip = options.AllowSkip;
			this.SkipButtonText = options.SkipButtonText;
		}

		public string Name { get; }

		public bool AllowSkip { get; }

		public string SkipButtonText { get; }

		public IDataAdapterExecutionContext ExecutionContext { get; }

		internal SharepointAdapter Adapter { get; }

		internal TokenAuthenticationSettings TokenAuthenticationSettings { get; }
	}
}
