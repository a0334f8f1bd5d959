using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.PostgreSqlBase;
using Elteno.Dxp.Data.Adapters.Redshift.Authentication;

namespace Elteno.Dxp.Data.Adapters.Redshift
{
    /// <summary>
    /// Prompt model for entering a user name and password, storing them only after the adapter
    /// accepts them against the database.
    /// </summary>
    internal sealed class RedshiftCredentialsPromptModel : BasicCredentialsPromptModelBase
    {
        public RedshiftCredentialsPromptModel(IDataAdapterExecutionContext context, RedshiftAdapter adapter, CredentialsPromptOptions options)
        {
            Context = context;
            Adapter = adapter;
            Name = options.Name;
            AllowSkip = options.AllowSkip;
            SkipButtonText = options.SkipButtonText;
        }

        /// <summary>
        /// The name of this database.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Whether to allow the user to skip this connection
        /// </summary>
        public bool AllowSkip { get; }

        /// <summary>
        /// The text of the DismissButton
        /// </summary>
        public string SkipButtonText { get; }

        /// <summary>
        /// True if the authentication method require a password
        /// </summary>
        public bool IsPasswordRequired => Adapter.RedshiftAuthenticationMethod.NeedsPassword();
        public IDataAdapterExecutionContext Context { get; }
        public RedshiftAdapter Adapter { get; }

        /// <summary>
        /// Returns null on success. Credentials are stored only when the test connection reports no
        /// error, so a rejected pair never replaces earlier valid ones.
        /// </summary>
        public DataAdapterError TrySetCredentials(string userId, string password)
        {
            var error = Adapter.TestDatabaseCredentials(new AdapterCredentialsValue(userId, password), Context);
            if (error == null)
            {
                SetValidCredentials(userId, password);
            }

            return error;
        }
    }
}
