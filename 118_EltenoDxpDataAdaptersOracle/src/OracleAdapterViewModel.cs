/*
 * Extends the base view model and exposes the builder typed as OracleAdapterBuilder, so
 * Oracle-specific settings are reachable without casting.
 */
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.Oracle
{
    sealed class OracleAdapterViewModel : DataAdapterViewModel
    {
        public OracleAdapterViewModel(IDataAdapterExecutionContext executionContext,
            CredentialsViewModel dataAdapterCredentialSettings,
            OracleAdapterBuilder builder)
            : base(executionContext, dataAdapterCredentialSettings, builder)
        {
            this.Builder = builder;
        }

        public OracleAdapterBuilder Builder { get; }
    }
}
