using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// Provides a view model for <see cref="DataAdapter"/>.
    /// </summary>
    [DataAccessApi]
    public abstract class DataAdapterViewModel
    {
        private readonly IDataAdapterExecutionContext executionContext;
        private readonly CredentialsViewModel credentialSettings;

        /// <summary>
        /// Returns a data adapter builder.
        /// </summary>
        protected DataAdapterBuilder DataAdapterBuilder { get; }

        /// <summary>
        /// Constructor.
        /// </summary>
        protected DataAdapterViewModel(IDataAdapterExecutionContext executionContext, CredentialsViewModel credentialSettings, DataAdapterBuilder builder)
        {
            // All three arguments are checked before any field is set, so no instance exists with
            // a missing dependency.
            Robustness.ValidateArgumentNotNull("executionContext", executionContext);
            Robustness.ValidateArgumentNotNull("credentialSettings", credentialSettings);
            Robustness.ValidateArgumentNotNull("builder", builder);

            this.executionContext = executionContext;
            this.credentialSettings = credentialSettings;
            DataAdapterBuilder = builder;
        }

        /// <summary>
        /// Gets the data adapter execution context.
        /// </summary>
        public IDataAdapterExecutionContext ExecutionContext
        {
            get { return executionContext; }
        }

        /// <summary>
        /// Gets the credential settings.
        /// </summary>
        public CredentialsViewModel CredentialSettings
        {
            get { return credentialSettings; }
        }

        /// <summary>
        /// Returns the application and/or user configured authentication method.
        /// </summary>
        internal DataAdapterAuthenticationMethod GetAuthenticationMethod()
        {
            // Builds a fresh adapter on each call from the builder's current values, so the result
            // follows any later builder edits.
            return Build().CompatibilityGetAuthenticationMethod(credentialSettings.UseDatabaseCredentials);
        }

        /// <summary>
        /// Builds a data adapter from the currently set values in the data adapter builder.
        /// </summary>
        internal DataAdapter Build()
        {
            return DataAdapterBuilder.Build();
        }
    }
}
