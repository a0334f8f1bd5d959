/*
 * Backs a username and password prompt for an Oracle adapter. It copies the prompt options at
 * construction and derives from the adapter's proxy settings whether a password is needed. Entered
 * credentials are checked against the database through the adapter and are stored in the base
 * class only when that check reports no error.
 */
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.Oracle
{
    internal sealed class OracleCredentialsPromptModel : BasicCredentialsPromptModelBase
    {
        private readonly IDataAdapterExecutionContext executionContext;
        private readonly OracleAdapter adapter;
        private readonly string name;

        public OracleCredentialsPromptModel(IDataAdapterExecutionContext context, OracleAdapter adapter, CredentialsPromptOptions options)
        {
            executionContext = context;
            this.adapter = adapter;
            name = options.Name;
            AllowSkip = options.AllowSkip;
            SkipButtonText = options.SkipButtonText;
        }

        public string Name
        {
            get { return name; }
        }

        public bool AllowSkip { get; private set; }

        public string SkipButtonText { get; private set; }

        /// <summary>
        /// This is true unless both ProxyUserId and ProxyPassword are non-empty. For example, proxy
        /// user "u" with an empty proxy password still requires a password.
        /// </summary>
        public bool IsRequiredPassword
        {
            get { return string.IsNullOrEmpty(adapter.Settings.ProxyUserId) || string.IsNullOrEmpty(adapter.Settings.ProxyPassword)? true : false; }
        }

        public IDataAdapterExecutionContext Context
        {
            get { return executionContext; }
        }

        public OracleAdapter Adapter
        {
            get { return adapter; }
        }

        public DataAdapterError TrySetCredentials(string username, string password)
        {
            // A null result counts as success, and only then are the credentials handed to
            // SetValidCredentials. Any error object is returned to the caller and nothing is
            // stored.
            var result = Adapter.TestDatabaseCredentials(new AdapterCredentialsValue(username, password), Context);

            if (result == null)
                SetValidCredentials(username, password);

            return result;
        }
    }
}
