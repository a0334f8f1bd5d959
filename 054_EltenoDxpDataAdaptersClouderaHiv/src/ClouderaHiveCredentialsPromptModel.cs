/*
 * Backs a credentials prompt for the Hive adapter. It copies the name and skip settings from the
 * prompt options, and decides from the adapter's authentication method whether a password field is
 * needed. It tests entered credentials against the database through the adapter before accepting
 * them.
 */
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.ClouderaHive {
	internal sealed class ClouderaHiveCredentialsPromptModel : BasicCredentialsPromptModelBase {
		IDataAdapterExecutionContext executionContext;
		ClouderaHiveAdapter adapter;

		public ClouderaHiveCredentialsPromptModel(IDataAdapterExecutionContext context, ClouderaHiveAdapter adapter, CredentialsPromptOptions options) {
			executionContext = context;
			this.adapter = adapter;
			this.Name = options.Name;
			this.AllowSkip = options.AllowSkip;
			this.SkipButtonText = options.SkipButtonText;
		}

		public string Name { get; private set; }

		public bool AllowSkip { get; private set; }

		public string SkipButtonText { get; private set; }

		/// <summary>
		/// Determines whether the user interface prompting for credentials should include
		/// a password field.
		/// </summary>
		public bool RequirePassword
		{
			get
			{
				DataAdapterAuthenticationMethod authenticationMethod = this.Adapter.AuthenticationMethod;
				// Only the two user-name-and-password methods, plain or with SSL, need a password.
				// Any other method yields false.
				return (authenticationMethod == ClouderaHiveAuthenticationMethods.UserNamePasswordAuthentication ||
					authenticationMethod == ClouderaHiveAuthenticationMethods.UserNamePasswordWithSslAuthentication);
			}
		}

		public IDataAdapterExecutionContext Context
		{
			get
			{
				return this.executionContext;
			}
		}

		public ClouderaHiveAdapter Adapter
		{
			get
			{
				return this.adapter;
			}
		}

		public DataAdapterError TrySetCredentials(string username, string password) {
			DataAdapterError error = this.Adapter.TestDatabaseCredentials(new AdapterCredentialsValue(username, password), this.Context);
			// Credentials reach SetValidCredentials only when the adapter's test returns no error.
			// Otherwise the error is returned to the caller unchanged.
			if (error == null) {
				this.SetValidCredentials(username, password);
			}
			return error;
		}
	}
}
