/*
 * Holds the state for a username/password prompt for the Hortonworks adapter. It copies the prompt
 * name and skip settings from the options when built, and derives whether a password is needed
 * from the adapter's current authentication mode on each read. Entered credentials are kept only
 * after the adapter tests them against the database.
 */
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.Hortonworks
{
	internal sealed class HortonworksCredentialsPromptModel : BasicCredentialsPromptModelBase
	{
		readonly IDataAdapterExecutionContext executionContext;
		readonly HortonworksAdapter adapter;
		readonly string name;

		public HortonworksCredentialsPromptModel(IDataAdapterExecutionContext context, HortonworksAdapter adapter, CredentialsPromptOptions options)
		{
			executionContext = context;
			this.adapter = adapter;
			name = options.Name;
			AllowSkip = options.AllowSkip;
			SkipButtonText = options.SkipButtonText;
		}

		public string Name { get { return name; } }

		public bool AllowSkip { get; private set; }

		public string SkipButtonText { get; private set; }

		public bool IsRequiredPassword
		{
			get
			{
				HortonworksAuthenticationType mode = adapter.AuthenticationMode;
				return mode == HortonworksAuthenticationType.UserNamePassword || mode == HortonworksAuthenticationType.AzureHdInsight;
			}
		}

		public IDataAdapterExecutionContext Context { get { return executionContext; } }

		public HortonworksAdapter Adapter { get { return adapter; } }

		/// <summary>
		/// Returns the test result unchanged. Credentials are stored through SetValidCredentials
		/// only when the test returns null, so a failed test stores nothing.
		/// </summary>
		public DataAdapterError TrySetCredentials(string username, string password)
		{
			DataAdapterError error = Adapter.TestDatabaseCredentials(new AdapterCredentialsValue(username, password), Context);
			if (error == null)
			{
				SetValidCredentials(username, password);
			}
			return error;
		}
	}
}
