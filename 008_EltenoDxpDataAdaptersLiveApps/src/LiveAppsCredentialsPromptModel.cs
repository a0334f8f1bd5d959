using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.LiveApps
{
    /// <summary>
    /// This model class provides the base for the models used when prompting for credentials with required login fields.
    /// </summary>
    internal class LiveAppsCredentialsPromptModel : BasicCredentialsPromptModelBase
    {
        private readonly IDataAdapterExecutionContext executionContext;
        private readonly LiveAppsAdapter adapter;
        private readonly string name;

        /// <summary>
        /// The prompt options are read once here; later changes to the options object do not reach
        /// this model.
        /// </summary>
        internal LiveAppsCredentialsPromptModel(
            IDataAdapterExecutionContext context,
            LiveAppsAdapter adapter,
            CredentialsPromptOptions options)
        {
            this.executionContext = context;
            this.adapter = adapter;
            this.name = options.Name;
            this.AllowSkip = options.AllowSkip;
            this.SkipButtonText = options.SkipButtonText;
        }

        /// <summary>
        /// Gets the name given to the credential.
        /// </summary>
        public string Name => this.name;

        /// <summary>
        /// Gets a value indicating whether skipping credentials is allowed. This is driven by the
        /// <see cref="PromptForCredentialsAttribute.M:Elteno.Dxp.Data.Adapters.PromptForCredentialsAttribute.#ctor(System.String,Elteno.Dxp.Data.Adapters.CredentialsPromptFlags,System.String)" />.
        /// </summary>
        /// <value>
        /// <c>true</c> if skip button should be shown; otherwise, <c>false</c>.
        /// </value>
        public bool AllowSkip { get; private set; }

        /// <summary>
        /// Gets a value indicating the name of the skip button. The default value is Skip. This is driven by the
        /// <see cref="PromptForCredentialsAttribute.M:Elteno.Dxp.Data.Adapters.PromptForCredentialsAttribute.#ctor(System.String,Elteno.Dxp.Data.Adapters.CredentialsPromptFlags,System.String)" />.
        /// </summary>
        /// <value>
        /// The name displayed on the button allowing the user to skip credential prompt. Default value is <b>Skip</b>.
        /// </value>
        public string SkipButtonText { get; private set; }

        /// <inheritdoc />
        public bool IsRequiredPassword => true;

        /// <summary>
        /// This exposes the context captured at construction, which is used when testing
        /// credentials.
        /// </summary>
        public IDataAdapterExecutionContext Context => this.executionContext;

        internal LiveAppsAdapter Adapter => this.adapter;

        /// <summary>
        /// Validates the username and password.
        /// </summary>
        /// <param name="username">The username string</param>
        /// <param name="password">The password string</param>
        /// <returns>Any errors encountered when testing credentials against the data source.</returns>
        public DataAdapterError TrySetCredentials(string username, string password)
        {
            // The credentials are checked against the adapter first; a null result means they were
            // accepted.
            DataAdapterError credentialErrors =
                Adapter.TestDatabaseCredentials(new AdapterCredentialsValue(username, password), this.Context);

            // Credentials are stored only after a successful test, so a failed attempt leaves any
            // earlier valid credentials as they were.
            if (credentialErrors == null)
            {
                this.SetValidCredentials(username, password);
            }

            // A non-null error is returned to the caller, and on success null is returned.
            return credentialErrors;
        }
    }
}
