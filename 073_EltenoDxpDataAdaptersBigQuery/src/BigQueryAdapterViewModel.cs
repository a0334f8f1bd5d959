/*
 * Hands the execution context, credentials and builder to the base view model, and also keeps the
 * builder under its BigQuery type.
 */
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.BigQuery
{
    /// <summary>
    /// The Google BigQuery Adapter ViewModel.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1600:ElementsMustBeDocumented", Justification = "GoogleBigQuery")]
    internal sealed class BigQueryAdapterViewModel : DataAdapterViewModel
    {
        public BigQueryAdapterViewModel(IDataAdapterExecutionContext executionContext, CredentialsViewModel credentialSettings, BigQueryAdapterBuilder builder) : base(executionContext, credentialSettings, builder)
        {
            // The same builder also goes to the base constructor, so both refer to one object.
            this.Builder = builder;
        }

        /// <summary>
        /// Get-only, so it is set once in the constructor.
        /// </summary>
        public BigQueryAdapterBuilder Builder { get; }
    }
}
