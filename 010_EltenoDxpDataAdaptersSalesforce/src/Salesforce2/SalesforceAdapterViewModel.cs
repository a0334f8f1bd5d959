using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.Salesforce.Salesforce2
{
    /// <summary>
    /// The SalesforceAdapterViewModel displays the adapter and allows for building the query.
    /// </summary>
    internal sealed class SalesforceAdapterViewModel : DataAdapterViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SalesforceAdapterViewModel"/> class.
        /// </summary>
        /// <param name="executionContext">Context for executing an adapter.</param>
        /// <param name="dataAdapterCredentialSettings">Model that holds common credential settings.</param>
        /// <param name="builder">The configuration for the new instance.</param>
        public SalesforceAdapterViewModel(IDataAdapterExecutionContext executionContext, CredentialsViewModel dataAdapterCredentialSettings, SalesforceAdapterBuilder builder)
            : base(executionContext, dataAdapterCredentialSettings, builder)
        {
        }

        /// <summary>
        /// Accesses the builder in a typed manner.
        /// </summary>
        public SalesforceAdapterBuilder Builder
        {
            // Throws InvalidCastException if the base builder is not a SalesforceAdapterBuilder,
            // which the factory ensures by always creating one.
            get { return (SalesforceAdapterBuilder)this.DataAdapterBuilder; }
        }
    }
}
