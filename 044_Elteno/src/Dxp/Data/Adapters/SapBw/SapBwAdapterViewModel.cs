/*
 * Exposes the SAP BW builder with its concrete type, so callers can use SapBwAdapterBuilder
 * members without casting the base class builder.
 */
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.SapBw
{
    internal class SapBwAdapterViewModel : DataAdapterViewModel
    {
        internal SapBwAdapterViewModel(IDataAdapterExecutionContext executionContext, CredentialsViewModel dataAdapterCredentialSettings,
            SapBwAdapterBuilder builder)
            : base(executionContext, dataAdapterCredentialSettings, builder)
        {
            Builder = builder;
        }

        public SapBwAdapterBuilder Builder { get; }
    }
}
