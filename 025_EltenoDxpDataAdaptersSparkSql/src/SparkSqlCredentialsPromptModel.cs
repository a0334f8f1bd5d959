/*
 * Backs a username/password prompt for a Spark SQL adapter. The constructor copies the prompt's
 * name and skip settings from the options. TrySetCredentials tests the entered pair against the
 * adapter using the stored execution context, and passes it to the base class's
 * SetValidCredentials only when that test reports no error. Whether a password is needed is read
 * from the adapter's authentication mode each time the property is asked.
 */
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.SparkSql
{
    internal sealed class SparkSqlCredentialsPromptModel : BasicCredentialsPromptModelBase
    {
        private readonly IDataAdapterExecutionContext executionContext;
        private readonly SparkSqlAdapter adapter;


        /// <summary>
        /// Initializes a new instance of the <see cref="SparkSqlCredentialsPromptModel"/> class.
        /// </summary>
        /// <param name="context">
        /// The execution context used when accessing the database.
        /// </param>
        /// <param name="adapter">
        /// The adapter to set credentials for.
        /// </param>
        /// <param name="options">
        /// The options for the credentials prompt.
        /// </param>
        public SparkSqlCredentialsPromptModel(IDataAdapterExecutionContext context, SparkSqlAdapter adapter, CredentialsPromptOptions options)
        {
            this.executionContext = context;
            this.adapter = adapter;
            Name = options.Name;
            AllowSkip = options.AllowSkip;
            SkipButtonText = options.SkipButtonText;
        }

        public string Name { get; private set; }

        public bool AllowSkip { get; private set; }

        public string SkipButtonText { get; private set; }

        public bool RequirePassword
        {
            get
            {
                // True for exactly two modes, UserNamePasswordAuthentication2 and
                // WindowsAzureHDInsightService, and false for every other mode.
                return adapter.AuthenticationMode == SparkSqlAuthenticationType.UserNamePasswordAuthentication2 || adapter.AuthenticationMode == SparkSqlAuthenticationType.WindowsAzureHDInsightService;
            }
        }

        public IDataAdapterExecutionContext Context
        {
            get { return executionContext; }
        }

        public SparkSqlAdapter Adapter
        {
            get { return adapter; }
        }

        public DataAdapterError TrySetCredentials(string username, string password)
        {
            // The same error, or null, is returned to the caller, so a failed test can be shown
            // without storing anything.
            DataAdapterError error =
                Adapter.TestDatabaseCredentials(new AdapterCredentialsValue(username, password), Context);
            // A null error means the test passed, and only then are the credentials kept.
            if (error == null)
            {
                SetValidCredentials(username, password);
            }
            return error;
        }
    }
}
