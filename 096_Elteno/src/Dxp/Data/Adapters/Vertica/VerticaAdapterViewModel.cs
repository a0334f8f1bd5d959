/*
 * Ties the generic adapter view model to the Vertica adapter and its builder. The constructor only
 * forwards the execution context, credential settings and builder, so all behavior comes from the
 * base class.
 */
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Vertica.Properties;

namespace Elteno.Dxp.Data.Adapters.Vertica
{
    /// <summary>
    /// VerticaAdapterViewModel class.
    /// </summary>
    internal sealed class VerticaAdapterViewModel : GenericDataAdapterViewModel<VerticaAdapter, VerticaAdapterBuilder>
    {

        public VerticaAdapterViewModel(IDataAdapterExecutionContext executionContext, CredentialsViewModel dataAdapterCredentialSettings, VerticaAdapterBuilder builder)
            : base(executionContext, dataAdapterCredentialSettings, builder)
        {
        }
    }
}
