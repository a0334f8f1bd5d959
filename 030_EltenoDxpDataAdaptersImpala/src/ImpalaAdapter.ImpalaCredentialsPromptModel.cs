namespace Elteno.Dxp.Data.Adapters.Impala
{
    using System;

    using Elteno.Dxp.Data.Access.Adapters;

    /// <summary>
    /// Credentials prompt model used by the Impala adapter.
    /// </summary>
    internal sealed class ImpalaCredentialsPromptModel : BasicCredentialsPromptModelBase
    {
        #region Member Fields 

        /// <summary>
        /// Execution context of the adapter that is a sender of the credential prompt.
        /// </summary>
        private readonly IDataAdapterExecutionContext executionContext;
        private readonly ImpalaAdapter adapter;
        private readonly String name;

        #endregion

        #region Constructors 

        /// <summary>
        /// Create a new ImpalaCredentialsPromptModel that uses the given credentials as initial values.
        /// </summary>
        /// <param name="context">Execution context of the adapter that is a sender of the credential prompt.</param>
        /// <param name="adapter">The adapter that asks for the credentials.</param>
        /// <param name="options">Options for the type of credentials being asked for.</param>
        public ImpalaCredentialsPromptModel(IDataAdapterExecutionContext context, ImpalaAdapter adapter, CredentialsPromptOptions options)
            : base()
        {
            // The context is kept so the credential test below runs in the same execution context
            // as the adapter that raised the prompt.
            this.executionContext = context;
            this.adapter = adapter;
            // Only the name and skip settings are copied from the options; later changes to the
            // options object are not seen by this model.
            this.name = options.Name;
            this.AllowSkip = options.AllowSkip;
            this.SkipButtonText = options.SkipButtonText;
        }
        #endregion

        #region Properties 
        /// <summary>
        /// Gets the expected Name of the credentials.
        /// </summary>
        public String Name
        {
            get
            {
                return name;
            }
        }

        /// <summary>
        /// Gets wether it's allowed to skip.
        /// </summary>
        public Boolean AllowSkip { get; private set; }

        /// <summary>
        /// Gets the value to show on the skip options.
        /// </summary>
        public String SkipButtonText { get; private set; }

        /// <summary>
        /// Gets whether the password is required.
        /// </summary>
        public bool IsRequiredPassword
        {
            get
            {
                // Only username-and-password authentication needs a password; Kerberos,
                // username-only and no authentication all report false here.
                if (adapter.AuthenticationMethod == ImpalaAuthenticationType.UserNamePasswordAuthentication)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Gets the execution context of the adapter that is a sender of the credential prompt.
        /// </summary>
        public IDataAdapterExecutionContext Context
        {
            get
            {
                return executionContext;
            }
        }

        /// <summary>
        /// Gets the adapter instance.
        /// </summary>
        public ImpalaAdapter Adapter
        {
            get
            {
                return this.adapter;
            }
        }

        #endregion

        #region Methods 

        /// <summary>
        /// Try to set credentials. This will validate credentials before setting.
        /// </summary>
        /// <param name="username">Username.</param>
        /// <param name="password">Password.</param>
        /// <returns>Null if no error, DataAdapterError if it was unable to set the credentials.</returns>
        public new DataAdapterError TrySetCredentials(String username, String password)
        {
            // The adapter tests the login against the database first; nothing is stored unless
            // that test returns no error, so a failed test leaves earlier credentials in place.
            DataAdapterError error = Adapter.TestDatabaseCredentials(new AdapterCredentialsValue(username, password),
                                                                      Context);
            if (error == null)
                base.SetValidCredentials(username, password);
            return error;
        }

        #endregion
        
    }
}
